namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    /// <summary>
    /// The outcome of a read or write of an object's live data.
    /// </summary>
    public enum LiveDataEditResultCode
    {
        Success = 0,

        /// <summary>
        /// There is no such object, or its system is not reached.
        /// </summary>
        NotFound = 1,

        /// <summary>
        /// The object refused the write.
        /// </summary>
        Failed = 2
    }
}
