using UnityEngine;

namespace WWFlyers
{
    /// Attached to anything that can be killed for points (plane, gun, soldier, bot brain).
    /// Score data lives in the attached PilotRecord.
    public class Owner : MonoBehaviour
    {
        public Team team;
        public bool isHuman;
        public string playerName = "Bot";

        /// <summary>
        /// These forward to rec, so score survives when the Owner moves to a new body.
        /// </summary>
        public int score { get => rec.score; set => rec.score = value; }
        public int kills { get => rec.kills; set => rec.kills = value; }
        public int deaths { get => rec.deaths; set => rec.deaths = value; }

        public PilotRecord rec = new PilotRecord();

        public void AddKill(Damageable victim)
        {
            // structures earn no kill credit
            if (victim != null && victim.kind == TargetKind.Structure) return;
            // Only a Soldier body counts as ground; its kills go to groundKills instead of kills.
            bool ground = GetComponent<Damageable>() != null && GetComponent<Damageable>().kind == TargetKind.Soldier;
            // A null victim is penalised like a teamkill, −5.
            if (victim == null || victim.team == team)
            {
                score -= 5; if (ground) rec.groundScore -= 5; // tk penalty
            }
            else
            {
                if (ground) { rec.groundKills++; rec.groundScore += victim.scoreValue; } else kills++;
                score += victim.scoreValue;
            }
        }
    }
}
