/*
 * Gives the embedded sounds as streams. Each getter looks up its own name through one resource
 * manager shared by all four.
 */
namespace LogNut.Properties
{
    using System.IO;
    using System.Resources;

    /// <summary>
    /// The sounds embedded through Resources.resx.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// The manager reads the resource set with this base name from this class's own assembly.
        /// GetStream gives null for a name the set lacks.
        /// </summary>
        private static readonly ResourceManager _resourceManager = new ResourceManager("LogNut.Properties.Resources", typeof(Resources).Assembly);

        internal static UnmanagedMemoryStream Moog01
        {
            get { return _resourceManager.GetStream("Moog01"); }
        }

        internal static UnmanagedMemoryStream DrumHit2
        {
            get { return _resourceManager.GetStream("DrumHit2"); }
        }

        internal static UnmanagedMemoryStream DrumHit
        {
            get { return _resourceManager.GetStream("DrumHit"); }
        }

        internal static UnmanagedMemoryStream BreakingGlass
        {
            get { return _resourceManager.GetStream("BreakingGlass"); }
        }
    }
}
