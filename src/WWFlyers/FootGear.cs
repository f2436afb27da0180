using System;
using UnityEngine;

namespace WWFlyers
{
    [CreateAssetMenu(menuName = "WW Flyers/Foot Gear")]
    /// What soldiers on foot carry and wear, by era, team and class: held guns, WW2 held meshes and body
    /// props, and sleeve/hand looks. Loaded once from Resources ("FootGear").
    public class FootGear : ScriptableObject
    {
        /// A held gun: its prefab, mounting rotation and hand-frame measurements.
        [Serializable] public class Gun
        {
            public GameObject prefab;
            public Vector3 euler;
            public bool keepRot;
            /// Hand-frame offset and grip measurements.
            public Vector3 offset = new Vector3(0.22f, -0.24f, 0.55f);
            public float length = 0.95f, frontGrip = 0.1f, gripDrop = 0.05f, gripHalf = 0.03f, muzzle = 1f;
        }
        /// The sleeve and hand materials and colours.
        [Serializable] public class ArmLook
        {
            public Material sleeveMat, handMat;
            public Color sleeve = new Color(0.3f, 0.4f, 0.18f), hand = new Color(0.8f, 0.64f, 0.52f);
        }
        /// <summary>
        /// The era's default guns. ww1 is the last fallback for every pick.
        /// </summary>
        public Gun ww1 = new Gun(), ww2 = new Gun();
        // Per-class held guns, indexed by SoldierClass. Rows without a prefab fall back to the neutral row,
        // then to the era's gun.
        public Gun[] ww1Class = new Gun[3], ww2Class = new Gun[3], // neutral fallback (used when a team row is unset)
            ww1AlliesClass = new Gun[3], ww1CentralClass = new Gun[3],
            ww2AlliesClass = new Gun[3], ww2CentralClass = new Gun[3];
        // Per-team, per-class WW2 held meshes and body props, indexed by SoldierClass.
        public Mesh[] ww2AlliesHeld = new Mesh[3], ww2CentralHeld = new Mesh[3];
        public GameObject[] ww2AlliesBody = new GameObject[3], ww2CentralBody = new GameObject[3];
        public ArmLook ww1Allies = new ArmLook(), ww1Central = new ArmLook(),
                       ww2Allies = new ArmLook(), ww2Central = new ArmLook();

        static FootGear loaded;
        static bool tried;
        public static FootGear I
        {
            get
            {
                if (!tried) { tried = true; loaded = Resources.Load<FootGear>("FootGear"); }
                return loaded;
            }
        }

        /// <summary>
        /// The WW2 gun is returned only when its prefab is set. Everything else, WW1 included, gets
        /// ww1.
        /// </summary>
        public Gun For(Era e) => e == Era.WW2 && ww2 != null && ww2.prefab != null ? ww2 : ww1;

        /// Team-agnostic class pick: the neutral row for the class, then the era's gun.
        public Gun For(Era e, SoldierClass c)
        {
            Gun[] classes = e == Era.WW2 ? ww2Class : ww1Class;
            // Indexed by the SoldierClass value. A short array or an unset row falls through to
            // the era gun.
            Gun g = classes != null && classes.Length > (int)c ? classes[(int)c] : null;
            return g != null && g.prefab != null ? g : For(e);
        }

        /// Team×class pick: the team's own row for the class, then the neutral row for the class, then the
        /// era's gun.
        public Gun For(Era e, Team t, SoldierClass c)
        {
            Gun[] row = e == Era.WW2
                ? (t == Team.Central ? ww2CentralClass : ww2AlliesClass)
                : (t == Team.Central ? ww1CentralClass : ww1AlliesClass);
            Gun g = row != null && row.Length > (int)c ? row[(int)c] : null;
            // Fallback order: the team's row, then the neutral class row, then the era gun.
            return g != null && g.prefab != null ? g : For(e, c);
        }

        /// The team's WW2 held mesh for the class; null for WW1 or a missing row.
        public Mesh HeldFor(Era e, Team t, SoldierClass c)
        {
            // WW1 never has a held mesh.
            if (e != Era.WW2) return null;
            Mesh[] row = t == Team.Central ? ww2CentralHeld : ww2AlliesHeld;
            return row != null && row.Length > (int)c ? row[(int)c] : null;
        }

        /// The team's WW2 body prop for the class; null for WW1 or a missing row.
        public GameObject BodyFor(Era e, Team t, SoldierClass c)
        {
            if (e != Era.WW2) return null;
            GameObject[] row = t == Team.Central ? ww2CentralBody : ww2AlliesBody;
            return row != null && row.Length > (int)c ? row[(int)c] : null;
        }

        /// Team-aware sleeve/hand pick. WW2 uses its team look; WW1 uses its own team look unless a WW2 gun
        /// prefab is set, in which case it takes the WW2 materials and hand colour with a fixed sleeve colour.
        public ArmLook ArmFor(Era e, Team t)
        {
            ArmLook ww2Look = t == Team.Central ? ww2Central : ww2Allies;
            if (e == Era.WW2) return ww2Look;
            // WW1 borrows the WW2 materials whenever a WW2 gun prefab is set.
            if (ww2 == null || ww2.prefab == null)
                return t == Team.Central ? ww1Central : ww1Allies;
            // A new ArmLook is built on every call, so editing it leaves the asset's looks
            // untouched.
            return new ArmLook
            {
                sleeveMat = ww2Look.sleeveMat, handMat = ww2Look.handMat,
                hand = ww2Look.hand,
                sleeve = t == Team.Central ? new Color(0.42f, 0.43f, 0.45f) : new Color(0.30f, 0.40f, 0.18f)
            };
        }
    }
}
