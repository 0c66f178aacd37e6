namespace Torrinor.CrossCuttingServices.Json
{
    /// <summary>
    /// Writes objects as JSON text for responses.
    /// </summary>
    public interface IJsonConverter
    {
        /// <summary>
        /// Indented JSON with camel-case property names.
        /// </summary>
        string Convert(object value);

        /// <summary>
        /// JSON without whitespace, with camel-case property names.
        /// </summary>
        string CompactConvert(object value);

        /// <summary>
        /// JSON without whitespace, with the property names as the types declare them.
        /// </summary>
        string CompactConvertMaintainCasing(object value);
    }
}
