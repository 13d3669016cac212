// Stand-in for the string helpers of CsLib, the outside helper library, which is not to be had here.
namespace CsLib
{
    using System.IO;

    public static class StringLib
    {
        /// <summary>
        /// The path without its extension; the folder stays. For example "logs/a.txt" gives "logs/a".
        /// </summary>
        public static string FilenameWithoutExtension(string path)
        {
            return Path.ChangeExtension(path, null);
        }

        /// <summary>
        /// The extension without its period. For example "logs/a.txt" gives "txt".
        /// </summary>
        public static string FilenameExtensionWithoutPeriod(string path)
        {
            return Path.GetExtension(path).TrimStart('.');
        }

        /// <summary>
        /// A null string gives "".
        /// </summary>
        public static string AsNonNullString(this string text)
        {
            return text ?? string.Empty;
        }
    }
}
