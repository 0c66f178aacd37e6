using System;

namespace Torrinor.CrossCuttingServices.Json
{
    /// <summary>
    /// JSON text could not be converted to the requested type.
    /// </summary>
    public class JsonConvertException : Exception
    {
        public JsonConvertException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
