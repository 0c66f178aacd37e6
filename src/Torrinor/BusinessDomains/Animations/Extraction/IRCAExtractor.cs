namespace Torrinor.BusinessDomains.Animations.Extraction
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Extracts the files of an RCA animation package.
    /// </summary>
    public interface IRCAExtractor
    {
        /// <summary>
        /// The files of the package by their paths in it.
        /// </summary>
        IDictionary<string, byte[]> ExtractFiles(Stream rcaPackage);
    }
}
