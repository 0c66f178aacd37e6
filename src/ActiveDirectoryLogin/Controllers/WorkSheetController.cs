/*
 * Declares what a typed worksheet controller must supply. One hook turns a concurrently filled bag
 * of T items into a JSON array of skips, and another adds a placeholder object for a numbered
 * instance to a JSON array. The placeholder marker text is fixed as a constant.
 */
using System.Collections.Concurrent;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json.Linq;
using Torrinor.MvcInfrastructure;

namespace ActiveDirectoryLogin.Controllers
{
   [SessionState(SessionStateBehavior.ReadOnly)]
   public abstract class WorkSheetController<T> : BaseController
   {
      protected abstract JArray BuildSkips(ConcurrentBag<T> objectData);
      protected new const string WebViewPlaceholderString = "WV_PLACEHOLDER";
      protected abstract void AddPlaceholderObject(JArray data, int instance);
   }
}
