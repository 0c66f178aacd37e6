/*
 * Try-pattern lookup of a named integer argument from an MVC authorization context; the return
 * value says whether it succeeded.
 */
using System.Web.Mvc;

namespace ActiveDirectoryLogin.MVCInfrastructure
{
    public interface IAuthorizationContextParameterExtractor
    {
        bool TryGetIntegerArgument(AuthorizationContext filterContext, string argumentName, out int argumentValue);
    }
}
