using UnityEngine;

namespace WWFlyers
{
    /// <summary>The shared parachute: a canopy attached above a falling soldier, and a fallen
    /// chute left on the ground after landing.</summary>
    public static class Chute
    {
        public const string CanopyName = "Canopy";
        const float Scale = 2.4f;               // canopy size

        /// <summary>Attach the canopy over the body's centre. `grow` adds a 0.5 s scale-up.</summary>
        public static void AttachCanopy(Transform soldier, bool grow)
        {
            // A soldier who already carries a canopy never gets a second one.
            if (soldier.Find(CanopyName) != null) return;

            GameObject prefab = Resources.Load<GameObject>("Parachute");
            if (prefab == null) return;

            GameObject canopy = Object.Instantiate(prefab, soldier);
            canopy.name = CanopyName;
            // Only the pelvis's horizontal offset is kept, so the canopy is centred over the hips
            // at the soldier's origin height.
            canopy.transform.localPosition = BodyCentre(soldier);
            canopy.transform.localRotation = Quaternion.identity;
            canopy.transform.localScale = Vector3.one * Scale;
            if (grow) canopy.AddComponent<CanopyGrow>();
        }

        /// <summary>Horizontal position of the pelvis in soldier-local space, or zero when the
        /// soldier has no humanoid animator.</summary>
        static Vector3 BodyCentre(Transform soldier)
        {
            var anim = soldier.GetComponentInChildren<Animator>();
            Transform pelvis = anim != null && anim.isHuman ? anim.GetBoneTransform(HumanBodyBones.Hips) : null;
            if (pelvis == null) return Vector3.zero;
            Vector3 lp = soldier.InverseTransformPoint(pelvis.position);
            return new Vector3(lp.x, 0f, lp.z);
        }

        /// <summary>A fallen chute at the feet, randomly turned, removed after 75 seconds.</summary>
        public static void SpawnGround(Vector3 at)
        {
            GameObject prefab = Resources.Load<GameObject>("ParachuteGround");
            if (prefab == null) return;

            // Lifted 4 cm so it does not sit exactly in the ground surface.
            GameObject go = Object.Instantiate(prefab, at + Vector3.up * 0.04f, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
            go.name = "ChuteOnGround";
            go.transform.localScale = Vector3.one * Scale;
            Object.Destroy(go, 75f);
        }
    }

    /// <summary>Opens an airborne chute with a short scale-up instead of a snap.</summary>
    public class CanopyGrow : MonoBehaviour
    {
        float t;
        Vector3 full;

        /// <summary>
        /// Start runs after AttachCanopy set the scale, so `full` is the 2.4 canopy size before
        /// shrinking to 15%.
        /// </summary>
        void Start() { full = transform.localScale; transform.localScale = full * 0.15f; }

        void Update()
        {
            // t reaches 1 after 0.5 s. At 0.25 s, t is 0.5, SmoothStep gives 0.5, and the scale is
            // 0.575 of full.
            t += Time.deltaTime / 0.5f;
            transform.localScale = Vector3.Lerp(full * 0.15f, full, Mathf.SmoothStep(0f, 1f, t));
            // SmoothStep clamps t, so the last frame lands exactly on full scale before the
            // component removes itself.
            if (t >= 1f) Destroy(this);
        }
    }
}
