// Stand-in for the sound helper of CsLib, the outside helper library, which is not to be had here.
namespace CsLib
{
    using System.IO;
    using System.Media;

    public static class AudioLib
    {
        /// <summary>
        /// Plays the sound from its start, without waiting for it to end.
        /// </summary>
        public static void PlaySoundResource(UnmanagedMemoryStream soundResource)
        {
            soundResource.Position = 0;
            new SoundPlayer(soundResource).Play();
        }
    }
}
