using System;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.SessionState;
using Newtonsoft.Json.Linq;
using System.Threading;
using Torrinor.MvcInfrastructure;
using Torrinor.BusinessDomains;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.WebView.Core.Legacy;
using ActiveDirectoryLogin.Models;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Logger;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebviewServiceLib;

namespace ActiveDirectoryLogin.Controllers
{
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class RCPController : BaseController
    {
        /// <summary>
        /// Commands above this value need change approval, except rcpGotAnyThing; see
        /// RequestRequiresApproval.
        /// </summary>
        private readonly byte rcpSendCmd = 100;
        private readonly byte rcpGotAnyThing = 201;

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Handles asynchronous querying of data from a controller, performing the operation in parallel and returning the results once completed.
        /// </summary>
        /// <param name="dest">Value indicating which system the data is intended for</param>
        /// <param name="src">Value indicating what type of data is present, in this example: PI has 2 types of system date, 0 = Runtime, 1 = Thread Library</param>
        /// <param name="cmd">Value indicating the command that is being sent</param>
        /// <param name="xl">Low byte of x that is sent when requesting date, Runtime Systems do not require this value to be sent</param>
        /// <param name="xh">High byte of x that is sent when requesting data, Runtime Systems do not require this value to be sent</param>
        [SiteSystemAccessFilter]
        public void QueryAsync(byte dest = 0, byte src = 0, byte cmd = 0, byte xl = 0, byte xh = 0, byte subd = 0, byte subt = 0)
        {
            // Increment before the task starts so the async manager cannot see zero outstanding
            // operations and complete the request before the work has run.
            AsyncManager.OutstandingOperations.Increment();
            Task.Factory.StartNew(() =>
            {
                ActionResult action = GetRCP(dest, src, cmd, xl, xh, subd, subt);
                // The key must match the name of QueryCompleted's parameter, which MVC fills from
                // AsyncManager.Parameters.
                AsyncManager.Parameters["action"] = action;
                // Decrement only after the result is stored, since reaching zero triggers
                // QueryCompleted.
                AsyncManager.OutstandingOperations.Decrement();
            });
        }

        /// <summary>
        /// Handles asynchronous querying of data from a controller, performing the operation in parallel and returning the results once completed.
        /// </summary>
        /// <param name="dest">Value indicating which system the data is intended for</param>
        /// <param name="src">Value indicating what type of data is present, in this example: PI has 2 types of system date, 0 = Runtime, 1 = Thread Library</param>
        /// <param name="cmd">Value indicating the command that is being sent</param>
        /// <param name="xl">Low byte of x that is sent when requesting date, Runtime Systems do not require this value to be sent</param>
        /// <param name="xh">High byte of x that is sent when requesting data, Runtime Systems do not require this value to be sent</param>
        /// <param name="data">Any data to be sent</param>
        [HttpPost]
        [SiteSystemAccessFilter]
        public void QueryAsync(byte dest = 0, byte src = 0, byte cmd = 0, byte xl = 0, byte xh = 0, byte subd = 0, byte subt = 0, string data = "")
        {
            AsyncManager.OutstandingOperations.Increment();
            Task.Factory.StartNew(() =>
            {
                ActionResult action = SetRCP(dest, src, cmd, xl, xh, subd, subt, data);
                AsyncManager.Parameters["action"] = action;
                AsyncManager.OutstandingOperations.Decrement();
            });
        }

        /// <summary>
        /// Returns result data from QueryAsync method  
        /// </summary>
        /// <param name="action">data returned from QueryAsync method</param>
        public ActionResult QueryCompleted(ActionResult action)
        {
            // Receives the result that GetRCP or SetRCP stored under "action".
            return action;
        }

        /// <summary>
        /// Sets data from a post command using data specified by the system name, or ID
        /// </summary>
        [HttpPost]
        [SiteSystemAccessFilter]
        public ActionResult RCPSystemSend(byte dest = 0, byte src = 0, byte cmd = 0, byte xl = 0, byte xh = 0, byte subd = 0, byte subt = 0, int cnt = 0, string data = "", string systemName = "", int systemId = -1)
        {
            
            // Approval is checked before the system lookup, so a refused command returns without
            // contacting the service; null means the request may proceed.
            ActionResult action = ChangeApprovalValidation(CurrentUser.Id, AppUrl, cmd);
            var obj =  new JObject();

            if (action != null)
            {
                return action;
            }

            Systems system = null;

            // -1 is the "no id" default; the system is then looked up by name within the current
            // site path.
            if (systemId !=-1)
            {
                system = LegacyDataAccessor.GetSystem(systemId);
            } else
            {
                system = LegacyDataAccessor.GetSystemByPath(AppUrl.SitePath, systemName);
            }

            if (system != null)
            {
                try
                {
                    var service = new Webview();
                    service.SetRCPData(system.Id, dest, src, cmd, xl, xh, subt, subd,data);
                  
                    obj["errMsg"] = "Success";
                    obj["errStatus"] = 200;
                    obj["systemName"] = system.SystemName;
                    obj["data"] = string.Empty;

                    // The approval period is extended only after the service call returned without
                    // throwing, and only for commands that need approval.
                    if (RequestRequiresApproval(cmd) && system.Id != -1)
                    {
                        int siteId = GeneralDBAccessor.GetSiteIdBySystem(system.Id);
                        ExtendApprovalPeriod(siteId, CurrentUser.Id);
                    }
                }
                catch (Exception e)
                {
                    // Failures report 0x201 (513) for a service exception and 0x1F5 (501) for an
                    // unknown system; success reports 200.
                    obj["errMsg"] = "RCWebViewService: " + e.Message;
                    obj["errStatus"] = 0x201;
                    obj["systemName"] = system.SystemName;
                    obj["data"] = string.Empty;
                }
            }
            else
            {
                obj["errMsg"] = "System does not exist";
                obj["errStatus"] = 0x1F5;
                obj["systemId"] = systemId;
                obj["data"] = string.Empty;
            }
            // The JSON is written as ASCII bytes from GetBytes rather than through Json().
            action = new FileStreamResult(new MemoryStream(GetBytes(obj.ToString())), "application/json");
            return action;
        }

        /// <summary>
        /// Gets data from a get command using the system specified by its ID
        /// </summary>
        [HttpGet]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.ADMCONFIG)]
        public ActionResult RCPSystemSend(byte dest = 0, byte src = 0, byte cmd = 0, byte xl = 0, byte xh = 0, byte subd = 0, byte subt = 0, int cnt = 0, string data = "", int systemId = -1)
        {
            string outData = String.Empty;

            var obj = new JObject();

            Systems system = null;

            // Only the id is used here; with the default -1 the response is always "System does
            // not exist".
            if (systemId != -1)
            {
                system = LegacyDataAccessor.GetSystem(systemId);
            }
            
            if (system != null)
            {
                try
                {
                    var service = new Webview();
                    outData = service.GetRCPData(system.Id, dest, src, cmd, xl, xh, subt, subd);

                    obj["errMsg"] = "Success";
                    obj["errStatus"] = 200;
                    obj["data"] = String.IsNullOrEmpty(outData) ? String.Empty : outData;
                    obj["systemName"] = AppUrl.SystemId;
                }
                catch (Exception e)
                {
                    obj["errMsg"] = "RCWebViewService: " + e.Message;
                    obj["errStatus"] = 0x201;
                    obj["systemName"] = system.SystemName;
                    obj["data"] = String.Empty;
                }
            }
            else
            {
                obj["errMsg"] = "System does not exist";
                obj["errStatus"] = 0x1F5;
                obj["systemId"] = systemId;
                obj["data"] = String.Empty;
            }
            return new FileStreamResult(new MemoryStream(GetBytes(obj.ToString())), "application/json");
        }

        /// <summary>
        /// Returns null when the command may proceed, otherwise the result from the approval check
        /// to send back instead.
        /// </summary>
        protected ActionResult ChangeApprovalValidation(int userId, IAppUrl appUrl, byte cmd)
        {
            ActionResult action = null;

            int siteId = 0;

            // On admin sites the path is not used and the site is resolved from the user alone.
            if (!appUrl.IsAdminSite)
            {
                siteId = LegacyDataAccessor.GetSiteIdByPath(appUrl.SitePath);
            }
            
            if (siteId == 0)
            {
                // if its 0 we might be on the UserConfig Page so check to see if the user is in
                // anyway active from system input page anyway
                siteId = GeneralDBAccessor.GetSiteIdByUser(userId);
            }
            // With no site from either the path or the user, no approval check runs and the
            // command is allowed.
            if(siteId == 0)
            {
                return null;
            }


            // Only commands for which RequestRequiresApproval holds go through the approval check.
            if (RequestRequiresApproval(cmd))
            {
                action = ChangeApprovalValidation(userId, siteId, null);
            }
            return action;
        }

        /// <summary>
        /// Gets the bytes from a specified encoding
        /// </summary>
        protected byte[] GetBytes(string str)
        {
            // Characters outside ASCII become '?' under the default replacement fallback, so the
            // output is pure ASCII but such text is altered.
            Encoding asci = Encoding.ASCII;
            Encoding unicode = Encoding.Unicode;
            byte[] unicodeBytes = unicode.GetBytes(str);
            return Encoding.Convert(unicode, asci, unicodeBytes);
        }

        protected ActionResult GetRCP(byte dest, byte src, byte cmd, byte xl, byte xh, byte subd, byte subt)
        {
            string outData = string.Empty;

            var obj = new JObject();

            // Without a system id the response still reports Success and 200, carrying "systemId"
            // instead of "systemName".
            if (!string.IsNullOrEmpty(AppUrl.SystemId))
            {
                try
                {
                    var service = new Webview();
                    outData = service.GetRCPData(Convert.ToInt32(AppUrl.SystemId), dest, src, cmd, xl, xh, subt, subd);

                    obj["errMsg"] = "Success";
                    obj["errStatus"] = 200;
                    obj["data"] = String.IsNullOrEmpty(outData) ? String.Empty : outData;
                    obj["systemName"] = AppUrl.SystemId;
                }
                catch (Exception e)
                {
                    obj["errMsg"] = "RCWebViewService: " + e.Message;
                    obj["errStatus"] = 0x201;
                    obj["systemName"] = AppUrl.SystemId;
                    obj["data"] = String.Empty;
                }
            }
            else
            {
                obj["errMsg"] = "Success";
                obj["errStatus"] = 200;
                obj["systemId"] = AppUrl.SystemId;
                obj["data"] = String.Empty;
            }

            return new FileStreamResult(new MemoryStream(GetBytes(obj.ToString())), "application/json");
        }

        protected ActionResult SetRCP(byte dest, byte src, byte cmd, byte xl, byte xh, byte subd, byte subt, string data)
        {
            ActionResult action = ChangeApprovalValidation(CurrentUser.Id, AppUrl, cmd);
            JObject obj = new JObject();

            if (action != null)
            {
                return action;
            }

            if (!string.IsNullOrEmpty(AppUrl.SystemId))
            {
                Systems system = LegacyDataAccessor.GetSystem(Convert.ToInt32(AppUrl.SystemId));

                // An unknown system id also reports Success and 200 without calling the service.
                if (system != null)
                {
                    try
                    {
                        var service = new Webview();
                        service.SetRCPData(system.Id, dest, src, cmd, xl, xh, subt, subd, data);

                        obj["errMsg"] = "Success";
                        obj["errStatus"] = 200;
                        obj["systemName"] = system.SystemName;
                        obj["data"] = string.Empty;

                        if (RequestRequiresApproval(cmd) && system.Id != -1)
                        {
                            int siteId = GeneralDBAccessor.GetSiteIdBySystem(system.Id);
                            ExtendApprovalPeriod(siteId, CurrentUser.Id);
                        }
                    }
                    catch (Exception e)
                    {
                        obj["errMsg"] = "RCWebViewService: " + e.Message;
                        obj["errStatus"] = 0x201;
                        obj["systemName"] = system.SystemName;
                        obj["data"] = string.Empty;
                    }
                }
                else
                {
                    obj["errMsg"] = "Success";
                    obj["errStatus"] = 200;
                    obj["systemId"] = AppUrl.SystemId;
                    obj["data"] = string.Empty;
                }
            }
            else
            {
                obj["errMsg"] = "Success";
                obj["errStatus"] = 200;
                obj["systemId"] = AppUrl.SystemId;
                obj["data"] = string.Empty;
            }
            action = new FileStreamResult(new MemoryStream(GetBytes(obj.ToString())), "application/json");

            return action;
        }



        /// <summary>
        /// True for commands 101 to 255 except 201: 100 gives false, 101 true, 201 false, 255 true.
        /// </summary>
        private bool RequestRequiresApproval(byte command)
        {
            return (command > rcpSendCmd) && (command != rcpGotAnyThing); 
        }
    }
}
