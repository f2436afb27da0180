using UnityEngine;

namespace WWFlyers {

// Units for the battlefield: the inspector values are the WW1 set, with an
// optional WW2 set swapped in by era.
public class BattleCatalog : MonoBehaviour {
    public string AlliesLabel = "British";
    public string CentralLabel = "German";
    public GameObject alliesSoldier, centralSoldier, alliesTank, centralTank, artillery,
                     shellPrefab, rifle;
    public GameObject[] caveRocks;
    public GameObject[] alliesTransports, centralTransports;
    [System.Serializable]
    public class UnitSet {
        public GameObject alliesSoldier, centralSoldier, alliesTank, centralTank, rifle;
        public GameObject[] alliesTanks, centralTanks;    // era's random armour pools
        public GameObject artillery;
        public float soldierYaw, tankYaw, unitScale, tankHullScale,
                     artilleryYaw, artilleryScale;
        public string alliesLabel, centralLabel;
    }
    public BattleCatalog.UnitSet ww2;
    BattleCatalog.UnitSet ww1;            // snapshot of the inspector-set WW1 units
    public GameObject[] alliesTanks, centralTanks;

    public GameObject TransportFor(Team t, int key) {
        GameObject[] list = t == Team.Allies ? alliesTransports : centralTransports;
        // The product wraps as unchecked int, the uint cast and shift keep its top 16 bits
        // (0..65535), so the modulo is never negative. The same key always picks the same
        // transport; key 0 picks index 0.
        return list == null || list.Length == 0 ? null : list[(int)((uint)(key * -1640531535) >> 16) % list.Length];
    }
    public bool HasTransports => alliesTransports != null && alliesTransports.Length > 0
                              && centralTransports != null && centralTransports.Length > 0;
    // A keyed pick from the armour pool so a side brings several kinds.
    public GameObject CentralTankFor(int key) {
        // An empty or unset pool falls back to the single tank, so a set with no pool still spawns
        // armour.
        if (centralTanks == null || centralTanks.Length == 0) return centralTank;
        return centralTanks[(int)((uint)(key * -1640531535) >> 16) % centralTanks.Length];
    }
    public GameObject AlliesTankFor(int key) {
        if (alliesTanks == null || alliesTanks.Length == 0) return alliesTank;
        return alliesTanks[(int)((uint)(key * -1640531535) >> 16) % alliesTanks.Length];
    }
    /// <summary>
    /// Fields from here down are not in UnitSet, so Apply never changes them and both eras share
    /// them.
    /// </summary>
    public GameObject bombPrefab;
    public float tankYaw = 90f, soldierYaw = 0f;    // turn whole set to match prefab orientation
    public float artilleryYaw = 90f, artilleryScale;
    public float tankHullScale = 0.3f;
    public float unitScale = 0.4f, tankScale = 0.3f;
    public float structureScale = 0.5f;
    public float fieldHalfLength = 320f;            // Z extent of the open field
    public float fieldHalfWidth = 360f;

    // Swap every unit to the current era. Called from Awake and from
    // MatchRules when switching worlds at runtime.
    public void Apply(Era e) {
        // Before Awake there is no WW1 snapshot, so a swap here would have nothing to restore
        // from.
        if (ww1 == null) return;          // Awake hasn't run yet — values are the defaults
        // WW2 is used only when its set has an allies soldier; otherwise the WW1 snapshot is
        // restored, which also undoes an earlier WW2 swap.
        UnitSet s = e == Era.WW2 && ww2 != null && ww2.alliesSoldier != null ? ww2 : ww1;
        alliesSoldier = s.alliesSoldier; centralSoldier = s.centralSoldier;
        alliesTank = s.alliesTank; centralTank = s.centralTank; rifle = s.rifle;
        artillery = s.artillery; artilleryYaw = s.artilleryYaw; artilleryScale = s.artilleryScale;
        alliesTanks = s.alliesTanks; centralTanks = s.centralTanks;
        soldierYaw = s.soldierYaw; tankYaw = s.tankYaw;
        unitScale = s.unitScale; tankHullScale = s.tankHullScale;
        AlliesLabel = s.alliesLabel; CentralLabel = s.centralLabel;
    }
    /// <summary>
    /// The snapshot must be taken before Apply runs, or a WW2 start would copy WW2 units in as the
    /// WW1 set. An unset artillery scale (0 or less) becomes tankScale × 1.4, e.g. 0.3 gives 0.42.
    /// </summary>
    void Awake() { I = this; ww1 = new UnitSet {              // inspector values are the WW1 set
        alliesSoldier = alliesSoldier, centralSoldier = centralSoldier,
        alliesTank = alliesTank, centralTank = centralTank, rifle = rifle,
        alliesTanks = alliesTanks, centralTanks = centralTanks,
        soldierYaw = soldierYaw, tankYaw = tankYaw,
        unitScale = unitScale, tankHullScale = tankHullScale,
        artillery = artillery, artilleryYaw = artilleryYaw, artilleryScale = artilleryScale > 0f ? artilleryScale : tankScale * 1.4f,
        alliesLabel = AlliesLabel, centralLabel = CentralLabel};
      Apply(MatchRules.CurrentEra); }
    public static BattleCatalog I { get; private set; }

    public Vector3 TrenchPoint(Team t, float x) =>
        new Vector3(x, TerrainHeight(x, TrenchZ(t)), TrenchZ(t));
    /// <summary>
    /// Allies dig in at -fieldHalfLength (-320 by default), the other side at +320.
    /// </summary>
    public float TrenchZ(Team t) => t == Team.Allies ? -fieldHalfLength : fieldHalfLength;

    public static float TerrainHeight(float x, float z) {
        Terrain tr = Terrain.activeTerrain;
        if (tr == null) return 0f;
        // SampleHeight is relative to the terrain's origin, so the terrain's own Y is added for a
        // world height. With no active terrain the ground is taken as 0.
        return tr.SampleHeight(new Vector3(x, 0, z)) + tr.transform.position.y;
    }
}
}
