/*
 * Reads a named route value as an integer. It returns false when the name is missing from the
 * route values or the value does not parse: "42" gives true and 42, "abc" gives false and 0.
 * Query-string values are not looked at.
 */
namespace ActiveDirectoryLogin.MVCInfrastructure
{
    using System.Web.Mvc;

    public class AuthorizationContextParameterExtractor : IAuthorizationContextParameterExtractor
    {
        public bool TryGetIntegerArgument(AuthorizationContext filterContext, string argumentName, out int argumentValue)
        {
            argumentValue = 0;

            return filterContext.RouteData.Values.TryGetValue(argumentName, out object tempValue)
                && int.TryParse(tempValue.ToString(), out argumentValue);
        }
    }
}
