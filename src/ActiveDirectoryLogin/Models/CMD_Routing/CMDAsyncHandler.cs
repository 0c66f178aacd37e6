using System;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Async;
using System.Web.Routing;
using System.Web.SessionState;

namespace ActiveDirectoryLogin.Models.CMD_Routing
{
    /// <summary>
    /// Runs the controller named in the route data of a CMD request, as MVC's own handler does:
    /// the controller comes from MVC's controller factory (and so from the dependency resolver),
    /// asynchronous controllers run asynchronously, and the controller is released when the
    /// request is done.
    /// </summary>
    public class CMDAsyncHandler : IHttpAsyncHandler, IRequiresSessionState
    {
        private readonly RequestContext requestContext;

        /// <summary>
        /// Lets only the first EndProcessRequest end the controller's execution.
        /// </summary>
        private readonly SingleEntryGate endGate = new SingleEntryGate();

        private IController controller;

        private IControllerFactory controllerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="CMDAsyncHandler"/> class.
        /// </summary>
        /// <param name="requestContext">The request and its route data.</param>
        public CMDAsyncHandler(RequestContext requestContext)
        {
            this.requestContext = requestContext;
        }

        /// <summary>
        /// Gets a value indicating whether one instance may serve several requests: it may not, it
        /// holds its request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the controller synchronously.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            this.CreateController();
            try
            {
                this.controller.Execute(this.requestContext);
            }
            finally
            {
                this.controllerFactory.ReleaseController(this.controller);
            }
        }

        /// <summary>
        /// Starts the controller. An asynchronous controller completes through the callback,
        /// which runs in the request's synchronization context when the work finished on another
        /// thread; a synchronous controller has completed when this returns.
        /// </summary>
        public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback callback, object extraData)
        {
            this.CreateController();

            var asyncController = this.controller as IAsyncController;
            if (asyncController != null)
            {
                SynchronizationContext syncContext = SynchronizationContextUtil.GetSynchronizationContext();
                AsyncCallback completed = null;
                if (callback != null)
                {
                    completed = asyncResult =>
                    {
                        if (asyncResult.CompletedSynchronously)
                        {
                            callback(asyncResult);
                        }
                        else
                        {
                            syncContext.Sync(() => callback(asyncResult));
                        }
                    };
                }

                try
                {
                    return asyncController.BeginExecute(this.requestContext, completed, extraData);
                }
                catch
                {
                    this.controllerFactory.ReleaseController(this.controller);
                    throw;
                }
            }

            var result = new SimpleAsyncResult(extraData);
            try
            {
                this.controller.Execute(this.requestContext);
            }
            finally
            {
                this.controllerFactory.ReleaseController(this.controller);
            }

            result.MarkCompleted(true, callback);
            return result;
        }

        /// <summary>
        /// Ends the asynchronous controller's execution and releases the controller.
        /// </summary>
        public void EndProcessRequest(IAsyncResult result)
        {
            var asyncController = this.controller as IAsyncController;
            if (asyncController == null || !this.endGate.TryEnter())
            {
                return;
            }

            try
            {
                asyncController.EndExecute(result);
            }
            finally
            {
                this.controllerFactory.ReleaseController(this.controller);
            }
        }

        /// <summary>
        /// Drops the optional route values that the URL left unset, then creates the controller
        /// the route data names through MVC's controller factory.
        /// </summary>
        private void CreateController()
        {
            RouteValueDictionary values = this.requestContext.RouteData.Values;
            foreach (string key in values.Where(entry => entry.Value == UrlParameter.Optional).Select(entry => entry.Key).ToList())
            {
                values.Remove(key);
            }

            string controllerName = this.requestContext.RouteData.GetRequiredString("controller");
            this.controllerFactory = ControllerBuilder.Current.GetControllerFactory();
            this.controller = this.controllerFactory.CreateController(this.requestContext, controllerName);
            if (this.controller == null)
            {
                throw new InvalidOperationException(string.Format("The controller factory returned no controller for the name '{0}'.", controllerName));
            }
        }
    }
}
