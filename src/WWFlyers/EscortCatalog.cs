using UnityEngine;

namespace WWFlyers
{
    /// <summary>The bomber escort's art in the scene: the city's 5 m ground tiles, props, buildings, and the
    /// rubble, fire and smoke of what the raid knocks down.</summary>
    public class EscortCatalog : MonoBehaviour
    {
        public static EscortCatalog I { get; private set; }
        public GameObject road, concrete, footpath;
        public GameObject lightPost, statue, flagPole, flak, searchlight;
        public GameObject stateBuilding;
        public GameObject[] townHouses, towers, farmHouses, industrial;
        public GameObject[] vehicles, clutter, trees;
        public GameObject[] rubble, bigFire;
        public GameObject bigSmoke;
        /// <summary>
        /// Each Awake overwrites I, so with two catalogs the later one to wake wins.
        /// </summary>
        void Awake() { I = this; }
    }
}
