using System;

using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using Newtonsoft.Json;

using RCWebViewDBLibrary.Database_Accessors;
using System.Data.Linq;
using Newtonsoft.Json.Linq;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Controller for the user's What's New release notes opt-out setting
    /// </summary>
    public class WhatsNewController : BaseController
    {
        /// <summary>
        /// Get the latest release notes version that the user has acknowledged they will not see again
        /// </summary>
        /// <param name="userId">user id of the user requesting this value</param>
        /// <returns>the latest release notes version the current user has opted out of</returns>
        [System.Web.Mvc.AcceptVerbs(HttpVerbs.Get)]
        public ActionResult GetOptOutVersion(int userId)
        {
            ActionResult result = new EmptyResult();
            try
            {
                using (IDatabaseAccessor dba = new DatabaseAccessProvider().Get())
                {
                    // The userId parameter is not used here; the version is always read for the
                    // signed-in user, so one user can never read another's setting by passing a
                    // different id.
                    string optOutVersion = new WhatsNewAccessor(dba).GetVersion(CurrentUser.Id);

                    // The response shape is {"optOutVersion": value}; the client reads that key
                    // name, so renaming it breaks the caller.
                    JObject responseData = new JObject();
                    responseData["optOutVersion"] = optOutVersion;

                    var status = new ResponseObject { ResponseData = responseData };

                    result = CreateResult(status);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including opening the database, becomes the shared error response
                // rather than an unhandled exception.
                result = ExceptionResult(ex);
            }
            return result;
        }

        /// <summary>
        /// Insert or update the user-specific value for latest release notes version the user has opted out of
        /// </summary>
        /// <param name="userId">user id of the user requesting this change</param>
        /// <param name="optOutVersion">latest release notes version the user has opted out of</param>
        /// <returns>JsonResult with a 200 success status</returns> 
        [System.Web.Mvc.HttpPut]
        public ActionResult UpdateOptOutVersion(int userId, string optOutVersion)
        {
            ActionResult result = new EmptyResult();
            try
            {
                using (IDatabaseAccessor dba = new DatabaseAccessProvider().Get())
                {
                    // As with the read, the stored value is keyed to the signed-in user and the
                    // userId argument is ignored; the accessor decides whether this inserts or
                    // updates.
                    new WhatsNewAccessor(dba).SetVersion(CurrentUser.Id, optOutVersion);

                    result = CreateResult(200, "Success", null);
                }
            }
            catch (Exception ex)
            {
                result = ExceptionResult(ex);
            }
            return result;
        }
    }
}
