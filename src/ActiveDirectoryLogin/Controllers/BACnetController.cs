/*
 * Exposes MVC actions that forward BACnet service requests and alarm queries for a site's systems
 * to the Webview service and return JSON status objects. The alarm actions build a list of system
 * ids from the cmdObj request parameter, fall back to every system of the site path, start one
 * task per system and wait for all of them. The single-request actions first check change approval
 * for writing services, then send through Webview, and after a send that did not throw they extend
 * the user's approval period. Time-sync requests also store a data hash for a
 * WritePropertyMultiple to the connected device. Replies carry an error message and a status code:
 * 200 for success, 501 unauthorized, 504 or 505 for a missing system, 509 unavailable and 513 when
 * the Webview service threw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web.Mvc;
using AutoMapper;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Components.Change_Approval;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.Change_Approval;
using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
using RCWebViewDBLibrary.Models;
using RCWebviewServiceLib;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.CrossCuttingUtilities;
using static Torrinor.CrossCuttingUtilities.Extensions.JsonExtensions;
using Torrinor.MvcInfrastructure;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.BACnetUtilities;
using Systems = RCWebViewDBLibrary.Models.Systems;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Read-only session state lets requests from one session run in parallel instead of queuing on
    /// the session lock, which matters for the blocking BACnet calls below; session values cannot
    /// be changed from these actions.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class BACnetController : BaseController
    {
        /// <summary>
        /// Fixed ASDU that GetCurrentAlarms sends as a ConfirmedPrivateTransfer to fetch a system's
        /// current alarms.
        /// </summary>
        private const string AlarmRequest = "CSMZBi4v";
        /// <summary>
        /// Service id used both for the alarm fetch and for recognising RCP write commands in
        /// ConfirmedPrivateTransferRCPWrite.
        /// </summary>
        private const int AlarmRequestService = (int)BACnetEnums.ConfirmedServices.ConfirmedPrivateTransfer;
        private const int AlarmRequestType = (int)BACnetEnums.ServiceTypes.Confirmed;

        [AcceptVerbs(HttpVerbs.Get)]
        [UserPermissionAuthorize(AllPermissions.SystemAlarm)]
        [SiteSystemAccessFilter]
        public ActionResult Alarms(string systems = "")
        {
            var listOfSystems = new List<int>();
            // The request must carry a cmdObj JSON parameter with a systems string, e.g.
            // {"systems":"3,,7","refresh":true}.
            var callObject = JObject.Parse(Request.Params["cmdObj"]);

            var sys = ((string)callObject["systems"]).Split(',');
            // refresh is optional; when absent or empty it is false, otherwise the token is cast
            // to bool.
            var refresh = !callObject["refresh"].IsNullOrEmpty() && (bool)callObject["refresh"];
            // Empty entries from leading, trailing or doubled commas are dropped, so "3,,7,"
            // yields 3 and 7.
            sys = sys.Where(filteredSystem => !string.IsNullOrEmpty(filteredSystem)).ToArray();
            if (sys.Length > 0)
            {
                foreach (var system in sys)
                {
                    // Each remaining entry must be a numeric system id; Convert.ToInt32 throws on
                    // anything else.
                    listOfSystems.Add(Convert.ToInt32(system));
                }
            }

            // No ids, whether systems was empty or only commas, means every system of the current
            // site path, keyed by id.
            if (listOfSystems.Count == 0)
            {
                foreach (var system in LegacyDataAccessor.GetSystems(AppUrl.SitePath))
                {
                    listOfSystems.Add(system.Key);
                }
            }

            // Select is lazy: no task starts until ToArray below, which runs it once so WaitAll
            // and the result loop see the same tasks rather than starting a second set.
            var alarms =
                listOfSystems.Select(sysName => AlarmTask(sysName, refresh));
            var tasksToComplete = alarms.ToArray();
            // Blocks the request thread until every system has answered; GetCurrentAlarms catches
            // Webview errors itself, so a failing system normally shows up as status 513 in its
            // own entry.
            Task.WaitAll(tasksToComplete);
            var alarmsToSend = new List<object>();
            foreach (var result in tasksToComplete)
            {
                // Entries keep the order of listOfSystems, one object with lowercase keys per
                // system.
                alarmsToSend.Add(new
                                     {
                                         sysName = result.Result.SystemName,
                                         sysId = result.Result.SystemId,
                                         errmsg = result.Result.ErrorMessage,
                                         errstatus = result.Result.ErrorStatus,
                                         asdu = result.Result.ASDU
                                     }
                    );
            }

            return new JSONResult(alarmsToSend);
        }

        [AcceptVerbs(HttpVerbs.Get)]
        [SiteSystemAccessFilter]
        public ActionResult AlarmsBACnetSync(string systems = "")
        {
            var listOfSystems = new List<int>();

            var callObject = JObject.Parse(Request.Params["cmdObj"]);
            // Entries here are system paths under the site, not ids; each is resolved with
            // GetSystemByPath.
            var sys = ((string)callObject["systems"]).Split(',');
            sys = sys.Where(filteredSystem => !string.IsNullOrEmpty(filteredSystem)).ToArray();
            if (sys.Length > 0)
            {
                foreach (var system in sys)
                {
                    var sysId = LegacyDataAccessor.GetSystemByPath(AppUrl.SitePath, system);
                    // Unknown paths are skipped; if none resolve, the fallback below syncs every
                    // system of the site, so "a,nosuch" syncs only a but "nosuch" alone syncs all.
                    if (sysId != null)
                    {
                        listOfSystems.Add(sysId.Id);
                    }
                }
            }

            if (listOfSystems.Count == 0)
            {
                foreach (var system in LegacyDataAccessor.GetSystems(AppUrl.SitePath))
                {
                    listOfSystems.Add(system.Key);
                }
            }

            // ToArray starts one BACnetSync task per system at once; WaitAll then blocks until
            // every sync has finished.
            var alarms =
                listOfSystems.Select(sysName => AlarmBACnetSyncTask(sysName)).ToArray();

            Task.WaitAll(alarms);
            var alarmsToSend = new List<object>();
            foreach (var result in alarms)
            {
                // BACnetSync never sets ASDU, so asdu is null in every entry.
                alarmsToSend.Add(new
                                     {
                                         sysName = result.Result.SystemName,
                                         sysId = result.Result.SystemId,
                                         errmsg = result.Result.ErrorMessage,
                                         errstatus = result.Result.ErrorStatus,
                                         asdu = result.Result.ASDU
                                     }
                    );
            }

            return new JSONResult(alarmsToSend);
        }

        /// <summary>
        ///     Executes a BACnet request for a specific system
        ///     Call: /BACnet/BACnetSystemSend/?sytemName=SysName&service=1
        /// </summary>
        /// <param name="type">BACnetEnums.ServiceTypes — Base BACNet Service Type (Confirmed or Unconfirmed)</param>
        /// <param name="service">BACnet Service ID (Subtype of BACnetEnums.ServiceTypes) </param>
        /// <param name="network">Optional Network ID for routed networks</param>
        /// <param name="addr">Optional Routed Address</param>
        /// <param name="addrlen">Optional Address Length (Leave as 0 for device or for router only MSTP connections)</param>
        /// <param name="device">Optional Device Id for bi-directional networks (Where a device acts as a router)</param>
        /// <param name="ASDU">BACNet Service Request DATA</param>
        /// <param name="cnt">Number of a specific service message request to send</param>
        /// <param name="systemName">System name to send request to</param>
        /// <param name="systemId">System id to send request to</param>
        /// <returns>
        ///     <para>
        ///         <b>errStatus</b> = 200 for successful request
        ///     </para>
        ///     <para>
        ///         <b>errStatus</b> = 501 when the user is not authorized
        ///     </para>
        ///     <para>
        ///         <b>errStatus</b> = 504 when no system is specified
        ///     </para>
        ///     <para>
        ///         <b>errStatus</b> = 513 and <b>errMsg</b> != string.empty for RC Webview Service errors
        ///     </para>
        /// </returns>
        [AcceptVerbs(HttpVerbs.Post)]
        [SiteSystemAccessFilter]
        public ActionResult BACnetSystemSend(BACnetEnums.ServiceTypes type = BACnetEnums.ServiceTypes.Confirmed, int service = 0, int network = 0,
                                             string addr = "", int addrlen = 0, int device = 0, string ASDU = "", int cnt = 0, string systemName = "", int systemId = -1)
        {
            var sendRequest = string.Empty;
            var returnData = new JObject();
            var userId = CurrentUser.Id;
            // A name is only looked up when no id was passed; a name that does not resolve leaves
            // systemId at -1.
            if (systemId == -1 && !string.IsNullOrEmpty(systemName))
            {
                systemId = LegacyDataAccessor.GetSystemByPath(AppUrl.SitePath, systemName)?.Id ?? -1;
            }

            // Approval is checked before anything is sent; only writing services, as decided by
            // RequestRequiresApproval, can be refused, all others yield null.
            var approvalError = ChangeApprovalValidation(userId, type, service, ASDU, systemId);
            //check restrictions for change approval
            if (approvalError != null)
            {
                // This reply reports AppUrl.SystemId, the id from the URL, not the resolved
                // systemId.
                return new JSONResult(new
                                          {
                                              errMsg = "User unauthorized.",
                                              errStatus = 501,
                                              systemId = AppUrl.SystemId,
                                              data = string.Empty
                                          });
            }

            // Only a request with neither an id nor a name gets the 504 reply below.
            if (systemId != -1 || !string.IsNullOrEmpty(systemName))
            {
                try
                {
                    Webview server = new Webview();
                    // device arrives as int and goes through Convert.ToUInt32; a negative value
                    // throws there and the catch turns it into a 513 reply.
                    sendRequest = server.SendBACnetRequest(systemId, (int)type, service, Convert.ToUInt32(device), ASDU);
                    //time sync on single system
                    if (RequestIsTimeSync(type, service) && systemId != -1)
                    {
                        int deviceToStore = server.GetConnectedDevice(systemId);
                        UpdateValidationForWritePropertyMultiple(userId, systemId, deviceToStore);
                    }

                    // A null or empty reply is still status 200 but with errMsg "Error"; a
                    // non-empty reply is passed back unchanged as asdu.
                    if (sendRequest == null || sendRequest.Length == 0)
                    {
                        returnData["errMsg"] = "Error";
                        returnData["errStatus"] = 200;
                        returnData["asdu"] = string.Empty;
                        returnData["systemName"] = AppUrl.SystemId;
                    }
                    else
                    {
                        returnData["errMsg"] = "Success";
                        returnData["errStatus"] = 200;
                        returnData["asdu"] = string.IsNullOrEmpty(sendRequest) ? string.Empty : sendRequest;
                        returnData["systemName"] = AppUrl.SystemId;
                    }

                    // Reached only if the send did not throw, so a failed request does not extend
                    // the user's approval period.
                    if (RequestRequiresApproval(type, service, ASDU) && systemId != -1)
                    {
                        var siteId = GeneralDBAccessor.GetSiteIdBySystem(systemId);
                        ExtendApprovalPeriod(siteId, userId);
                    }
                }
                catch (Exception e)
                {
                    returnData["errMsg"] = "RCWebViewService: " + e.Message;
                    returnData["errStatus"] = 513;
                    returnData["systemName"] = AppUrl.SystemId;
                    returnData["asdu"] = string.Empty;
                }
            }
            else
            {
                returnData["errMsg"] = "No System Specified";
                returnData["errStatus"] = 504;
                returnData["systemId"] = AppUrl.SystemId;
                returnData["data"] = string.Empty;
            }

            // The JSON text is turned into ASCII bytes by GetBytes and streamed back as
            // application/json.
            return new FileStreamResult(new MemoryStream(GetBytes(returnData.ToString())), "application/json");
        }

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        ///     Asynchronous request for sending BACnet systemId or /Host.systemid/
        ///     Calls SendBACnet method
        /// </summary>
        /// <param name="type">BACnetEnums.ServiceTypes — Base BACNet Service Type (Confirmed or Unconfirmed)</param>
        /// <param name="service">BACnet Service ID (Subtype of BACnetEnums.ServiceTypes) </param>
        /// <param name="network">Optional Network ID for routed networks</param>
        /// <param name="addr">Optional Routed Address</param>
        /// <param name="addrlen">Optional Address Length (Leave as 0 for device or for router only MSTP connections)</param>
        /// <param name="device">Optional Device Id for bi-directional networks (Where a device acts as a router)</param>
        /// <param name="ASDU">BACNet Service Request DATA</param>
        /// <param name="cnt">Number of a specific service message request to send</param>
        /// <param name="systemId">The system id for the current site path</param>
        [SiteSystemAccessFilter]
        public void QueryAsync(BACnetEnums.ServiceTypes type = BACnetEnums.ServiceTypes.Confirmed, int service = 0, int network = 0,
                               string addr = "", int addrlen = 0, int device = 0, string ASDU = "", int cnt = 0, int systemId = -1)
        {
            // MVC async pattern: the count is raised before the task starts and lowered only after
            // Parameters["action"] is set, because reaching zero runs QueryCompleted with that
            // entry bound by name to its action argument.
            AsyncManager.OutstandingOperations.Increment();

            Task.Factory.StartNew(() =>
                                      {
                                          var result = SendBACnet(type, service, device, ASDU, systemId);
                                          AsyncManager.Parameters["action"] = result;
                                          AsyncManager.OutstandingOperations.Decrement();
                                      });
        }

        /// <summary>
        /// Receives the result that QueryAsync stored in AsyncManager.Parameters and returns it as
        /// is.
        /// </summary>
        public ActionResult QueryCompleted(ActionResult action)
        {
            return action;
        }

        /// <summary>
        ///     Asynchronous request for executing the SystemAvailable method
        /// </summary>
        /// <param name="systemId">System identifier</param>
        [AcceptVerbs(HttpVerbs.Get)]
        public void SystemAvailableAsync(int systemId)
        {
            // Same increment, set, decrement order as QueryAsync; SystemAvailableCompleted
            // receives the result through the action parameter.
            AsyncManager.OutstandingOperations.Increment();

            Task.Factory.StartNew(() =>
                                      {
                                          var result = SystemAvailable(systemId);
                                          AsyncManager.Parameters["action"] = result;
                                          AsyncManager.OutstandingOperations.Decrement();
                                      });
        }

        public ActionResult SystemAvailableCompleted(ActionResult action)
        {
            return action;
        }

        protected CurrentAlarmsResult BACnetSync(int systemId)
        {
            // ASDU is left unset here; only the sync outcome is reported, as 200 or as 513 with
            // the service's exception message.
            var result = new CurrentAlarmsResult();
            result.SystemName = LegacyDataAccessor.GetSystemName(systemId);
            result.SystemId = systemId;

            try
            {
                Webview server = new Webview();
                server.SyncBACnetAlarms(systemId);
                result.ErrorMessage = "Success";
                result.ErrorStatus = 200;
            }
            catch (Exception e)
            {
                result.ErrorMessage = "RCWebViewService: " + e.Message;
                result.ErrorStatus = 513;
            }

            return result;
        }

        protected ActionResult ChangeApprovalValidation(int userId, BACnetEnums.ServiceTypes serviceType, int service, string asdu,
                                                        int? systemId = null)
        {
            ActionResult validate = null;
            // Non-writing requests skip the site lookup entirely and return null, which callers
            // treat as allowed.
            if (RequestRequiresApproval(serviceType, service, asdu))
            {
                // A positive system id picks that system's site; null, 0 or -1 falls back to the
                // site of the current URL path, e.g. systemId -1 from an unresolved name uses
                // GetSiteIdOfCurrentPath.
                var siteId = systemId.HasValue && systemId.Value > 0
                                 ? LegacyDataAccessor.GetSiteIdBySystem(systemId.Value)
                                 : GetSiteIdOfCurrentPath();
                // Delegates to the site-level overload; callers treat any non-null result as a
                // refusal.
                validate = ChangeApprovalValidation(userId, siteId);
            }

            return validate;
        }

        protected bool ConfirmedPrivateTransferRCPWrite(BACnetEnums.ConfirmedServices service, string asdu)
        {
            var instanceComTools = new Webview();
            // Because && short-circuits, the ASDU is only inspected by IsRCPWriteCmd when the
            // service is ConfirmedPrivateTransfer.
            return service == (BACnetEnums.ConfirmedServices)AlarmRequestService && instanceComTools.IsRCPWriteCmd(asdu);
        }

        protected byte[] GetBytes(string str)
        {
            Encoding asciiEncoding = Encoding.ASCII;
            Encoding unicodeEncoding = Encoding.Unicode;

            // Convert the unicode string to an array of unicode bytes.
            byte[] unicodeBytes = unicodeEncoding.GetBytes(str);

            // Converting the UTF-16 bytes to ASCII gives one byte per character; any non-ASCII
            // character, e.g. in an exception message, becomes '?' in the reply.
            return Encoding.Convert(unicodeEncoding, asciiEncoding, unicodeBytes);
        }

        protected CurrentAlarmsResult GetCurrentAlarms(int systemId, bool refresh)
        {
            var result = new CurrentAlarmsResult();
            var system = LegacyDataAccessor.GetSystem(systemId);
            if (system != null)
            {
                result.SystemName = system.SystemName;
            }
            else
            {
                result.SystemName = systemId.ToString();
            }
            result.SystemId = systemId;

            // An unknown system id is reported as success, with its number as the name and a null
            // ASDU, so it adds no error entry to the batch.
            if (system == null)
            {
                result.ErrorMessage = "Success";
                result.ErrorStatus = 200;
                return result;
            }
            try
            {
                Webview server = new Webview();
                if (refresh)
                {
                    // The optional refresh runs inside the same try, so its failure also produces
                    // a 513 result and skips the fetch.
                    server.RefreshAlarms(systemId);
                }
                // Sends the fixed alarm request as a confirmed private transfer to device 0; a
                // null reply becomes an empty string below.
                var retVal = server.SendBACnetRequest(systemId, (int)BACnetEnums.ServiceTypes.Confirmed, AlarmRequestService, 0, AlarmRequest);
                result.ErrorMessage = "Success";
                result.ErrorStatus = 200;
                result.ASDU = string.IsNullOrEmpty(retVal) ? string.Empty : retVal;
            }
            catch (Exception e)
            {
                result.ErrorMessage = "RCWebViewService: " + e.Message;
                result.ErrorStatus = 513;
            }

            return result;
        }

        /// <summary>
        ///     Extends BA Cnet On Demand Now support a null for Host Name and path,
        ///     updated to take the system id from the /Host.### or the HostName and Path
        ///     For logs, system id will over ride HostName and Path
        /// </summary>
        /// <param name="type">BACnetEnums.ServiceTypes — Base BACNet Service Type (Confirmed or Unconfirmed)</param>
        /// <param name="service">BACnet Service ID (Subtype of BACnetEnums.ServiceTypes) </param>
        /// <param name="device">Optional Device Id for bi-directional networks (Where a device acts as a router)</param>
        /// <param name="ASDU">BACNet Service Request DATA</param>
        /// <param name="systemId">The system id for the current site path</param>
        protected ActionResult SendBACnet(BACnetEnums.ServiceTypes type, int service, int device, string ASDU, int systemId = -1)
        {
            var sendRequest = string.Empty;
            var returnData = new JObject();
            var userId = CurrentUser.Id;
            var approvalError = ChangeApprovalValidation(userId, type, service, ASDU, systemId);
            //check restrictions for change approval
            if (approvalError == null)
            {

                // Falls back to the system id in the URL when none is passed, e.g. URL id "12"
                // with systemId -1 sends to system 12; only when both are missing is 505 returned.
                if (systemId != -1 || !string.IsNullOrEmpty(AppUrl.SystemId))
                {
                    //insure systemId used by the new service works with the legacy hostname path
                    if (systemId == -1)
                    {
                        //get systemId from hostname paths
                        systemId = Convert.ToInt32(AppUrl.SystemId);
                    }

                    try
                    {
                        Webview server = new Webview();
                        sendRequest = server.SendBACnetRequest(systemId, (int)type, service, Convert.ToUInt32(device), ASDU);
                        //time sync on single system
                        if (RequestIsTimeSync(type, service) && systemId != -1)
                        {
                            int deviceToStore = server.GetConnectedDevice(systemId);
                            UpdateValidationForWritePropertyMultiple(userId, systemId, deviceToStore);
                        }

                        if (sendRequest == null || sendRequest.Length == 0)
                        {
                            // Unconfirmed services get no reply in BACnet, so an empty reply
                            // counts as "Success" for them; for confirmed services errMsg is left
                            // empty instead.
                            returnData["errMsg"] = type == BACnetEnums.ServiceTypes.Confirmed ? string.Empty : "Success";
                            returnData["errStatus"] = 200;
                            returnData["asdu"] = string.Empty;
                            returnData["systemName"] = AppUrl.SystemId;
                        }
                        else
                        {
                            returnData["errMsg"] = "Success";
                            returnData["errStatus"] = 200;
                            returnData["asdu"] = string.IsNullOrEmpty(sendRequest) ? string.Empty : sendRequest;
                            returnData["systemName"] = AppUrl.SystemId;
                        }

                        if (RequestRequiresApproval(type, service, ASDU) && systemId != -1)
                        {
                            var siteId = GeneralDBAccessor.GetSiteIdBySystem(systemId);
                            ExtendApprovalPeriod(siteId, userId);
                        }
                    }
                    catch (Exception e)
                    {
                        returnData["errMsg"] = "RCWebViewService: " + e.Message;
                        returnData["errStatus"] = 513;
                        returnData["systemName"] = AppUrl.SystemId;
                        returnData["asdu"] = string.Empty;
                    }
                }
                else
                {
                    returnData["errMsg"] = "System not found";
                    returnData["errStatus"] = 505;
                    returnData["systemId"] = AppUrl.SystemId;
                    returnData["data"] = string.Empty;
                }
            }
            else
            {
                returnData["errMsg"] = "User unauthorized.";
                returnData["errStatus"] = 501;
                returnData["systemId"] = AppUrl.SystemId;
                returnData["data"] = string.Empty;
            }

            return new FileStreamResult(new MemoryStream(GetBytes(returnData.ToString())), "application/json");
        }

        protected ActionResult SystemAvailable(int systemId)
        {
            var returnData = new JObject();
            try
            {
                Webview server = new Webview();
                bool systemAvailable = server.SystemAvailable(systemId);
                returnData["errMsg"] = systemAvailable ? "System available" : "System not available";
                // Unavailable is reported as 509; 513 means the availability check itself threw.
                returnData["errStatus"] = systemAvailable ? 200 : 509;
            }
            catch (Exception e)
            {
                returnData["errMsg"] = "RCWebViewService: " + e.Message;
                returnData["errStatus"] = 513;
            }

            return new FileStreamResult(new MemoryStream(GetBytes(returnData.ToString())), "application/json");
        }

        private Task<CurrentAlarmsResult> AlarmBACnetSyncTask(int systemId)
        {
            // StartNew queues BACnetSync on the thread pool; AlarmsBACnetSync blocks on the
            // returned task.
            return Task<CurrentAlarmsResult>.Factory.StartNew(() =>
                                                                  {
                                                                      var result = BACnetSync(systemId);
                                                                      return result;
                                                                  });
        }

        private Task<CurrentAlarmsResult> AlarmTask(int systemId, bool refresh)
        {
            // Wraps GetCurrentAlarms the same way for Alarms, passing the refresh flag through.
            return Task<CurrentAlarmsResult>.Factory.StartNew(() =>
                                                                  {
                                                                      var result = GetCurrentAlarms(systemId, refresh);
                                                                      return result;
                                                                  });
        }

        private string GetServiceRequestString(BACnetEnums.ServiceTypes serviceType, int service, int deviceForRequest, string approvalToken)
        {
            // This JSON text, including key order and JObject's indented formatting, is what
            // ApprovalHasher hashes, so changing keys, their order or the formatting changes every
            // stored hash.
            return (new JObject()
                    {
                        ["type"] = (int)serviceType,
                        ["service"] = service,
                        ["device"] = deviceForRequest,
                        ["approvalToken"] = approvalToken
                    }).ToString();
        }
        private bool RequestIsTimeSync(BACnetEnums.ServiceTypes serviceType, int service)
        {
            // Both time synchronisation services count; confirmed requests never do, whatever the
            // service number.
            return serviceType == BACnetEnums.ServiceTypes.Unconfirmed && (service == (int)BACnetEnums.UnconfirmedServices.TimeSynchronization || service == (int)BACnetEnums.UnconfirmedServices.UTCTimeSynchronization);
        }

        private bool RequestRequiresApproval(BACnetEnums.ServiceTypes serviceType, int service, string asdu)
        {
            var requiresApproval = false;
            if (serviceType == BACnetEnums.ServiceTypes.Confirmed)
            {
                // Any int casts to the enum without error; numbers that are not defined simply
                // match none of the writing services.
                var confirmedService = (BACnetEnums.ConfirmedServices)service;

                // Writes need approval: WritePropertyMultiple, AddListElement, RemoveListElement
                // and private transfers carrying an RCP write; every other confirmed service does
                // not.
                requiresApproval = confirmedService == BACnetEnums.ConfirmedServices.WritePropertyMultiple ||
                                   confirmedService == BACnetEnums.ConfirmedServices.AddListElement ||
                                   confirmedService == BACnetEnums.ConfirmedServices.RemoveListElement ||
                                   ConfirmedPrivateTransferRCPWrite(confirmedService, asdu);
            }
            else if (serviceType == BACnetEnums.ServiceTypes.Unconfirmed)
            {
                // Among unconfirmed services only time syncs need approval; any other service type
                // never does.
                requiresApproval = RequestIsTimeSync(serviceType, service);
            }

            return requiresApproval;
        }
        private void UpdateValidationForWritePropertyMultiple(int userId, int systemId, int connectedDevice)
        {
            // Called after a time sync; nothing is stored unless the system's site enforces change
            // approval.
            int siteId = GeneralDBAccessor.GetSiteIdBySystem(systemId);
            // The database accessor is disposed when the block ends, after the hash has been
            // written.
            using (var database = GetDatabaseAccessor())
            {
                var securityOptions = new SecurityOptionsAccessor(database, siteId);
                var enforceSecurity = securityOptions.GetEnforceChangeApproval();
                if (enforceSecurity)
                {
                    var changeApproval = new ApprovalAccessor(database, userId);
                    // The hash covers a confirmed WritePropertyMultiple to the connected device
                    // with the session's approval token, using the session's validation type; the
                    // two enums are converted by numeric value.
                    var approvalHasher = new ApprovalHasher(GetServiceRequestString(BACnetEnums.ServiceTypes.Confirmed, (int)BACnetEnums.ConfirmedServices.WritePropertyMultiple, connectedDevice, changeApproval.ApprovalSession.ApprovalToken), (ValidationTypes)(int)changeApproval.ApprovalSession.ValidationType);
                    changeApproval.SetDataHash(approvalHasher.Hash);
                }
            }
        }
    }
}
