using UnityEngine;

namespace WWFlyers
{
    /// <summary>Drop one. Bombs listed as per-vehicle count with a reload,
    /// so dropping all of them from a bomber is a costly play.</summary>
    public class BombBay : MonoBehaviour
    {
        public int bombs = 6;
        public int max = 6;
        public float reload = 8;
        private float nextDrop;
        public float cooldown = 0.45f;
        private float reloadAt;
        /// <summary>Where the bomb is released, in the plane's local space: below the
        /// centre, so the bomb does not strike the plane it just left.</summary>
        public Vector3 dropPoint = new Vector3(0, -0.6f, 0);
        /// <summary>The round just dropped - exposed so a scenario can steer it onto a
        /// specific building section. Null until the first drop.</summary>
        public Bomb LastBomb;
        /// <summary>Debug surface: total bombs dropped, for runtime inspection.</summary>
        public static int Dropped;
        private Owner owner;
        private PlaneController plane;

        /// <summary>The belly has to be near a HORIZONTAL plane to point DOWN: a bomb
        /// released through a banked or inverted fuselage leaves with sideways velocity.</summary>
        public const float MinBellyUp = 0.25f;

        private void Awake()
        {
            owner = GetComponent<Owner>();
            plane = GetComponent<PlaneController>();
        }

        private void Update()
        {
            // One bomb is added per reload period until the bay holds max.
            if (bombs < max && Time.time > reloadAt)
            {
                bombs++;
                reloadAt = Time.time + reload;
            }
        }
        /// <summary>
        /// transform.up.y is the cosine of the tilt from level, so a value above 0.25 lets the
        /// plane bank or pitch up to about 75 degrees. Inverted flight gives a negative value.
        /// </summary>
        public bool BellyToGround => transform.up.y > MinBellyUp;

        public bool Drop()
        {
            if (bombs <= 0 || Time.time < nextDrop || !BellyToGround || MatchManager.RoundOver) return false;   // no bombs left, too fast, or flying inverted
            bombs--;
            nextDrop = Time.time + cooldown;
            Dropped++;
            // The timer restarts only once it has lapsed, so a drop during a running reload does
            // not delay the next bomb. With reload 8, the first drop at t=10 brings a bomb back at
            // t=18.
            if (Time.time > reloadAt) reloadAt = Time.time + reload;
            // A client asks the host for the drop and shows its own visual round.
            if (Net.NetSession.IsClientMode)
            {
                // A client returns before any Bomb exists, so LastBomb stays unchanged on that
                // side. The local count and cooldown are still spent.
                Net.NetSession.I.SendBomb();
                Net.PuppetWorld.LaunchVisualBomb(transform.TransformPoint(dropPoint),
                    plane != null ? plane.Velocity : Vector3.zero);
                return true;
            }
            var go = Bomb.CreateVisual();
            // The dive whistle and the smoke trail.
            FxLibrary.AttachBombWhistle(go);
            FxLibrary.AttachShellSmoke(go.transform);
            go.transform.position = transform.TransformPoint(dropPoint);
            go.transform.rotation = transform.rotation;
            var bomb = go.AddComponent<Bomb>();
            bomb.owner = owner;
            this.LastBomb = bomb;
            bomb.Launch(plane != null ? plane.Velocity : Vector3.zero);
            Net.NetEvents.Launch(go.transform.position,
                plane != null ? plane.Velocity : Vector3.zero, 0,
                owner != null && owner.TryGetComponent(out Damageable od) ? od.netId : (ushort)0);
            if (FxLibrary.I != null) FxLibrary.Play(FxLibrary.I.bombDrop, go.transform.position, 0.8f);
            return true;
        }
    }
}
