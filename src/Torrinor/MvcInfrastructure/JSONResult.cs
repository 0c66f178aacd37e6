/*
 * Action result that serializes its Data with default Json.NET settings and writes it as the
 * response body with a JSON content type. It leaves the status code untouched.
 */
using System.Web.Mvc;
using Newtonsoft.Json;

namespace Torrinor.MvcInfrastructure
{
    public class JSONResult : ActionResult
    {
        public JSONResult(object data)
        {
            Data = data;
        }

        public object Data { get; }

        public override void ExecuteResult(ControllerContext context)
        {
            var response = context.HttpContext.Response;
            response.ContentType = "application/json";
            response.Write(JsonConvert.SerializeObject(Data));
        }
    }
}
