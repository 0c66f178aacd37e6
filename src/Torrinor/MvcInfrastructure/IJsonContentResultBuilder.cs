/*
 * Builds MVC ContentResult JSON responses from any object, offering a default form and two compact
 * forms, one keeping casing.
 */
using System.Web;
using System.Web.Mvc;

namespace Torrinor.MvcInfrastructure
{
    public interface IJsonContentResultBuilder
    {
        ContentResult ObjectAsJsonResponse(object responseObject);
        ContentResult ObjectAsCompactJsonResponseMaintainCasing(object responseObject);
        ContentResult ObjectAsCompactJsonResponse(object responseObject);
    }
}
