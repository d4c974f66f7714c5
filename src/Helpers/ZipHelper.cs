/*
 * Extracts a zip archive into a target directory through the framework's ZipFile; the public
 * method only forwards to the private one.
 */
using System.IO.Compression;

namespace WSReport.Web.Helpers
{
    internal static class ZipHelper
    {
        public static void ExtractZip(string zipFile, string targetDir)
        {
            ExtractZip3(zipFile, targetDir);
        }

        private static void ExtractZip3(string zipFile, string targetDir)
        {
            System.IO.Compression.ZipFile.ExtractToDirectory(zipFile, targetDir);
        }
    }
}
