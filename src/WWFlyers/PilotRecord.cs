namespace WWFlyers
{
    /// A pilot's score and identity, kept apart from whatever body they currently fly.
    public class PilotRecord
    {
        /// <summary>
        /// Damageable.recId refers to this value.
        /// </summary>
        public int id;              // stable key
        public Team team;
        public bool isHuman;
        public int score, kills, deaths, groundKills, groundScore;
        public int nation;          // which country's art paints this one's plane
        public int planeSkin;       // paint scheme index
        public string name = "Bot";
        /// <summary>
        /// For lastBody, footClass and planeDef, −1 means nothing has been recorded yet.
        /// </summary>
        public int lastBody = -1;   // soldier variant they died in (so they come back as themselves)
        public int footClass = -1;  // 0 plane / 1 tank / 2 gun for a dismounted pilot
        public int planeDef = -1;   // the plane they died in
    }
}
