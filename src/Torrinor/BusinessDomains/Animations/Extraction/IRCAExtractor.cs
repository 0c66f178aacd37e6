namespace Torrinor.BusinessDomains.Animations.Extraction
{
    /// <summary>
    /// Extracts the files of an RCA animation package.
    /// </summary>
    public interface IRCAExtractor
    {
    }
}
