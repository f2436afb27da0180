using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// Battlefield voices while you're on foot: a charge chorus over groups of your side's soldiers
    /// advancing toward the enemy, random battle cries from soldiers nearby, and hurt cries when a soldier
    /// near you is killed. Nothing plays while you're in the air or watching, nothing beyond earshot, and
    /// the looping chorus sources come from a small pool.
    public class BattleVoices : MonoBehaviour
    {
        static BattleVoices inst;

        const float Cell = 55f, Hear = 320f, ShoutRange = 380f;
        const int MaxGroups = 4;
        static readonly bool SpokenCalls = false; // shouted calls are switched off

        public static void Tick()
        {
            if (Application.isBatchMode) return;
            // Created lazily on first tick and never in batch mode, where there's no one to hear
            // it.
            if (inst == null) inst = new GameObject("BattleVoices").AddComponent<BattleVoices>();
        }

        void OnEnable()
        {
            // The flag keeps a re-enabled component from subscribing twice.
            if (!hooked) { Damageable.AnyKilled += OnKilled; hooked = true; }
        }

        void OnDisable()
        {
            if (hooked) { Damageable.AnyKilled -= OnKilled; hooked = false; }
        }

        static bool Active
        {
            get
            {
                MatchManager m = MatchManager.I;
                return m != null && m.State == MatchState.Playing && m.OnFoot
                    && FootSoldier.Local != null && FootSoldier.Local.OnGround;
            }
        }

        class Group
        {
            public AudioSource src;
            public Vector3 at;
            public float vol, want;
        }
        readonly List<Group> groups = new List<Group>();
        Group NewGroup()
        {
            SoundBank b = Sfx.Bank;
            if (b == null || b.squadCharge == null || b.squadCharge.Length == 0) return null;
            GameObject go = new GameObject("SquadCharge");
            go.transform.SetParent(transform, false);
            AudioSource a = Sfx.Loop(go, b.squadCharge[groups.Count % b.squadCharge.Length], 0f,
                Random.Range(0.94f, 1.06f), 18f, Hear);
            a.Play();
            Group g = new Group { src = a };
            groups.Add(g);
            return g;
        }

        float nextScan, nextShout, nextCry;
        bool hooked;
        readonly Dictionary<Damageable, Vector3> lastPos = new Dictionary<Damageable, Vector3>();

        void Update()
        {
            float dt = Time.deltaTime;
            bool on = Active;

            // The chorus: once a second, your side's soldiers that moved toward the enemy since the last scan
            // are counted in 55 m position buckets. The busiest buckets sing; each group glides to its bucket
            // (jumping there when it is more than 120 m off) and fades out when its moment passes.
            if (on && Time.time >= nextScan)
            {
                nextScan = Time.time + 1f;
                Scan();
            }
            // Off foot, in the air or outside play, every group fades out instead of stopping
            // abruptly.
            if (!on)
                foreach (Group g in groups) g.want = 0f;

            foreach (Group g in groups)
            {
                // Fades at 0.5 per second, so going from silent to the 0.75 cap takes 1.5 s.
                g.vol = Mathf.MoveTowards(g.vol, g.want, dt * 0.5f);
                // Exponential glide that doesn't depend on frame rate: each second leaves about
                // 22% of the gap.
                g.src.transform.position = Vector3.Lerp(g.src.transform.position, g.at,
                    1f - Mathf.Exp(-1.5f * dt));
                g.src.volume = g.vol;
                bool live = g.vol > 0.001f;
                // A source that was disabled and is no longer playing is started again once it
                // turns audible.
                if (g.src.enabled != live) g.src.enabled = live; // silent loops are disabled
                if (live && !g.src.isPlaying) g.src.Play();
            }

            if (SpokenCalls && on && Time.time >= nextShout)
            {
                nextShout = Time.time + Random.Range(6f, 14f);
                Shout();
            }
            if (on && Time.time >= nextCry)
            {
                nextCry = Time.time + Random.Range(1.6f, 4.2f);
                Cry();
            }
        }

        void Scan()
        {
            MatchManager m = MatchManager.I;
            FootSoldier me = FootSoldier.Local;
            if (m == null || me == null) return;
            Team my = m.Local.team;
            Vector3 here = me.transform.position;
            float advance = my == Team.Allies ? 1f : -1f; // Allies advance toward +Z

            // Buckets cover your side within 320 m, too wide for one group: each busy bucket takes the
            // nearest free group, or a new one when none is left.
            Dictionary<long, (Vector3 sum, int n)> buckets = new Dictionary<long, (Vector3 sum, int n)>();
            HashSet<Damageable> now = new HashSet<Damageable>();
            foreach (Damageable d in Damageable.All)
            {
                if (d == null || d.Dead || d.kind != TargetKind.Soldier || d.team != my) continue;
                if (d.gameObject == me.gameObject) continue; // not yourself
                Vector3 p = d.transform.position;
                if ((p - here).sqrMagnitude > Hear * Hear) continue;
                now.Add(d);
                bool got = lastPos.TryGetValue(d, out Vector3 prev);
                lastPos[d] = p;
                // A soldier seen for the first time is only recorded. It counts as advancing only
                // after moving more than 1.5 m toward the enemy between scans, about one second
                // apart.
                if (!got || (p.z - prev.z) * advance <= 1.5f) continue;
                // Cell X fills the high 32 bits and cell Z the low ones. The uint cast stops a
                // negative Z from sign-extending over X. For (60, -10), cells 1 and -1 give (1 <<
                // 32) ^ 0xFFFFFFFF.
                long key = ((long)Mathf.FloorToInt(p.x / Cell) << 32) ^ (uint)Mathf.FloorToInt(p.z / Cell);
                buckets.TryGetValue(key, out var b);
                buckets[key] = (b.sum + p, b.n + 1);
            }
            List<Damageable> gone = new List<Damageable>();
            // Soldiers not seen in this scan are dropped, so dead or distant ones don't pile up,
            // and one who comes back starts fresh.
            foreach (Damageable d in lastPos.Keys) if (!now.Contains(d)) gone.Add(d);
            foreach (Damageable d in gone) lastPos.Remove(d);

            List<(Vector3 at, int n)> shouts = new List<(Vector3, int)>();
            foreach (var b in buckets.Values)
                if (b.n >= 3) shouts.Add((b.sum / b.n, b.n));
            shouts.Sort((a, b) => b.n.CompareTo(a.n));
            // The busiest buckets come first, and at most four are kept.
            if (shouts.Count > MaxGroups) shouts.RemoveRange(MaxGroups, shouts.Count - MaxGroups);

            // Zeroing everything first lets any group that isn't reassigned fade out.
            foreach (Group g in groups) g.want = 0f;
            // Each existing group can take only one bucket per scan.
            List<Group> spare = new List<Group>(groups);
            foreach (var s in shouts)
            {
                Group near = null;
                float bestD = float.MaxValue;
                foreach (Group g in spare)
                {
                    float dd = (g.at - s.at).sqrMagnitude;
                    if (dd < bestD) { bestD = dd; near = g; }
                }
                if (near == null)
                {
                    near = NewGroup();
                    // With no charge sounds the remaining buckets go unsung. Their groups were
                    // already set to fade.
                    if (near == null) return; // can't sing
                    near.src.transform.position = s.at; // a fresh source faded in in place
                }
                else spare.Remove(near);
                if (bestD > 120f * 120f) near.src.transform.position = s.at; // jump when far, or it slides
                near.at = s.at + Vector3.up * 2f;
                // From three soldiers: 3 gives 0.43 and each extra adds 0.06, so the 0.75 cap is
                // reached at 9. The 0.3 floor never applies.
                near.want = Mathf.Clamp(0.25f + s.n * 0.06f, 0.3f, 0.75f);
            }
        }

        void Shout()
        {
            SoundBank bank = Sfx.Bank;
            MatchManager m = MatchManager.I;
            FootSoldier me = FootSoldier.Local;
            if (bank == null || m == null || me == null) return;
            Team my = m.Local.team;
            Vector3 here = me.transform.position;
            Damageable who = null;
            int seen = 0;
            foreach (Damageable d in Damageable.All) // reservoir pick among living friendlies in the window
            {
                if (d == null || d.Dead || d.kind != TargetKind.Soldier || d.team != my) continue;
                if (d.gameObject == me.gameObject || d.Immune) continue;
                float dist = (d.transform.position - here).sqrMagnitude;
                if (dist < 30f * 30f || dist > ShoutRange * ShoutRange) continue;
                if (Random.Range(0, ++seen) == 0) who = d;
            }
            if (who == null) return; // nobody in range to be the speaker
            Sfx.PlayVoice(bank.shoutsOwn, who.transform.position + Vector3.up * 4f, 0.9f, 25f, ShoutRange);
        }

        void Cry()
        {
            SoundBank bank = Sfx.Bank;
            FootSoldier me = FootSoldier.Local;
            if (bank == null || me == null || bank.battleCries == null || bank.battleCries.Length == 0) return;
            Vector3 here = me.transform.position;
            Damageable who = null;
            int seen = 0;
            foreach (Damageable d in Damageable.All) // any soldier within 140 m, either side
            {
                if (d == null || d.Dead || d.kind != TargetKind.Soldier) continue;
                if (d.gameObject == me.gameObject || d.Immune) continue;
                if ((d.transform.position - here).sqrMagnitude > 140f * 140f) continue;
                // One pass where the k-th candidate replaces the pick with chance 1/k, so every
                // soldier in range is equally likely.
                if (Random.Range(0, ++seen) == 0) who = d;
            }
            if (who != null)
                Sfx.PlayVoice(bank.battleCries, who.transform.position + Vector3.up * 4f, 0.7f, 8f, 140f);
        }

        void OnKilled(Damageable v, Owner by)
        {
            // Only about 60% of nearby deaths are voiced (skipped when Random.value > 0.6).
            if (v == null || v.kind != TargetKind.Soldier || !Active || Random.value > 0.6f) return;
            FootSoldier me = FootSoldier.Local;
            if (me == null || v.gameObject == me.gameObject) return; // your own death isn't voiced here
            if ((v.transform.position - me.transform.position).sqrMagnitude > 110f * 110f) return;
            SoundBank bank = Sfx.Bank;
            if (bank == null) return;
            Sfx.PlayVoice(bank.hurtCries, v.transform.position + Vector3.up * 3f, 0.75f, 6f, 110f);
        }
    }
}
