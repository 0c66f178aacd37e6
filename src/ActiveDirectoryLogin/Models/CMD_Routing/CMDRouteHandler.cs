using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace ActiveDirectoryLogin.Models.CMD_Routing
{
    /// <summary>
    /// Route handler of the CMD routes ({prefix}CMD/{action}/{id}). The login command (cmd=5) is
    /// served by the LoginCMD controller, every other command by the controller the route names
    /// (CMD). The request's session state follows the chosen controller, so CMD requests keep
    /// their read-only session while login may write it.
    /// </summary>
    public class CMDRouteHandler : IRouteHandler
    {
        /// <summary>
        /// The command number of a login, key or logout request.
        /// </summary>
        private const int LoginCommand = 5;

        /// <summary>
        /// The controller that serves the login command.
        /// </summary>
        private const string LoginControllerName = "LoginCMD";

        /// <summary>
        /// Chooses the controller and returns the handler that runs it.
        /// </summary>
        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            int cmd;
            if (int.TryParse(requestContext.HttpContext.Request.QueryString["cmd"], out cmd) && cmd == LoginCommand)
            {
                requestContext.RouteData.Values["controller"] = LoginControllerName;
            }

            string controllerName = requestContext.RouteData.GetRequiredString("controller");
            IControllerFactory controllerFactory = ControllerBuilder.Current.GetControllerFactory();
            requestContext.HttpContext.SetSessionStateBehavior(controllerFactory.GetControllerSessionBehavior(requestContext, controllerName));

            return new CMDAsyncHandler(requestContext);
        }
    }
}
