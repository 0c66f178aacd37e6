namespace Torrinor.BusinessDomains.Animations.Extraction
{
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    /// <summary>
    /// Extracts the files of an RCA animation package, a zip archive of the animation's files.
    /// </summary>
    public class RCAExtractor : IRCAExtractor
    {
        /// <summary>
        /// The files of the package by their paths in it.
        /// </summary>
        public IDictionary<string, byte[]> ExtractFiles(Stream rcaPackage)
        {
            using (var archive = new ZipArchive(rcaPackage, ZipArchiveMode.Read, true))
            {
                return archive.Entries.Where(entry => entry.Name.Length > 0).ToDictionary(entry => entry.FullName, ReadEntry);
            }
        }

        private static byte[] ReadEntry(ZipArchiveEntry entry)
        {
            using (Stream entryStream = entry.Open())
            using (var contents = new MemoryStream())
            {
                entryStream.CopyTo(contents);
                return contents.ToArray();
            }
        }
    }
}
