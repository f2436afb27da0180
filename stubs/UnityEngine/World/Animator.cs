// Stand-in for Unity's Animator: keeps parameters, layer weights and the current state name; bones are found by name among the children.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms }
    public enum HumanBodyBones { Hips, Spine, Chest }

    public partial class RuntimeAnimatorController : Object { }

    public partial struct AnimatorStateInfo
    {
        internal string name;
        internal float time;
        public bool IsName(string n) => n == name || n != null && name != null && n.EndsWith("." + name);
    }

    public partial class Animator : Behaviour
    {
        class Params { public Dictionary<int, object> v = new Dictionary<int, object>(); public Dictionary<int, float> w = new Dictionary<int, float>(); public Dictionary<int, AnimatorStateInfo> st = new Dictionary<int, AnimatorStateInfo>(); public Animator owner; }
        Params ps = new Params();
        Params P
        {
            get
            {
                if (ps.owner != this) ps = new Params { owner = this, v = new Dictionary<int, object>(ps.v), w = new Dictionary<int, float>(ps.w), st = new Dictionary<int, AnimatorStateInfo>(ps.st) };
                return ps;
            }
        }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool isHuman => GetBoneTransform(HumanBodyBones.Hips) != null;

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }
        T Get<T>(int id) => P.v.TryGetValue(id, out var o) && o is T t ? t : default;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => P.v[id] = value;
        public bool GetBool(int id) => Get<bool>(id);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => P.v[id] = value;
        public void SetFloat(int id, float value) => P.v[id] = value;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>
        /// The trigger stays true until something sets it again, since nothing here evaluates
        /// transitions. In Unity, a trigger resets once a transition consumes it.
        /// </summary>
        public void SetTrigger(int id) => P.v[id] = true;
        public void SetLayerWeight(int layer, float weight) => P.w[layer] = weight;
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
            => P.st[System.Math.Max(layer, 0)] = new AnimatorStateInfo { name = stateName, time = normalizedTime };
        /// <summary>
        /// States change only through Play, and their time never advances. In Unity, the state
        /// machine moves them on each update.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => P.st.TryGetValue(layerIndex, out var s) ? s : default;

        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            string n = bone.ToString();
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == n || t.name.EndsWith(":" + n) || t.name.EndsWith("_" + n) || t.name.EndsWith(" " + n)) return t;
            return null;
        }
    }
}
