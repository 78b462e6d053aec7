using System;
using System.IO;

namespace Eco.Common
{
    /// <summary>
    /// File name helpers.
    /// </summary>
    public static class FileUtility
    {
        /// <summary>
        /// True when the file name ends with the extension, in any case.
        /// </summary>
        public static bool IsMatchingExtension(string filename, string extension)
        {
            return !string.IsNullOrEmpty(filename)
                   && string.Equals(Path.GetExtension(filename), NormalizeExtension(extension), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The file name without its folder and without the extension; other dots in the name stay.
        /// </summary>
        public static string GetFileNameWithoutExtension(string filename, string extension)
        {
            var name = Path.GetFileName(filename);
            return IsMatchingExtension(name, extension) ? name.Substring(0, name.Length - NormalizeExtension(extension).Length) : name;
        }

        private static string NormalizeExtension(string extension)
        {
            return extension.StartsWith(".") ? extension : "." + extension;
        }
    }
}
