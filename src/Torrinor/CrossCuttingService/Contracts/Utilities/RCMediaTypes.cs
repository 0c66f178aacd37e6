namespace Torrinor.CrossCuttingService.Contracts.Utilities
{
    /// <summary>
    /// The media types of the responses.
    /// </summary>
    public static class RCMediaTypes
    {
        public const string APPLICATION_JSON = "application/json";
    }
}
