/*
 * Tells whether a path's extension equals one of the attribute's allowed extensions, using
 * EqualsIgnoreCaseN. Path.GetExtension keeps the dot ("b.png" gives ".png"), so allowed entries
 * must include it too.
 */
using System.IO;
using Carbon.Attributes;

namespace Carbon.Core.Unity
{
    public static class UnityStreamableAssetTypePropertyExtensions
    {
        public static bool FileMatchesExpectedExtensions(
            this UnityStreamableAssetTypePropertyAttribute attr,
            string filePath) {
            string fileExt = Path.GetExtension(filePath);
            foreach (var ext in attr.AllowedFileExtensions) {
                if (ext.EqualsIgnoreCaseN(fileExt)) { return true; }
            }

            return false;
        }
    }
}
