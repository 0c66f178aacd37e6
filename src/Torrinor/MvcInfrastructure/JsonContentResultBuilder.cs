/*
 * Wraps the output of an injected IJsonConverter in a ContentResult with a JSON content type. The
 * three methods differ only in which converter method produces the text, so any formatting or
 * casing choice lives in the converter.
 */
using System.Web.Mvc;
using Torrinor.CrossCuttingServices.Json;

namespace Torrinor.MvcInfrastructure
{
    public class JsonContentResultBuilder : IJsonContentResultBuilder
    {
        private readonly IJsonConverter jsonConverter;

        public JsonContentResultBuilder(IJsonConverter jsonConverter)
        {
            this.jsonConverter = jsonConverter;
        }

        /// <summary>
        /// Unlike JSONResult, the text is produced up front and stored in Content, so it can be
        /// inspected before the result executes.
        /// </summary>
        public ContentResult ObjectAsCompactJsonResponse(object responseObject)
        {
            return new ContentResult
            {
                Content = jsonConverter.CompactConvert(responseObject),
                ContentType = "application/json"
            };
        }

        public ContentResult ObjectAsCompactJsonResponseMaintainCasing(object responseObject)
        {
            return new ContentResult
            {
                Content = jsonConverter.CompactConvertMaintainCasing(responseObject),
                ContentType = "application/json"
            };
        }

        public ContentResult ObjectAsJsonResponse(object responseObject)
        {
            return new ContentResult
            {
                Content = jsonConverter.Convert(responseObject),
                ContentType = "application/json"
            };
        }
    }
}
