using System;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// One plane type you can fly: its team, art, flight figures and bomb load.
    /// </summary>
    [Serializable]
    public class PlaneDef
    {
        public string name;
        public Team team;
        public GameObject prefab;
        [TextArea] public string blurb;
        public Vector3 modelEuler;
        public int skin;        // texture set index: 1 swaps in the alt textures
        public bool disabled;
        public bool escortBomber;
        public bool airship;    // many-gunned bomber
        public GameObject[] skinPrefabs;
        /// <summary>
        /// Null or empty skinPrefabs, or a negative index, gives the base prefab. Larger indices
        /// wrap: index 5 with 3 skins picks skinPrefabs[2].
        /// </summary>
        public GameObject PrefabFor(int skinIndex)
            => skinPrefabs == null || skinPrefabs.Length == 0 || skinIndex < 0
                ? prefab : skinPrefabs[skinIndex % skinPrefabs.Length];

        public float maxSpeed = 70f;
        public float agility = 1f;
        public float health = 100f;
        public int bombs = 6;
    }

    public class PlaneCatalog : MonoBehaviour
    {
        public static PlaneCatalog I { get; private set; }
        public PlaneDef[] planes;
        public PlaneDef[] ww2Planes;
        PlaneDef[] ww1Planes;
        public Texture2D[] altSkins;                       // alt (a02) texture sets

        /// <summary>The alt (-a) texture for a given albedo, null if this plane has none.</summary>
        public Texture2D FindAlt(string a01Name)
        {
            // Every "_a01_" is replaced. A name without it is looked up unchanged.
            string want = a01Name.Replace("_a01_", "_a02_");
            foreach (var t in altSkins)
                if (t != null && t.name == want) return t;
            return null;
        }

        void Awake()
        {
            I = this;
            // This has to come before Apply, which overwrites planes. Without it, going back from
            // WW2 would lose the WW1 array.
            ww1Planes = planes;                   // the WW1 pool, as set in the prefab
            Apply(MatchRules.CurrentEra);
        }

        /// <summary>WW2 swaps the pool to ww2Planes when that set has any planes.</summary>
        public void Apply(Era e)
        {
            if (ww1Planes == null) return;        // Awake hasn't run yet; it applies the era itself
            planes = (e == Era.WW2 && ww2Planes != null && ww2Planes.Length > 0) ? ww2Planes : ww1Planes;
        }

        public PlaneDef BomberDef()
        {
            // This searches only the current era's pool and returns the first escort bomber. It is
            // null if the pool has none.
            foreach (var p in planes) if (p.escortBomber) return p;
            return null;
        }

        public int IndexOf(PlaneDef d) => Array.IndexOf(planes, d);

        /// <summary>Stable type number, independent of era: WW1 0..n-1, then ww2Planes slots
        /// appended after the whole WW1 array, then the name's hash for anything else.</summary>
        public int TypeIndex(PlaneDef d)
        {
            if (d == null) return 0;
            int i = ww1Planes != null ? Array.IndexOf(ww1Planes, d) : -1;
            if (i >= 0) return i;
            int j = ww2Planes != null ? Array.IndexOf(ww2Planes, d) : -1;
            // With 5 WW1 planes, ww2Planes[2] gets 7. A def in neither array falls back to its
            // name's hash.
            return j < 0 ? Mathf.Abs(d.name.GetHashCode()) : (ww1Planes != null ? ww1Planes.Length : 0) + j;
        }

        public PlaneDef[] ForTeam(Team t)
        {
            var list = new System.Collections.Generic.List<PlaneDef>();
            // This uses the current era's pool and skips disabled planes. If nothing matches, the
            // result is an empty array.
            foreach (var p in planes)
                if (p.team == t && !p.disabled) list.Add(p);
            return list.ToArray();
        }
    }
}
