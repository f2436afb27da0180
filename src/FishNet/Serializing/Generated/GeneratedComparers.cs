/*
 * Registers no custom comparers: the startup hook that Unity runs on load has an empty body, so
 * nothing here touches FishNet's comparer state.
 */
using FishNet.CodeGenerating;

namespace FishNet.Serializing.Generated
{
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static class GeneratedComparers___Internal
    {
        [UnityEngine.RuntimeInitializeOnLoadMethodAttribute]
        private static void InitializeOnce()
        {
        }
    }
}
