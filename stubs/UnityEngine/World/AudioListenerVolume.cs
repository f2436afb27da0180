// Stand-in for Unity's AudioSource.ignoreListenerVolume (the music is not turned down by the listener's volume).
namespace UnityEngine
{
    public partial class AudioSource
    {
        public bool ignoreListenerVolume { get; set; }
    }
}
