/*
 * Serves the MVC endpoints that list, add, update and delete trendlog objects, recognised by "MTL"
 * or "STL" in their mnemonics, on a system reached through the Webview service classes. Reads go
 * through LoadTrendlogs, which picks either a whole-worksheet loader or a single-trend loader. The
 * worksheet loaders return column metadata, rows with their points, advanced start/end settings,
 * archive sample times and memory headroom. Their rows pass through BuildSkips, which inserts
 * placeholder rows where instance numbers jump. Writes read the current object, overlay fields
 * from the request JSON, write it back, then store the name through DescriptorsAccess and record
 * an audit entry. Dates move between the device's byte-based date/time structures, where 255 marks
 * an open value, and small JSON objects through CreateDateObject and GetDateTime.
 */
namespace ActiveDirectoryLogin.Controllers
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Web.Mvc;
    using System.Web.SessionState;
    using ActiveDirectoryLogin.Models;
    using ActiveDirectoryLogin.Models.RCArchive;
    using ActiveDirectoryLogin.Models.Trendlogs;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.BusinessDomains.Users.Permissions;
    using Torrinor.CrossCuttingUtilities.Extensions;
    using Torrinor.MvcInfrastructure;
    using Torrinor.WebView.Core.Legacy;
    using RCWebViewDBLibrary.Components;
    using RCWebViewDBLibrary.Components.Audit_Log.Logging;
    using RCWebViewDBLibrary.Components.Logger;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.Site_StringEncoding;
    using RCWebViewDBLibrary.Models;
    using RCWebViewDBLibrary.Models.Trendlog;
    
    /// <summary>
    /// Read-only session state means ASP.NET does not take the exclusive per-session lock, so
    /// several trendlog requests from one browser session can run in parallel; no action here
    /// writes to Session.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class TrendlogsController : WorkSheetController<TrendlogEntry>
    {
        /// <summary>
        /// Display codes placed in each column's "display" field of the worksheet JSON: 1 lets the
        /// cell be edited, 2 shows it read-only and 4 hides it; LoadMTL and LoadSTL choose between
        /// them per column from IsPropSupported and the device type.
        /// </summary>
        protected const int DisplayEditable = 1;

        protected const int DisplayInvisible = 4;

        protected const int DisplayReadOnly = 2;

        protected const int MaxCommunicationTimeout = 20000;

        /// <summary>
        /// Width hints sent with text and number columns: description columns get 256, interval,
        /// log type and increment columns get 8 and name columns get 32.
        /// </summary>
        protected const int MaxDescriptionWidth = 256;

        protected const int MaxIntervalWidth = 8;

        protected const int MaxNameWidth = 32;

        /// <summary>
        /// Number of point columns LoadMTL emits for an MTL worksheet, and the maxPoints value
        /// LoadSpecificMTL reports; an STL has one point column and reports 1.
        /// </summary>
        protected const int MaxPoints = 8;

        /// <summary>
        /// Cap on how many MTL objects AddTrendlog will create on a device of type 23 or 34; with
        /// the cap at 2 and the instance chooser below, such a device holds instances 1 and 2 at
        /// most.
        /// </summary>
        protected const int MaxSSCTrends = 2;

        /// <summary>
        /// Captures optional leading digits, the kind (STL or MTL, any case) and the trailing
        /// instance digits; GetInstanceFromMnemonic takes the last group, so "12MTL3" yields 3.
        /// </summary>
        private static readonly Regex MnemonicToInstanceRegex = new Regex(@"(\d+){0,1}(STL|MTL)(\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Injected logger handed to every RCArchiveAJAX created while loading archive sample
        /// times; the controller's own error paths log through LegacyDataAccessor or
        /// GeneralDBAccessor instead.
        /// </summary>
        private readonly IExceptionLogger exceptionLogger;

        public TrendlogsController(IExceptionLogger exceptionLogger)
        {
            this.exceptionLogger = exceptionLogger;
        }

        /// <summary>
        /// Creates one trendlog and replies with an errStatus/errMSG JSON body; on success its data
        /// holds the new mnemonic and name. Device types other than 23 and 34 create the object
        /// directly through CreateObject. Types 23 and 34 accept only MTL and pick instance 1 or 2
        /// inside the MaxSSCTrends cap. Descriptor duplicates, write failures, non-trendlog
        /// mnemonics and service exceptions each map to their own ErrorTrendlogs code.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.TrendLogModify)]
        public ActionResult AddTrendlog(int siteId, int systemId, string mne = null, string name = null, int instance = -1, string changeReason = "")
        {
            ActionResult output;

            // Check that it's a trendlog.
            Match mnemonicData = Regex.Match(mne, @"(\d+)(\D*)");
            // Takes the first run of digits in the mnemonic as the device number, so "12MTL3"
            // gives 12. When there are no digits the match fails, group 1 is empty and the device
            // becomes 0. A null mne makes Regex.Match throw here, before the try block below, so
            // it is not turned into a JSON error.
            uint device = (uint)(mnemonicData.Groups.Count > 1 && !string.IsNullOrEmpty(mnemonicData.Groups[1].Value) ? Convert.ToUInt32(mnemonicData.Groups[1].Value) : 0);
            string type = string.Empty;
            const string mtlRegex = "(MTL)";
            const string stlRegex = "(STL)";
            bool supported = false;

            // The upper-cased mnemonic is searched for the substring, not matched as a whole, and
            // MTL is tested first; a mnemonic containing both substrings is therefore treated as
            // MTL.
            if (Regex.IsMatch(mne.ToUpper(), mtlRegex))
            {
                type = "MTL";
                supported = true;
            }
            else if (Regex.IsMatch(mne.ToUpper(), stlRegex))
            {
                type = "STL";
                supported = true;
            }

            // The per-system encoding flag is read in its own short-lived database scope; it
            // decides below whether names written to the device are first converted from Unicode
            // to UTF-8.
            bool useLegacyEncoding = true;
            using (var db = new DatabaseAccessProvider().Get())
            {
                useLegacyEncoding = new StringEncoding(db, systemId).UseLegacyEncoding();
            }

            // descriptorEncoding is the form of the name written to the device on the type 23/34
            // MTL path. The duplicate check, CreateObject, the descriptor store and the audit log
            // are all given the unconverted name.
            string descriptorEncoding = name;
            if (!useLegacyEncoding)
            {
                descriptorEncoding = descriptorEncoding.UnicodeToUTF8();
            }

            // Check message
            if (supported)
            {
                try
                {
                    // An instance of -1 from the caller becomes the fixed value 4194303, so device
                    // 12 with type MTL forms the mnemonic "12MTL4194303"; any other instance is
                    // used as given.
                    int newInstance = instance == -1 ? 4194303 : instance;
                    string trendlogMnemonic = string.Format("{0}{1}{2}", device, type, newInstance);

                    RCWebviewServiceLib.Webview webview = new RCWebviewServiceLib.Webview();
                    RCWebviewServiceLib.BACnetMTL bac = new RCWebviewServiceLib.BACnetMTL();

                    // Duplicate name check.
                    bac.UseLegacyEncoding = useLegacyEncoding;
                    // CheckDescriptor returning false stops the add before anything is written to
                    // the device; UpdateMTL and UpdateSTL read a true result the same way, as the
                    // name being usable.
                    if (bac.CheckDescriptor(name, systemId) == false)
                    {
                        output = this.CreateAddResult(ErrorTrendlogs.DuplicateDescriptor, "Descriptor is predefined.");
                        return output;
                    }

                    // Device check.
                    // This will check to see the device is not FEC, LCM, or PC. Only works for Devices.
                    int devType = webview.GetBACnetDevice(systemId, (int)device).DeviceType;
                    // Types 23 and 34 break out to the MTL/STL code after the switch. Every other
                    // type runs the default block, which creates the object and returns from the
                    // method itself, so the code after the switch runs only for those two types.
                    switch (devType)
                    {
                        case 23: // FEC
                        case 34: // LCM
                            break;
                        default:
                            {
                                // If it is not one of the above, check for SSC.
                                bool issuccess = false;
                                string iserr = string.Empty;
                                // CreateObject reports success as its return value; on success the
                                // out string is used as the created object's mnemonic, both for
                                // the descriptor and in the response.
                                issuccess = webview.CreateObject(systemId, trendlogMnemonic, name, out iserr);
                                if (issuccess)
                                {
                                    // Write descriptor
                                    var descriptorsAccess = new DescriptorsAccess(systemId);
                                    // The descriptor is stored under the mnemonic returned by
                                    // CreateObject, not under trendlogMnemonic, because that is
                                    // the mnemonic the response reports.
                                    descriptorsAccess.AddDescriptor(iserr, name, true);

                                    // Form response
                                    var ret = new JObject { ["mne"] = iserr, ["name"] = name };
                                    output = this.CreateAddResult(ErrorTrendlogs.SuccessfulRequest, "Successful add.", ret);

                                    // Log audit
                                    using (var db = new DatabaseAccessProvider().Get())
                                    {
                                        // The builder must get the request address and user before
                                        // TrendLogAdded fills the entry, and Log is given
                                        // alb.LogEntry only after both calls; the logger and
                                        // builder share the one database scope.
                                        IAuditLogger al = new AuditLoggerProvider().GetLogger(db);
                                        ITrendLogLogBuilder alb = new AuditLogBuilderFactoryProvider().Get().GetTrendLogLogBuilder(db);
                                        alb.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                                        alb.TrendLogAdded(systemId, iserr, name, changeReason);
                                        al.Log(alb.LogEntry);
                                    }
                                }
                                else
                                {
                                    output = this.CreateAddResult(ErrorTrendlogs.FailedToAdd, "Unable to create trendlog.");
                                }
                            }

                            // Ends the default path, whether the create succeeded or not; the
                            // combined MTL/STL handling below is reached only through the 23/34
                            // cases.
                            return output;
                    }

                    // Need to take into consideration MTL and STL combos
                    if (type == "MTL")
                    {
                        // Instantiate Webview
                        string stlInst = Guid.NewGuid().ToString();
                        // Reads the device's MTL collection through the mnemonic "{device}MTLS"
                        // with a fresh GUID string as the instance argument, so device 12 asks for
                        // "12MTLS". Its IsGood gates everything below.
                        string stlMne = string.Format("{0}MTLS", device);
                        RCWebviewServiceLib.BACnetMTLs stls = webview.GetBACnetMTLs(systemId, stlMne, stlInst);

                        if (stls.IsGood)
                        {
                            // At the cap the request fails with FailedToAdd; below it, a new
                            // instance number is chosen from what already exists.
                            if (stls.Trendlogs.Count < MaxSSCTrends)
                            {
                                // Get the BACnetMTL and figure out which instance to use
                                RCWebviewServiceLib.BACnetMTL stl_temp;
                                string stl_new;
                                // With an empty collection the new object is "{device}MTL1", named
                                // with the device-encoded name.
                                if (stls.Trendlogs.Count == 0)
                                {
                                    // If there are no configured trends, this is the first; Make the MTL1
                                    stl_temp = new RCWebviewServiceLib.BACnetMTL();
                                    stl_temp.UseLegacyEncoding = useLegacyEncoding;
                                    stl_new = string.Format("{0}MTL1", device);

                                    stl_temp.Mne = stl_new;
                                    stl_temp.Name = descriptorEncoding; // Default to Child Name
                                }
                                else
                                {
                                    // There is already one configured trend, use the opposite instance
                                    stl_temp = stls.Trendlogs[1]; // Important to note that when using the [] indexer the item index starts at 1, not 0 like a normal index
                                    // Reads the existing trendlog's instance from its mnemonic and
                                    // picks the other slot: "12MTL1" yields 2 and so "12MTL2",
                                    // while "12MTL2" or any other instance yields 1. ParseMne
                                    // returns three elements for every input, so an unparsable
                                    // mnemonic gives an empty string here and Convert.ToUInt32
                                    // throws into the catch below.
                                    string instMne = stl_temp.Mne;
                                    string[] pieces = this.ParseMne(instMne);
                                    uint childId = pieces.Length > 2 ? Convert.ToUInt32(pieces[2]) : 0;
                                    if (childId == 1)
                                    {
                                        childId = 2;
                                    }
                                    else
                                    {
                                        childId = 1;
                                    }

                                    stl_temp = new RCWebviewServiceLib.BACnetMTL();
                                    stl_temp.UseLegacyEncoding = useLegacyEncoding;
                                    stl_new = string.Format("{0}MTL{1}", device, childId);
                                    stl_temp.Mne = stl_new;
                                    stl_temp.Name = descriptorEncoding;
                                    // The new object is appended to the fetched collection; the
                                    // write below is still done per object through SetBACnetMTL.
                                    stls.Trendlogs.Add(stl_temp);
                                }

                                // Write it out
                                webview.SetBACnetMTL(systemId, stl_new, stl_temp);
                                // SetBACnetMTL reports its outcome through the object's IsGood
                                // flag rather than a return value, so the flag must be read after
                                // the call.
                                if (stl_temp.IsGood)
                                {
                                    // Write descriptor
                                    var descriptorsAccess = new DescriptorsAccess(systemId);
                                    // Stores the raw name under the new mnemonic, then builds the
                                    // response and audits the add the same way as the default path
                                    // above.
                                    descriptorsAccess.AddDescriptor(stl_new, name, true);

                                    // Form response
                                    var ret = new JObject { ["mne"] = stl_new, ["name"] = name };
                                    output = this.CreateAddResult(ErrorTrendlogs.SuccessfulRequest, "Successful add.", ret);

                                    // Log audit
                                    using (var db = new DatabaseAccessProvider().Get())
                                    {
                                        IAuditLogger al = new AuditLoggerProvider().GetLogger(db);
                                        ITrendLogLogBuilder alb = new AuditLogBuilderFactoryProvider().Get().GetTrendLogLogBuilder(db);
                                        alb.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                                        alb.TrendLogAdded(systemId, stl_new, name, changeReason);
                                        al.Log(alb.LogEntry);
                                    }
                                }
                                else
                                {
                                    output = this.CreateAddResult(ErrorTrendlogs.FailedToAdd, "Unable to create trendlog.");
                                }
                            }
                            else
                            {
                                // The device already holds MaxSSCTrends MTL objects.
                                output = this.CreateAddResult(ErrorTrendlogs.FailedToAdd, "Unable to create trendlog.");
                            }
                        }
                        else
                        {
                            // The MTL collection could not be read, so no instance can be chosen.
                            output = this.CreateAddResult(ErrorTrendlogs.FailedToAdd, "Unable to create trendlog.");
                        }
                    }
                    else
                    {
                        // On device types 23 and 34 only MTL objects can be added, so an STL
                        // request ends here.
                        output = this.CreateAddResult(ErrorTrendlogs.FailedToAdd, "Unable to create trendlog.");
                    }
                }
                catch (Exception e)
                {
                    // Service or parse exceptions answer through CreateResult rather than
                    // CreateAddResult, so the body carries the exception message and never a data
                    // field.
                    output = this.CreateResult(ErrorTrendlogs.WebViewServiceException, e.Message);
                    LegacyDataAccessor.InsertException(e);
                }
            }
            else
            {
                // The mnemonic contained neither MTL nor STL; nothing was sent to the device.
                output = this.CreateResult(ErrorTrendlogs.UnknownObject, "Not a trendlog");
            }

            return output;
        }

        /// <summary>
        /// Deletes each listed trendlog independently and collects per-mnemonic outcomes. A failure
        /// on one mnemonic does not stop the others, and its error object is stored under that
        /// mnemonic in deleteErrors. Dictionary.Add throws on a repeated key, so each mnemonic must
        /// appear only once in instances.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Delete)]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.TrendLogModify)]
        public ActionResult DeleteTrendlogs(int siteId, int systemId, ICollection<string> instances, string changeReason = "")
        {
            ActionResult output = new EmptyResult();

            List<string> successfulDeletesMnemonics = new List<string>();
            Dictionary<string, IStatusCodeResult> deleteErrors = new Dictionary<string, IStatusCodeResult>();
            foreach (string mne in instances)
            {
                // Check that it's a trendlog.
                string[] mnemonicComponents = this.ParseMne(mne);
                // The kind must equal MTL or STL exactly, ignoring case, once ParseMne splits it
                // out: "12MTL3" gives "MTL" and is deleted, while "12AV3" gives "AV" and is
                // rejected. This is stricter than the substring test AddTrendlog uses.
                string type = mnemonicComponents.Length > 1 ? mnemonicComponents[1] : string.Empty;
                bool supported = false;
                if (type.ToUpper() == "MTL" || type.ToUpper() == "STL")
                {
                    supported = true;
                }

                if (supported)
                {
                    try
                    {
                        RCWebviewServiceLib.Webview webview = new RCWebviewServiceLib.Webview();
                        string failureReason = string.Empty;

                        // Delete
                        if (webview.DeleteObject(systemId, mne, out failureReason))
                        {
                            // Remove the descriptor from SystemObjectProperties so Analytics can be done on this system
                            var descriptorsAccess = new DescriptorsAccess(systemId);
                            // The descriptor row is removed only after DeleteObject reports
                            // success, so a failed device delete leaves the stored name in place.
                            descriptorsAccess.DeleteDescriptor(mne);

                            // Log audit
                            using (var db = new DatabaseAccessProvider().Get())
                            {
                                IAuditLogger al = new AuditLoggerProvider().GetLogger(db);
                                ITrendLogLogBuilder alb = new AuditLogBuilderFactoryProvider().Get().GetTrendLogLogBuilder(db);
                                alb.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                                alb.TrendLogDeleted(systemId, mne, changeReason);
                                al.Log(alb.LogEntry);
                            }

                            // Keep track of the results
                            successfulDeletesMnemonics.Add(mne);
                        }
                        else
                        {
                            // Keep track of the results
                            deleteErrors.Add(mne, new TrendlogDeleteError());
                        }
                    }
                    catch (Exception e)
                    {
                        // A thrown service call is logged and recorded as a
                        // TrendlogWebViewServiceError carrying the exception message, then the
                        // loop continues with the next mnemonic.
                        LegacyDataAccessor.InsertException(e);

                        // Keep track of the results
                        deleteErrors.Add(mne, new TrendlogWebViewServiceError(e.Message));
                    }
                }
                else
                {
                    // Keep track of the results
                    deleteErrors.Add(mne, new TrendlogUnsupportedError());
                }
            }

            // One successful delete is enough for status 200 and the success message; failures are
            // still listed in deleteErrors. Only when nothing succeeded, an empty instances
            // collection included, is the status 504.
            bool success = successfulDeletesMnemonics.Count > 0;

            // Send the error or success alerts
            return JsonResponse(new TrendlogsHttpResponse(success ? 200 : 504, success ? "Successful delete." : "Unable to delete trendlogs.", successfulDeletesMnemonics, deleteErrors));
        }

        /// <summary>
        /// Admin variant of GetTrendlogs: the system id comes straight from the route or query
        /// instead of the application URL. The ResponseObject from LoadTrendlogs is handed to
        /// CreateResult unchanged.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get)]
        [SiteSystemAccessFilter]
        public ActionResult GetAdminTrendlogs(int systemId, string mne, bool specificTrend = false, bool forceReload = false)
        {
            ResponseObject ro = this.LoadTrendlogs(mne, systemId, specificTrend, forceReload);
            return this.CreateResult(ro);
        }

        /// <summary>
        /// Execute a populate for a specific device.
        /// </summary>
        /// <param name="mne">
        /// The mnemonic.
        /// </param>
        /// <returns>
        /// An <see cref="ActionResult"/> for an Ajax call.
        /// </returns>
        [AcceptVerbs(HttpVerbs.Get)]
        [SiteSystemAccessFilter]
        public ActionResult GetTrendlogs(string mne, bool specificTrend = false, bool forceReload = false)
        {
            ActionResult output = new EmptyResult();

            // On the admin site the system id is read from the "system" request parameter;
            // elsewhere it comes from the application URL.
            string sqlSystem;
            if (this.AppUrl.IsAdminSite)
            {
                sqlSystem = this.HttpContext.Request.Params["system"];
            }
            else
            {
                sqlSystem = this.AppUrl.SystemId;
            }

            // The id must be non-empty and name a system the legacy store knows. Non-numeric text
            // makes Convert.ToInt32 throw, and this method does not catch it.
            if (!string.IsNullOrEmpty(sqlSystem) && LegacyDataAccessor.GetSystem(Convert.ToInt32(sqlSystem)) != null)
            {
                // Create the device object.
                int sql_system = Convert.ToInt32(sqlSystem);
                ResponseObject rc = this.LoadTrendlogs(mne, sql_system, specificTrend, forceReload);

                // Create the JSON response.
                output = this.CreateResult(rc);
            }
            else
            {
                // This is an internal error created by the program.
                output = this.CreateResult(ErrorTrendlogs.InvalidArgument, "No system specified.");
            }

            return output;
        }

        /// <summary>
        /// Applies edits to several trendlogs in one request. Each entry is dispatched by kind to
        /// UpdateMTL or UpdateSTL, and every mnemonic lands in either the success list or the error
        /// dictionary.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Put)]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.TrendLogModify)]
        public ActionResult UpdateTrendlogs(int siteId, int systemId, string instanceData, string changeReason = "")
        {
            List<string> successfulUpdateMnemonics = new List<string>();
            Dictionary<string, IStatusCodeResult> updateErrors = new Dictionary<string, IStatusCodeResult>();

            // instanceData is a JSON object mapping each mnemonic to a JSON string of that
            // trendlog's fields, for example
            // {"12MTL1":"{\"name\":\"Boiler\",\"length\":\"500\"}"}; each value is parsed again
            // inside the update method.
            var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(instanceData);

            foreach (KeyValuePair<string, string> pair in data)
            {
                string mne = pair.Key;
                string dataToken = pair.Value;

                // Determine if device has MTL or STL.
                Match mnemonicData = Regex.Match(mne, @"(\d+)(\D*)");
                if (mnemonicData.Groups.Count > 1 && !string.IsNullOrEmpty(mnemonicData.Groups[1].Value))
                {
                    Convert.ToUInt32(mnemonicData.Groups[1].Value);
                }

                const string mtlRegex = "(MTL)";
                const string stlRegex = "(STL)";
                IStatusCodeResult updateResult;

                // Uses the same substring test as AddTrendlog, with MTL taking precedence, so a
                // mnemonic containing both substrings is updated as an MTL.
                if (Regex.IsMatch(mne.ToUpper(), mtlRegex))
                {
                    updateResult = this.UpdateMTL(CurrentUser.Id, mne, systemId, dataToken, changeReason);
                }
                else if (Regex.IsMatch(mne.ToUpper(), stlRegex))
                {
                    updateResult = this.UpdateSTL(CurrentUser.Id, mne, systemId, dataToken, changeReason);
                }
                else
                {
                    // Unsupported
                    updateResult = new TrendlogUnsupportedError();
                }

                // Any status other than 200 counts as a failure and the whole result object is
                // kept as that mnemonic's error.
                if (updateResult.StatusCode != 200)
                {
                    updateErrors.Add(mne, updateResult);
                }
                else
                {
                    successfulUpdateMnemonics.Add(mne);
                }
            }

            // As in DeleteTrendlogs, one success yields 200, and 504 is returned only when no
            // entry succeeded, an empty map included.
            bool success = successfulUpdateMnemonics.Count > 0;

            // Send the error or success alerts
            return JsonResponse(new TrendlogsHttpResponse(success ? 200 : 504, success ? "Successful update." : "Unable to update trendlogs", successfulUpdateMnemonics, updateErrors));
        }

        /// <summary>
        /// Fills a hole in the instance sequence with a disabled row that has no points and is
        /// named with WebViewPlaceholderString. Its mnemonic is "1000MTL" followed by
        /// currentInstance − 1, so a gap before instance 5 gets "1000MTL4"; this holds for STL
        /// worksheets too.
        /// </summary>
        protected override void AddPlaceholderObject(JArray data, int currentInstance)
        {
            var tempTl =
                new TrendlogEntry
                {
                    Mnemonic = string.Format("1000MTL{0}", currentInstance - 1),
                    Name = WebViewPlaceholderString,
                    Archived = false,
                    Points = new TrendlogPoint[0],
                    Enabled = false,
                    LogType = 0,
                    Interval = "00:00:00",
                    UseHalfFloat = false,
                    Length = 0,
                    Description = null,
                    Advanced = null,
                    FirstSample = null,
                    LastSample = null
                };
            data.Add(JObject.FromObject(tempTl));
        }

        /// <summary>
        /// Turns the loaded rows into the worksheet's data array in ascending instance order. Where
        /// the jump from the previous instance exceeds 1, it adds one placeholder row first. Rows
        /// are sorted here because the ConcurrentBag has no ordering of its own.
        /// </summary>
        protected override JArray BuildSkips(
            ConcurrentBag<TrendlogEntry> trendData)
        {
            var trends = new JArray();

            int currentInstance = 0;
            int previousIndstance = 0;

            foreach (TrendlogEntry ste in trendData.OrderBy(stlObj => stlObj.Instance))
            {
                currentInstance = ste.Instance;
                // Example: instances 1, 2 and 5 give a placeholder between 2 and 5 (5 − 2 = 3 >
                // 1), so rows come out 1, 2, "1000MTL4", 5. A gap of any size adds only one
                // placeholder, and a list starting at 3 gets one placeholder before it because the
                // previous value starts at 0. An instance of -1 sorts first and adds none.
                if (currentInstance - previousIndstance > 1)
                {
                    this.AddPlaceholderObject(trends, currentInstance);
                }
                previousIndstance = currentInstance;
                trends.Add(JObject.FromObject(ste));
            }

            return trends;
        }

        /// <summary>
        /// Serialises errStatus, errMSG and an optional data object as a UTF-8 JSON stream. If
        /// building the stream throws, the error is logged and an EmptyResult is returned instead.
        /// </summary>
        protected ActionResult CreateAddResult(ErrorTrendlogs status, string error, JObject data = null)
        {
            ActionResult output = new EmptyResult();
            JObject obj = new JObject();
            try
            {
                obj["errStatus"] = (int)status;
                obj["errMSG"] = error;

                if (data != null)
                {
                    obj["data"] = data;
                }

                // The JSON text is wrapped in a MemoryStream inside a FileStreamResult with an
                // application/json content type rather than returned as a JsonResult; the result
                // owns the stream.
                output = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(obj.ToString())), "application/json");
            }
            catch (Exception e)
            {
                LegacyDataAccessor.InsertException(e);
            }

            return output;
        }

        /// <summary>
        /// Builds the standard error/status JSON for an ErrorTrendlogs value. It adds processId
        /// only when one is given and, like CreateAddResult, falls back to an EmptyResult if
        /// serialisation throws.
        /// </summary>
        protected ActionResult CreateResult(ErrorTrendlogs status, string error, string processId = "")
        {
            ActionResult output = new EmptyResult();
            JObject obj = new JObject();
            try
            {
                obj["errStatus"] = (int)status;

                // For communication errors the message may itself be a JSON object, as the device
                // error codes from the loaders can be. If it parses, it is embedded as structured
                // JSON under errMSG; otherwise, or when parsing throws, the raw string is kept.
                if ((int)status == (int)ErrorTrendlogs.SiteSystemCommunicationError)
                {
                    JObject hrAry = null;
                    try
                    {
                        hrAry = JObject.Parse(error);
                    }
                    catch (Exception)
                    {
                        /* suppress */
                    }

                    if (hrAry == null)
                    {
                        obj["errMSG"] = error;
                    }
                    else
                    {
                        obj["errMSG"] = hrAry;
                    }
                }
                else
                {
                    obj["errMSG"] = error;
                }

                if (!string.IsNullOrEmpty(processId))
                {
                    obj["processId"] = processId;
                }

                output = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(obj.ToString())), "application/json");
            }
            catch (Exception e)
            {
                LegacyDataAccessor.InsertException(e);
            }

            return output;
        }

        /// <summary>
        /// Integer-status override used with loader results. It handles communication-error
        /// messages the same way but logs a parse failure instead of suppressing it. When data is
        /// present, the memory figures and the initialLoad flag are also lifted to the top level.
        /// </summary>
        protected override ActionResult CreateResult(int status, string error, dynamic data = null)
        {
            ActionResult output = new EmptyResult();
            JObject obj = new JObject();
            try
            {
                obj["errStatus"] = status;
                if (status == (int)ErrorTrendlogs.SiteSystemCommunicationError)
                {
                    JObject hrAry = null;
                    try
                    {
                        hrAry = JObject.Parse(error);
                    }
                    catch (Exception e)
                    {
                        GeneralDBAccessor.InsertException(e);
                    }

                    if (hrAry == null)
                    {
                        obj["errMSG"] = error;
                    }
                    else
                    {
                        obj["errMSG"] = hrAry;
                    }
                }
                else
                {
                    obj["errMSG"] = error;
                }

                // data is dynamic, so these lookups bind at run time against the object passed in.
                // The loaders' JObject response carries exactly these keys, written as they finish
                // a worksheet.
                if (data != null)
                {
                    obj["data"] = data;
                    obj["dbBytesRemaining"] = data["dbBytesRemaining"];
                    obj["dbPercentRemaining"] = data["dbPercentRemaining"];
                    obj["nvBytesRemaining"] = data["nvBytesRemaining"];
                    obj["nvPercentRemaining"] = data["nvPercentRemaining"];
                    obj["initialLoad"] = data["initialLoad"];
                }

                output = new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(obj.ToString())), "application/json");
            }
            catch (Exception e)
            {
                GeneralDBAccessor.InsertException(e);
            }

            return output;
        }

        /// <summary>
        /// Splits a mnemonic into device digits, kind letters and instance digits, always returning
        /// three strings and using empty strings for missing parts.
        /// </summary>
        protected string[] ParseMne(string mne)
        {
            string[] outData = new string[3] { string.Empty, string.Empty, string.Empty };
            // Example: "12MTL3" gives ["12", "MTL", "3"] and "12MTLS" gives ["12", "MTLS", ""].
            // With no digits at all the match fails, every group value is empty and all three
            // results are empty strings.
            Match m = Regex.Match(mne, @"(\d+)(\D*)(\d*)");
            outData[0] = m.Groups.Count > 1 && !string.IsNullOrEmpty(m.Groups[1].Value) ? m.Groups[1].Value : string.Empty;
            outData[1] = m.Groups.Count > 2 && !string.IsNullOrEmpty(m.Groups[2].Value) ? m.Groups[2].Value : string.Empty;
            outData[2] = m.Groups.Count > 3 && !string.IsNullOrEmpty(m.Groups[3].Value) ? m.Groups[3].Value : string.Empty;
            return outData;
        }

        /// <summary>
        /// Reads the MTL, overlays the request's JSON fields, writes the object back if anything
        /// changed, then stores the name as a descriptor and audits the update. Failures come back
        /// as result objects: a device read or write error, a rejected name, or an exception
        /// carrying its message. It relies on the HTTP request for the audit's client address.
        /// </summary>
        protected IStatusCodeResult UpdateMTL(int userId, string mne, int systemId, string data, string changeReason)
        {
            IStatusCodeResult result;

            try
            {
                // Instantiate Webview
                RCWebviewServiceLib.Webview webview = new RCWebviewServiceLib.Webview();

                // Read initial data
                RCWebviewServiceLib.BACnetMTL mtlInit = webview.GetBACnetMTL(systemId, mne);

                // IsGood on the freshly read object shows whether the device read worked; when it
                // did not, its ErrorCodes become the result without any write.
                if (mtlInit.IsGood)
                {
                    // The encoding flag is set on the object and also decides below whether the
                    // new name and description are converted to UTF-8 before assignment.
                    bool useLegacyEncoding = true;
                    using (var db = new DatabaseAccessProvider().Get())
                    {
                        useLegacyEncoding = new StringEncoding(db, systemId).UseLegacyEncoding();
                    }

                    mtlInit.UseLegacyEncoding = useLegacyEncoding;

                    // Parse string data
                    var json = JObject.Parse(data);
                    // Missing fields fall back to an empty name, length 0 and enable true. A
                    // length sent as a non-numeric string makes Convert.ToUInt32 throw into the
                    // outer catch.
                    string name = !json["name"].IsNullOrEmpty() ? (string)json["name"] : string.Empty;
                    uint length = !json["length"].IsNullOrEmpty() ? Convert.ToUInt32((string)json["length"]) : 0;
                    bool enable = !json["enable"].IsNullOrEmpty() ? (bool)json["enable"] : true;

                    // Check for overflow issue
                    if (length != mtlInit.Length && mtlInit.Enable)
                    {
                        // Turn trend off
                        if (enable)
                        {
                            // When an enabled MTL gets a new length and the request keeps it
                            // enabled, logging is first switched off and written, and only then is
                            // the new length written. A failure of the length write returns at
                            // once; otherwise the later full write restores Enable from the
                            // request.
                            mtlInit.Enable = false; // Turn off polling/logging
                            webview.SetBACnetMTL(systemId, mne, mtlInit);
                            if (mtlInit.IsGood)
                            {
                                // Write new length
                                mtlInit.Length = length;
                                webview.SetBACnetMTL(systemId, mne, mtlInit);
                                if (!mtlInit.IsGood)
                                {
                                    result = new TrendlogBACnetError(mtlInit.ErrorCodes);
                                    return result;
                                }
                            }
                        }
                    }

                    // Check for name being changed
                    if (name != mtlInit.Mne && name != mtlInit.Name)
                    {
                        // Check if descriptor is preplaced
                        if (mtlInit.CheckDescriptor(name, systemId))
                        {
                            // Pass the UTF-8 encoding values in name of legacy encoding to the setter
                            if (!useLegacyEncoding)
                            {
                                // Reached only when the requested name differs from both the
                                // current mnemonic and the current name and CheckDescriptor
                                // accepted it. The conversion runs after the check, so the check
                                // sees the Unicode text and the device gets the UTF-8 form.
                                name = name.UnicodeToUTF8();
                            }

                            mtlInit.Name = name;
                        }
                        else
                        {
                            // A rejected name returns before any other field is applied, although
                            // a length change made just above may already have been written to the
                            // device.
                            result = new TrendlogDescriptorError();
                            return result;
                        }
                    }

                    // Check if points are set from data; if not, clear and set to default
                    if (!json["points"].IsNullOrEmpty() || (json["points"]?.Type == JTokenType.Array && !json["points"].HasValues))
                    {
                        // Replaces the point list when points are given. The second clause makes
                        // an explicit empty array count too, which clears the points; when the key
                        // is absent the existing points stay. Entries without an "mne" value are
                        // skipped.
                        RCWebviewServiceLib.BACnetObjectCollection objs = new RCWebviewServiceLib.BACnetObjectCollection();
                        foreach (var pt in (JArray)json["points"])
                        {
                            if (!pt["mne"].IsNullOrEmpty())
                            {
                                var obj = new RCWebviewServiceLib.BACnetObject { Mne = !pt["mne"].IsNullOrEmpty() ? (string)pt["mne"] : string.Empty };
                                objs.Add(obj);
                            }
                        }

                        mtlInit.Points = objs;
                    }

                    // Make defaults
                    mtlInit.Enable = !json["enable"].IsNullOrEmpty() ? (bool)json["enable"] : true;

                    if (!json["logtype"].IsNullOrEmpty())
                    {
                        // Log type is changed only when the request carries one; the fields below
                        // do not work that way.
                        int logType = (int)json["logtype"];
                        mtlInit.LogType = logType;
                    }

                    // Interval, half-float and length are overwritten on every update, so a
                    // request that omits them sets an empty interval, false and length 0 rather
                    // than keeping the device's values.
                    mtlInit.Interval = !json["interval"].IsNullOrEmpty() ? (string)json["interval"] : string.Empty;
                    mtlInit.HalfFloat = !json["useHalfFloat"].IsNullOrEmpty() ? (bool)json["useHalfFloat"] : false;
                    mtlInit.Length = !json["length"].IsNullOrEmpty() ? Convert.ToUInt32((string)json["length"]) : 0;
                    string description = !json["description"].IsNullOrEmpty() ? (string)json["description"] : string.Empty;
                    if (!useLegacyEncoding)
                    {
                        description = description.UnicodeToUTF8();
                    }

                    mtlInit.Description = description;

                    // Make advanced
                    if (!json["advanced"].IsNullOrEmpty())
                    {
                        // The advanced block is optional; without it start, end, stop-when-full
                        // and the record count are left as read from the device.
                        JObject advanced = (JObject)json["advanced"];

                        // Make Start
                        if (!advanced["start"].IsNullOrEmpty())
                        {
                            JObject start = (JObject)advanced["start"];
                            RCWebviewServiceLib.RC_BACNET_DATE startDate = new RCWebviewServiceLib.RC_BACNET_DATE();
                            RCWebviewServiceLib.RC_BACNET_TIME startTime = new RCWebviewServiceLib.RC_BACNET_TIME();
                            // GetDateTime fills the two structures in place from the JSON; an
                            // "always" flag or a missing date turns them into the all-255 form.
                            this.GetDateTime(start, ref startDate, ref startTime);
                            mtlInit.StartDate = startDate;
                            mtlInit.StartTime = startTime;
                        }

                        // Make End
                        if (!advanced["end"].IsNullOrEmpty())
                        {
                            JObject end = (JObject)advanced["end"];
                            RCWebviewServiceLib.RC_BACNET_DATE endDate = new RCWebviewServiceLib.RC_BACNET_DATE();
                            RCWebviewServiceLib.RC_BACNET_TIME endTime = new RCWebviewServiceLib.RC_BACNET_TIME();
                            this.GetDateTime(end, ref endDate, ref endTime);
                            mtlInit.EndDate = endDate;
                            mtlInit.EndTime = endTime;
                        }

                        // When an advanced block is sent, a missing stopWhenFull is treated as
                        // false rather than left unchanged.
                        mtlInit.StopWhenFull = !advanced["stopWhenFull"].IsNullOrEmpty() ? (bool)advanced["stopWhenFull"] : false;

                        // Clear log data
                        if (!advanced["clearLogData"].IsNullOrEmpty())
                        {
                            if ((bool)advanced["clearLogData"])
                            {
                                // ClearLogData is equivalent to setting the RecordCount to 0
                                mtlInit.RecordCount = 0;
                            }
                        }
                    }

                    // Write data
                    if (mtlInit.HasChanged)
                    {
                        // Only a changed object is written; an unchanged one skips the call but
                        // still passes through the IsGood and Error check below using the read
                        // status.
                        webview.SetBACnetMTL(systemId, mne, mtlInit);
                    }

                    // Success requires both a good status flag and an empty Error string after the
                    // optional write.
                    if (mtlInit.IsGood && mtlInit.Error == string.Empty)
                    {
                        // Write name change to SOP Descriptors
                        var descriptorsAccess = new DescriptorsAccess(systemId);
                        // The descriptor is stored with the name variable as it stands: empty when
                        // the request had no name, and UTF-8-converted when a rename happened on a
                        // non-legacy system.
                        descriptorsAccess.AddDescriptor(mne, name, true);

                        // Form response
                        result = new TrendlogSuccessResult();

                        // Log audit
                        using (var db = new DatabaseAccessProvider().Get())
                        {
                            // The audit uses the userId argument rather than CurrentUser, but
                            // still reads the client address from the current request.
                            IAuditLogger al = new AuditLoggerProvider().GetLogger(db);
                            ITrendLogLogBuilder alb = new AuditLogBuilderFactoryProvider().Get().GetTrendLogLogBuilder(db);
                            alb.SetRequestInfo(Request.UserHostAddress, userId);
                            alb.TrendLogUpdated(systemId, mne, name, changeReason);
                            al.Log(alb.LogEntry);
                        }
                    }
                    else
                    {
                        // The write, or the state after the read, reported an error; its device
                        // error codes become the result.
                        result = new TrendlogBACnetError(mtlInit.ErrorCodes);
                    }
                }
                else
                {
                    result = new TrendlogBACnetError(mtlInit.ErrorCodes);
                }
            }
            catch (Exception e)
            {
                // Any exception, including JSON parse and number conversion failures from the
                // request data, is logged and returned as a TrendlogUnknownError with the message.
                LegacyDataAccessor.InsertException(e);
                result = new TrendlogUnknownError(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Same read, overlay, write, descriptor and audit sequence as UpdateMTL, applied to an
        /// STL. It differs in three ways: a length change is written in a single disabling write,
        /// it sets an increment, and it has no half-float field.
        /// </summary>
        protected IStatusCodeResult UpdateSTL(int userId, string mne, int systemId, string data, string changeReason)
        {
            IStatusCodeResult result;

            try
            {
                // Instantiate Webview
                RCWebviewServiceLib.Webview webview = new RCWebviewServiceLib.Webview();

                // Read initial data
                RCWebviewServiceLib.BACnetSTL stlInit = webview.GetBACnetSTL(systemId, mne);

                if (stlInit.IsGood)
                {
                    bool useLegacyEncoding = true;
                    using (var db = new DatabaseAccessProvider().Get())
                    {
                        useLegacyEncoding = new StringEncoding(db, systemId).UseLegacyEncoding();
                    }

                    stlInit.UseLegacyEncoding = useLegacyEncoding;

                    // Parse string data
                    var json = JObject.Parse(data);
                    string name = !json["name"].IsNullOrEmpty() ? (string)json["name"] : string.Empty;
                    uint length = !json["length"].IsNullOrEmpty() ? Convert.ToUInt32((string)json["length"]) : 0;
                    bool enable = !json["enable"].IsNullOrEmpty() ? (bool)json["enable"] : true;

                    // Check for overflow issue
                    if (length != stlInit.Length && stlInit.Enable)
                    {
                        // Turn trend off
                        if (enable)
                        {
                            // Disabling and the new length go to the device in one write whose
                            // status is not checked here; the final write further down sets Enable
                            // from the request again.
                            stlInit.Enable = false; // Turn off polling/logging
                            stlInit.Length = length;
                            webview.SetBACnetSTL(systemId, mne, stlInit);
                        }
                    }

                    // Check for name being changed
                    if (name != stlInit.Mne && name != stlInit.Name)
                    {
                        // Check if descriptor is preplaced
                        if (stlInit.CheckDescriptor(name, systemId))
                        {
                            // Pass the UTF-8 encoding values in name of legacy encoding to the setter
                            if (!useLegacyEncoding)
                            {
                                name = name.UnicodeToUTF8();
                            }

                            stlInit.Name = name;
                        }
                        else
                        {
                            result = new TrendlogDescriptorError();
                            return result;
                        }
                    }

                    // Check if points are set from data; if not, clear and set to default
                    if (!json["points"].IsNullOrEmpty() || (json["points"]?.Type == JTokenType.Array && !json["points"].HasValues))
                    {
                        RCWebviewServiceLib.BACnetObjectCollection objs = new RCWebviewServiceLib.BACnetObjectCollection();
                        foreach (var pt in (JArray)json["points"])
                        {
                            if (!pt["mne"].IsNullOrEmpty())
                            {
                                var obj = new RCWebviewServiceLib.BACnetObject { Mne = !pt["mne"].IsNullOrEmpty() ? (string)pt["mne"] : string.Empty };
                                objs.Add(obj);
                            }
                        }

                        stlInit.Points = objs;
                    }

                    // Make defaults
                    stlInit.Enable = !json["enable"].IsNullOrEmpty() ? (bool)json["enable"] : true;

                    if (!json["logtype"].IsNullOrEmpty())
                    {
                        int logType = (int)json["logtype"];
                        stlInit.LogType = logType;
                    }

                    // A missing increment falls back to "0.0". Parsing uses the invariant culture,
                    // so "2.5" gives 2.5 whatever the server locale; text that does not parse
                    // leaves 0.
                    string incrementString = (string)json["increment"] ?? "0.0";
                    double increment = 0.0;
                    Double.TryParse(incrementString, NumberStyles.Any, CultureInfo.InvariantCulture, out increment);
                    stlInit.Increment = increment;
                    stlInit.Interval = !json["interval"].IsNullOrEmpty() ? (string)json["interval"] : string.Empty;
                    // As in UpdateMTL, omitted interval and length are written as empty and 0.
                    stlInit.Length = !json["length"].IsNullOrEmpty() ? Convert.ToUInt32((string)json["length"]) : 0;
                    string description = !json["description"].IsNullOrEmpty() ? (string)json["description"] : string.Empty;
                    if (!useLegacyEncoding)
                    {
                        description = description.UnicodeToUTF8();
                    }

                    stlInit.Description = description;

                    // Make advanced
                    if (!json["advanced"].IsNullOrEmpty())
                    {
                        JObject advanced = (JObject)json["advanced"];

                        // Make Start
                        if (!advanced["start"].IsNullOrEmpty())
                        {
                            JObject start = (JObject)advanced["start"];
                            RCWebviewServiceLib.RC_BACNET_DATE startDate = new RCWebviewServiceLib.RC_BACNET_DATE();
                            RCWebviewServiceLib.RC_BACNET_TIME startTime = new RCWebviewServiceLib.RC_BACNET_TIME();
                            this.GetDateTime(start, ref startDate, ref startTime);
                            stlInit.StartDate = startDate;
                            stlInit.StartTime = startTime;
                        }

                        // Make End
                        if (!advanced["end"].IsNullOrEmpty())
                        {
                            JObject end = (JObject)advanced["end"];
                            RCWebviewServiceLib.RC_BACNET_DATE endDate = new RCWebviewServiceLib.RC_BACNET_DATE();
                            RCWebviewServiceLib.RC_BACNET_TIME endTime = new RCWebviewServiceLib.RC_BACNET_TIME();
                            this.GetDateTime(end, ref endDate, ref endTime);
                            stlInit.EndDate = endDate;
                            stlInit.EndTime = endTime;
                        }

                        stlInit.StopWhenFull = !advanced["stopWhenFull"].IsNullOrEmpty() ? (bool)advanced["stopWhenFull"] : false;

                        // Clear log data
                        if (!advanced["clearLogData"].IsNullOrEmpty())
                        {
                            if ((bool)advanced["clearLogData"])
                            {
                                // ClearLogData is equivalent to setting the RecordCount to 0
                                stlInit.RecordCount = 0;
                            }
                        }
                    }

                    // Write data
                    if (stlInit.HasChanged)
                    {
                        // Written only if some setter marked the object changed; success is then
                        // judged from the same IsGood and Error pair as in UpdateMTL.
                        webview.SetBACnetSTL(systemId, mne, stlInit);
                    }

                    if (stlInit.IsGood && stlInit.Error == string.Empty)
                    {
                        // Write name change to SOP Descriptors
                        var descriptorsAccess = new DescriptorsAccess(systemId);
                        descriptorsAccess.AddDescriptor(mne, name, true);

                        // Form response
                        result = new TrendlogSuccessResult();

                        // Log audit
                        using (var db = new DatabaseAccessProvider().Get())
                        {
                            IAuditLogger al = new AuditLoggerProvider().GetLogger(db);
                            ITrendLogLogBuilder alb = new AuditLogBuilderFactoryProvider().Get().GetTrendLogLogBuilder(db);
                            alb.SetRequestInfo(Request.UserHostAddress, userId);
                            alb.TrendLogUpdated(systemId, mne, name, changeReason);
                            al.Log(alb.LogEntry);
                        }
                    }
                    else
                    {
                        result = new TrendlogBACnetError(stlInit.ErrorCodes);
                    }
                }
                else
                {
                    result = new TrendlogBACnetError(stlInit.ErrorCodes);
                }
            }
            catch (Exception e)
            {
                LegacyDataAccessor.InsertException(e);
                result = new TrendlogUnknownError(e.Message);
            }

            return result;
        }

        /// <summary>
        /// True when all four date bytes are 255, the marker CreateDateObject reads as an
        /// open-ended start ("always") or end ("never").
        /// </summary>
        private bool Always(byte year, byte month, byte dom, byte dow)
        {
            return year == 255 && month == 255 && dom == 255 && dow == 255;
        }

        /// <summary>
        /// Converts an archive sample time to the y/m/dom and h/m/s JSON shape. The month is sent
        /// zero-based, so a March sample gives m = 2.
        /// </summary>
        private JObject CreateDateObject(DateTime date)
        {
            JObject da = new JObject();
            JObject davv = new JObject { ["y"] = date.Year, ["m"] = date.Month - 1, ["dom"] = date.Day };
            da["date"] = davv;

            JObject tiaa = new JObject { ["h"] = date.Hour, ["m"] = date.Minute, ["s"] = date.Second };
            da["time"] = tiaa;

            return da;
        }

        /// <summary>
        /// Converts a device date/time pair to the JSON form used for advanced start and end. The
        /// start parameter decides whether the open-ended flag is named "always" or "never", and
        /// which flag gets false when a real date is present.
        /// </summary>
        private JObject CreateDateObject(RCWebviewServiceLib.RC_BACNET_DATE date, RCWebviewServiceLib.RC_BACNET_TIME time, bool start)
        {
            JObject da = new JObject();
            if (this.Always(date.year, date.month, date.day_of_month, date.day_of_week))
            {
                da["date"] = null;
                da["time"] = null;
                if (start)
                {
                    da["always"] = true;
                }
                else
                {
                    da["never"] = true;
                }
            }
            else
            {
                // The year byte counts years since 1900, hence the addition. Month and day pass
                // through as stored, so the month here is one-based, unlike the DateTime overload.
                JObject davv = new JObject { ["y"] = date.year + 1900, ["m"] = (int)date.month, ["dom"] = (int)date.day_of_month };
                da["date"] = davv;

                JObject tiaa = new JObject { ["h"] = (int)time.hour, ["m"] = (int)time.minute, ["s"] = (int)time.second };
                da["time"] = tiaa;

                if (start)
                {
                    da["always"] = false;
                }
                else
                {
                    da["never"] = false;
                }
            }

            return da;
        }

        /// <summary>
        /// Fills a device date/time pair from the JSON start or end object. Either the "always" or
        /// the "never" flag produces the all-255 form, as does a missing date. Impossible values
        /// such as month 13 make the DateTime constructor throw to the caller.
        /// </summary>
        private void GetDateTime(JObject dateObject, ref RCWebviewServiceLib.RC_BACNET_DATE date, ref RCWebviewServiceLib.RC_BACNET_TIME time)
        {
            bool always = false;
            if (!dateObject["always"].IsNullOrEmpty() && (bool)dateObject["always"])
            {
                always = true;
            }

            if (!dateObject["never"].IsNullOrEmpty() && (bool)dateObject["never"])
            {
                always = true;
            }

            if (always)
            {
                // Setting every byte to 255, hundredths included, is the form the Always check
                // recognises when the object is read back.
                date.year = date.month = date.day_of_week = date.day_of_month = 255;
                time.hour = time.minute = time.hundredths = time.second = 255;
                return;
            }

            JObject davv = (JObject)dateObject["date"];
            JObject tiaa = (JObject)dateObject["time"];

            if (davv != null)
            {
                // Missing year, month or day default to 1. The month is read as one-based,
                // matching the device-date overload of CreateDateObject rather than the DateTime
                // one.
                var dt = new DateTime(
                    !davv["y"].IsNullOrEmpty() ? (int)davv["y"] : 1,
                    !davv["m"].IsNullOrEmpty() ? (int)davv["m"] : 1,
                    !davv["dom"].IsNullOrEmpty() ? (int)davv["dom"] : 1);

                date.year = (byte)(dt.Year - 1900);
                date.month = (byte)dt.Month;
                date.day_of_month = (byte)dt.Day;
                // DayOfWeek numbers Sunday as 0, so Sunday is mapped to 7 and the other days keep
                // 1 to 6, giving a Monday = 1 … Sunday = 7 scale; a Wednesday gives 3.
                date.day_of_week = (int)dt.DayOfWeek == 0 ? (byte)7 : (byte)dt.DayOfWeek;
            }
            else
            {
                date.year = date.month = date.day_of_week = date.day_of_month = 255;
            }

            if (tiaa != null)
            {
                // Each missing time part becomes 255. Hundredths are always zero when a time is
                // given, so a stored time has whole-second resolution.
                time.hour = !tiaa["h"].IsNullOrEmpty() ? (byte)tiaa["h"] : (byte)255;
                time.minute = !tiaa["m"].IsNullOrEmpty() ? (byte)tiaa["m"] : (byte)255;
                time.second = !tiaa["s"].IsNullOrEmpty() ? (byte)tiaa["s"] : (byte)255;
                time.hundredths = (byte)0;
            }
            else
            {
                time.hour = time.minute = time.hundredths = time.second = 255;
            }
        }

        /// <summary>
        /// Returns the trailing instance number of an MTL or STL mnemonic, or -1 when the pattern
        /// is absent. BuildSkips orders rows and detects gaps on this value.
        /// </summary>
        private int GetInstanceFromMnemonic(string mne)
        {
            int instance = -1;
            var m = MnemonicToInstanceRegex.Match(mne);

            if (m.Success)
            {
                // The last group is always the trailing digits, since the pattern has three groups
                // plus the whole match. "7STL12" gives 12.
                instance = Convert.ToInt32(m.Groups[m.Groups.Count - 1].Value);
            }

            return instance;
        }

        /// <summary>
        /// Builds the whole MTL worksheet for the device in mne: column definitions gated by
        /// property support and device type, one row per trendlog with points, advanced dates and
        /// archive times, and memory headroom. Device read errors, service exceptions and setup
        /// exceptions each set their own ErrorStatus in the returned ResponseObject.
        /// </summary>
        private ResponseObject LoadMTL(string mne, int systemId, bool forceReload = false)
        {
            ResponseObject ro = new ResponseObject();
            try
            {
                string[] outData = new string[3] { string.Empty, string.Empty, string.Empty };
                Match m = Regex.Match(mne, @"(\d+)(\D*)");
                // The first digit run is the device number, used only for the deviceName lookup;
                // digits too large for uint throw into the outer catch.
                uint device = (uint)(m.Groups.Count > 1 && !string.IsNullOrEmpty(m.Groups[1].Value) ? Convert.ToUInt32(m.Groups[1].Value) : 0);
                int sqlSite = LegacyDataAccessor.GetSiteIdBySystem(systemId);

                try
                {
                    // Instantiate Webview
                    RCWebviewServiceLib.Webview webview = new RCWebviewServiceLib.Webview();

                    // Read initial data
                    RCWebviewServiceLib.BACnetMTLs mtls = null;
                    // forceReload selects the synchronous getter with its final argument true;
                    // otherwise the regular getter is used. Both take the caller's mnemonic and an
                    // empty instance string.
                    if (forceReload)
                    {
                        mtls = webview.GetBACnetMTLsSynchronously(systemId, mne, string.Empty, true);
                    }
                    else
                    {
                        mtls = webview.GetBACnetMTLs(systemId, mne, string.Empty);
                    }

                    // Failure here carries the device error codes as the message, which
                    // CreateResult may then embed as structured JSON.
                    if (mtls.IsGood)
                    {
                        var descAccess = new DescriptorsAccess(systemId);
                        int deviceType = mtls.DeviceType;

                        // Create the worksheet JSON
                        JObject meta = new JObject { ["mne"] = mne, ["max"] = mtls.MaxObjects, ["deviceName"] = GeneralDBAccessor.GetDeviceName(systemId, (int)device) };
                        JArray col = new JArray();
                        meta["columns"] = col;
                        // Each column entry gives its type, id, an optional width and a display
                        // code; the name column is editable only if the NAME property is
                        // supported.
                        JObject newCol = new JObject { ["type"] = "text", ["id"] = "name", ["width"] = MaxNameWidth, ["display"] = mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.NAME) ? DisplayEditable : DisplayReadOnly };
                        col.Add(newCol);

                        for (int i = 0; i < MaxPoints; i++)
                        {
                            // Eight point columns, "point1" to "point8", are emitted, all gated on
                            // support for the first child property.
                            JObject newPoint = new JObject { ["type"] = "point", ["id"] = "point" + (i + 1), ["display"] = mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.Data_Transfers.BACnetMTLPropertyEnum.PROP_CHILD1) ? DisplayEditable : DisplayReadOnly };
                            col.Add(newPoint);
                        }

                        newCol = new JObject { ["type"] = "bool", ["id"] = "enable", ["display"] = mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.Data_Transfers.BACnetMTLPropertyEnum.PROP_TRIGGER) ? DisplayEditable : DisplayReadOnly };
                        JArray values = new JArray { "No", "Yes" };
                        newCol["values"] = values;
                        col.Add(newCol);

                        newCol = new JObject { ["type"] = "multistate", ["id"] = "logtype", ["display"] = mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.LOG_TYPE) ? DisplayEditable : DisplayReadOnly };
                        values = new JArray { "Polled", "Triggered" };
                        newCol["values"] = values;
                        col.Add(newCol);

                        newCol = new JObject { ["type"] = "HourMinSec", ["id"] = "interval", ["width"] = MaxIntervalWidth, ["display"] = mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.LOG_INTERVAL) ? DisplayEditable : DisplayReadOnly };
                        col.Add(newCol);

                        // Remove UseHalfFloat column for PC
                        newCol = new JObject { ["type"] = "bool", ["id"] = "useHalfFloat", ["display"] = mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.Data_Transfers.BACnetMTLPropertyEnum.PROP_HALFFLOAT) ? DisplayEditable : DisplayInvisible };
                        col.Add(newCol);

                        newCol = new JObject { ["type"] = "number", ["id"] = "length" };
                        // On device types 23 and 34 the length, description, start and end
                        // settings are always hidden; other types get editable or read-only cells
                        // from property support.
                        switch (deviceType)
                        {
                            case 34: // LCM
                            case 23: // FEC
                                newCol["display"] = DisplayInvisible;
                                break;
                            default: // PC
                                newCol["display"] = mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.BUFFER_SIZE) ? DisplayEditable : DisplayReadOnly;
                                break;
                        }

                        col.Add(newCol);

                        newCol = new JObject { ["type"] = "text", ["id"] = "description", ["width"] = MaxDescriptionWidth };
                        switch (deviceType)
                        {
                            case 34: // LCM
                            case 23: // FEC
                                newCol["display"] = DisplayInvisible;
                                break;
                            default: // PC
                                newCol["display"] = mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.DESCRIPTION) ? DisplayEditable : DisplayReadOnly;
                                break;
                        }

                        col.Add(newCol);

                        // Add advanced object
                        newCol = new JObject { ["type"] = "object", ["id"] = "advanced" };

                        // Make the pieces
                        JObject likeObj = new JObject();
                        // The advanced column describes a nested object. Its start part has date,
                        // time and an "always" flag, its end part has date, time and a "never"
                        // flag, matching what CreateDateObject produces and GetDateTime reads.
                        JObject pieceOne = new JObject { ["date"] = "date", ["time"] = "time", ["always"] = "boolean" };
                        switch (deviceType)
                        {
                            case 34: // LCM
                            case 23: // FEC
                                pieceOne["display"] = DisplayInvisible;
                                break;
                            default: // PC
                                pieceOne["display"] = mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.START_TIME) ? DisplayEditable : DisplayReadOnly;
                                break;
                        }

                        likeObj["start"] = pieceOne;

                        JObject pieceTwo = new JObject { ["date"] = "date", ["time"] = "time", ["never"] = "boolean" };
                        switch (deviceType)
                        {
                            case 34: // LCM
                            case 23: // FEC
                                pieceTwo["display"] = DisplayInvisible;
                                break;
                            default: // PC
                                pieceTwo["display"] = mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.STOP_TIME) ? DisplayEditable : DisplayReadOnly;
                                break;
                        }

                        // The advanced column as a whole is editable when any of start time, stop
                        // time or stop-when-full is supported, independent of the device-type
                        // hiding of its parts.
                        bool visibleWhenEnabledPropertySupported = mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.START_TIME) || mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.STOP_TIME) || mtls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.STOP_WHEN_FULL_AND_ENABLED);
                        likeObj["end"] = pieceTwo;

                        likeObj["stopWhenFull"] = "boolean";

                        newCol["object"] = likeObj;
                        newCol["display"] = visibleWhenEnabledPropertySupported ? DisplayEditable : DisplayReadOnly;

                        col.Add(newCol);

                        // Write in archived items
                        bool isArchiveEnabled = LegacyDataAccessor.IsArchiveEnabled(systemId);
                        // Archive sample columns are read-only when archiving is enabled for the
                        // system and hidden otherwise.
                        newCol = new JObject { ["type"] = "dateTime", ["id"] = "firstSample", ["display"] = isArchiveEnabled ? DisplayReadOnly : DisplayInvisible };
                        col.Add(newCol);
                        newCol = new JObject { ["type"] = "dateTime", ["id"] = "lastSample", ["display"] = isArchiveEnabled ? DisplayReadOnly : DisplayInvisible };
                        col.Add(newCol);

                        // Do the data create
                        var skips = new ConcurrentBag<TrendlogEntry>();
                        RCWebviewServiceLib.MTLCollection obs = mtls.Trendlogs;
                        int count = obs.Count;
                        for (int i = 1; i <= count; i++)
                        {
                            RCWebviewServiceLib.BACnetMTL ait = obs[i];
                            string mnemonic = ait.Mne;
                            string name = ait.Name;
                            name = name.UTF8ToUnicode();
                            if (mtls.FirstLoad)
                            {
                                // On the first load each name is stored as a descriptor on a
                                // background task that is not awaited, so the response does not
                                // wait for these writes and their exceptions are not observed
                                // here.
                                Task.Factory.StartNew(() => descAccess.AddDescriptor(mnemonic, name, true));
                            }

                            // The instance is parsed from the mnemonic so BuildSkips can order
                            // rows and find gaps; a mnemonic the pattern does not match gets -1.
                            var tempTl = new TrendlogEntry(ait) { Instance = this.GetInstanceFromMnemonic(mnemonic) };
                            RCWebviewServiceLib.BACnetObjectCollection obp = ait.Points;
                            int cntp = obp.Count;
                            TrendlogPoint[] cs = new TrendlogPoint[cntp];
                            // The service collections are indexed from 1, so point c goes to array
                            // slot c − 1; point names come from the descriptor store.
                            for (int c = 1; c <= cntp; c++)
                            {
                                RCWebviewServiceLib.BACnetObject wet = obp[c];
                                cs[c - 1] =
                                    new TrendlogPoint
                                    {
                                        Mnemonic = wet.Mne,
                                        Name = descAccess.GetDescriptor(wet.Mne)
                                    };
                            }

                            tempTl.Points = cs;

                            tempTl.Advanced =
                                new AdvancedTrendlogProperties
                                {
                                    Start = this.CreateDateObject(ait.StartDate, ait.StartTime, true),
                                    End = this.CreateDateObject(ait.EndDate, ait.EndTime, false),
                                    StopWhenFull = ait.StopWhenFull,
                                    ClearLogData = false
                                };

                            // Get archive status
                            RCArchiveAJAX arm = new RCArchiveAJAX(this.exceptionLogger, sqlSite, systemId);
                            // A null result from the archive lookup means the trendlog is not
                            // archived; otherwise first and last times are added only for the keys
                            // present.
                            Dictionary<string, DateTime> ts = arm.GetFirstAndLastSampleTime(tempTl.Mnemonic);
                            tempTl.Archived = ts == null ? false : true;
                            if (tempTl.Archived)
                            {
                                tempTl.FirstSample = ts.ContainsKey("first") ? this.CreateDateObject(ts["first"]) : null;
                                tempTl.LastSample = ts.ContainsKey("last") ? this.CreateDateObject(ts["last"]) : null;
                            }
                            else
                            {
                                tempTl.FirstSample = null;
                                tempTl.LastSample = null;
                            }

                            skips.Add(tempTl);
                        }

                        // The bag is ordered and gap-filled by BuildSkips before becoming the
                        // worksheet's data array.
                        meta["data"] = this.BuildSkips(skips);

                        // Calculate the DB percentage
                        uint highSize = 0;
                        double highPer = 0;
                        uint lowSize = 0;
                        double lowPer = 0;
                        if (mtls.DBMemTotal > 0)
                        {
                            // Remaining bytes are total minus used and the percentage is rounded
                            // to a whole number: a total of 1000 with 250 used gives 750 bytes and
                            // 75. A zero total leaves both at 0, avoiding a division by zero.
                            highSize = mtls.DBMemTotal - mtls.DBMemUsed;
                            highPer = ((double)highSize / (double)mtls.DBMemTotal) * 100.0;
                        }

                        ro.ResponseData = meta;
                        ro.ResponseData["dbBytesRemaining"] = highSize;
                        ro.ResponseData["dbPercentRemaining"] = Math.Round(highPer, 0);

                        // Calculate the NVRAM percentage
                        if (mtls.NVMemTotal > 0)
                        {
                            lowSize = mtls.NVMemTotal - mtls.NVMemUsed;
                            lowPer = ((double)lowSize / (double)mtls.NVMemTotal) * 100.0;
                        }

                        ro.ResponseData["nvBytesRemaining"] = lowSize;
                        ro.ResponseData["nvPercentRemaining"] = Math.Round(lowPer, 0);

                        // initialLoad passes the service's FirstLoad flag to the client, and
                        // worksheetState carries the collection's state as an integer.
                        ro.ResponseData["initialLoad"] = mtls.FirstLoad;
                        ro.ResponseData["worksheetState"] = (int)mtls.State;

                        // Get values
                        ro.ErrorStatus = (int)ErrorTrendlogs.SuccessfulRequest;
                        ro.ErrorMessage = "Success";
                    }
                    else
                    {
                        ro.ErrorStatus = (int)ErrorTrendlogs.SiteSystemCommunicationError;
                        ro.ErrorMessage = mtls.ErrorCodes;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the service calls or row building are reported as
                    // WebViewServiceException with the bare message.
                    ro.ErrorStatus = (int)ErrorTrendlogs.WebViewServiceException;
                    ro.ErrorMessage = e.Message;
                    LegacyDataAccessor.InsertException(e);
                }
            }
            catch (Exception e)
            {
                // Exceptions outside the service block, such as device number parsing or the site
                // lookup, are reported as a communication error with an "Unknown error:" prefix.
                ro.ErrorStatus = (int)ErrorTrendlogs.SiteSystemCommunicationError;
                ro.ErrorMessage = "Unknown error: " + e.Message;
                LegacyDataAccessor.InsertException(e);
            }

            return ro;
        }

        /// <summary>
        /// Returns the editable fields of a single MTL instead of a worksheet. It reads the
        /// device's MTL collection and copies the trendlog whose mnemonic equals mne, ignoring
        /// case. Success is reported even when no trendlog matches, in which case the response has
        /// no "trend" key.
        /// </summary>
        private ResponseObject LoadSpecificMTL(string mne, int systemId)
        {
            ResponseObject ro = new ResponseObject();
            try
            {
                string[] outData = new string[3] { string.Empty, string.Empty, string.Empty };
                Match m = Regex.Match(mne, @"(\d+)(\D*)");
                uint device = (uint)(m.Groups.Count > 1 && !string.IsNullOrEmpty(m.Groups[1].Value) ? Convert.ToUInt32(m.Groups[1].Value) : 0);
                LegacyDataAccessor.GetSiteIdBySystem(systemId);

                try
                {
                    // Instantiate Webview
                    RCWebviewServiceLib.Webview webview = new RCWebviewServiceLib.Webview();

                    // Read initial data
                    string stlInst = string.Format("{0}MTLS", device);
                    // The collection is always read through "{device}MTLS" built from the first
                    // digit run, not through mne itself.
                    RCWebviewServiceLib.BACnetMTLs mtls = webview.GetBACnetMTLs(systemId, stlInst, string.Empty);

                    if (mtls.IsGood)
                    {
                        // Set meta
                        ro.ResponseData = new JObject { ["initialLoad"] = mtls.FirstLoad, ["worksheetState"] = (int)mtls.State };

                        // Get values
                        ro.ErrorStatus = (int)ErrorTrendlogs.SuccessfulRequest;
                        // Status and message are set before the search, so the no-match case still
                        // reads as a successful request.
                        ro.ErrorMessage = "Success";

                        // Get the particular trendlog
                        RCWebviewServiceLib.MTLCollection obs = mtls.Trendlogs;
                        int count = obs.Count;

                        if (count > 0)
                        {
                            // Do it
                            for (int i = 1; i <= count; i++)
                            {
                                // Pull data
                                RCWebviewServiceLib.BACnetMTL mtl = obs[i];
                                string mnemonic = mtl.Mne;

                                // If this is the trend we're looking for...
                                if (mne.Equals(mnemonic, StringComparison.OrdinalIgnoreCase))
                                {
                                    // Case-insensitive match, so "12mtl1" finds "12MTL1"; the loop
                                    // stops at the first match.
                                    var descAccess = new DescriptorsAccess(systemId);
                                    ro.ResponseData["maxPoints"] = MaxPoints;
                                    JObject trend = new JObject();
                                    ro.ResponseData["trend"] = trend;
                                    trend["mne"] = mtl.Mne;
                                    // The response carries the name as stored on the device; the
                                    // UTF-8-to-Unicode conversion below only feeds the descriptor
                                    // written on first load.
                                    trend["name"] = mtl.Name;
                                    string name = mtl.Name;
                                    if (mtls.FirstLoad)
                                    {
                                        // Unlike the worksheet loaders, this descriptor write runs
                                        // synchronously before the response is built.
                                        name = name.UTF8ToUnicode();
                                        descAccess.AddDescriptor(mtl.Mne, name, true);
                                    }

                                    JArray pointList = new JArray();
                                    trend["points"] = pointList;
                                    RCWebviewServiceLib.BACnetObjectCollection obp = mtl.Points;

                                    for (int c = 1; c <= obp.Count; c++)
                                    {
                                        RCWebviewServiceLib.BACnetObject point = obp[c];
                                        JObject newPoint = new JObject { ["mne"] = point.Mne, ["name"] = descAccess.GetDescriptor(point.Mne) };
                                        pointList.Add(newPoint);
                                    }

                                    trend["enable"] = mtl.Enable;
                                    trend["logtype"] = mtl.LogType;
                                    trend["interval"] = mtl.Interval;
                                    trend["useHalfFloat"] = mtl.HalfFloat;
                                    trend["length"] = mtl.Length;
                                    trend["description"] = mtl.Description;
                                    // clearLogData is always reported false; it acts only as a
                                    // request flag in the update methods.
                                    JObject adv = new JObject { ["start"] = this.CreateDateObject(mtl.StartDate, mtl.StartTime, true), ["end"] = this.CreateDateObject(mtl.EndDate, mtl.EndTime, false), ["stopWhenFull"] = mtl.StopWhenFull, ["clearLogData"] = false };
                                    trend["advanced"] = adv;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        ro.ErrorStatus = (int)ErrorTrendlogs.SiteSystemCommunicationError;
                        ro.ErrorMessage = mtls.ErrorCodes;
                    }
                }
                catch (Exception e)
                {
                    ro.ErrorStatus = (int)ErrorTrendlogs.WebViewServiceException;
                    ro.ErrorMessage = e.Message;
                    LegacyDataAccessor.InsertException(e);
                }
            }
            catch (Exception e)
            {
                ro.ErrorStatus = (int)ErrorTrendlogs.SiteSystemCommunicationError;
                ro.ErrorMessage = "Unknown error: " + e.Message;
                LegacyDataAccessor.InsertException(e);
            }

            return ro;
        }

        /// <summary>
        /// Single-trend STL counterpart of LoadSpecificMTL. It reads "{device}STLS", reports one
        /// allowed point and adds the increment plus archive status and sample times from the
        /// archive console.
        /// </summary>
        private ResponseObject LoadSpecificSTL(string mne, int systemId)
        {
            ResponseObject ro = new ResponseObject();
            try
            {
                string[] outData = new string[3] { string.Empty, string.Empty, string.Empty };
                Match m = Regex.Match(mne, @"(\d+)(\D*)");
                uint device = (uint)(m.Groups.Count > 1 && !string.IsNullOrEmpty(m.Groups[1].Value) ? Convert.ToUInt32(m.Groups[1].Value) : 0);
                int sqlSite = LegacyDataAccessor.GetSiteIdBySystem(systemId);

                try
                {
                    // Instantiate Webview
                    RCWebviewServiceLib.Webview webview = new RCWebviewServiceLib.Webview();

                    // Read initial data
                    string stlInst = string.Format("{0}STLS", device);
                    // As with MTLs, the collection name comes from the device digits, so mne only
                    // selects the entry inside it.
                    RCWebviewServiceLib.BACnetSTLs stls = webview.GetBACnetSTLs(systemId, stlInst, string.Empty);

                    if (stls.IsGood)
                    {
                        // Set meta
                        ro.ResponseData = new JObject { ["initialLoad"] = stls.FirstLoad, ["worksheetState"] = (int)stls.State };

                        // Get values
                        ro.ErrorStatus = (int)ErrorTrendlogs.SuccessfulRequest;
                        ro.ErrorMessage = "Success";

                        // Get the particular trendlog
                        RCWebviewServiceLib.STLCollection obs = stls.Trendlogs;
                        int count = obs.Count;

                        if (count > 0)
                        {
                            // Do it
                            for (int i = 1; i <= count; i++)
                            {
                                // Pull data
                                RCWebviewServiceLib.BACnetSTL stl = obs[i];
                                string mnemonic = stl.Mne;

                                // If this is the trend we're looking for...
                                if (mne.Equals(mnemonic, StringComparison.OrdinalIgnoreCase))
                                {
                                    var descAccess = new DescriptorsAccess(systemId);
                                    // An STL takes one point, so maxPoints is 1 here against
                                    // MaxPoints for an MTL.
                                    ro.ResponseData["maxPoints"] = 1;
                                    JObject trend = new JObject();
                                    ro.ResponseData["trend"] = trend;
                                    trend["mne"] = stl.Mne;
                                    trend["name"] = stl.Name;
                                    string name = stl.Name;
                                    if (stls.FirstLoad)
                                    {
                                        name = name.UTF8ToUnicode();
                                        descAccess.AddDescriptor(stl.Mne, name, true);
                                    }

                                    // Setup the Archive Console reference
                                    RCArchiveAJAX arcon = new RCArchiveAJAX(this.exceptionLogger, sqlSite, systemId);

                                    // Get the Trendlog
                                    TrendInfo atrend = arcon.GetTrendInfo(stl.Mne, "1");

                                    // If there is no Trendlog, move along, this is an empty Trendlog
                                    trend["archived"] = atrend.Exists ? true : false;

                                    // Check for points
                                    JArray pointList = new JArray();
                                    trend["points"] = pointList;
                                    RCWebviewServiceLib.BACnetObjectCollection obp = stl.Points;

                                    for (int c = 1; c <= obp.Count; c++)
                                    {
                                        RCWebviewServiceLib.BACnetObject point = obp[c];
                                        JObject newPoint = new JObject { ["mne"] = point.Mne, ["name"] = descAccess.GetDescriptor(point.Mne) };
                                        pointList.Add(newPoint);
                                    }

                                    trend["enable"] = stl.Enable;
                                    trend["logtype"] = stl.LogType;
                                    // The increment is rounded to two decimals for display, so
                                    // 1.2345 is sent as 1.23.
                                    trend["increment"] = Math.Round(stl.Increment, 2);
                                    trend["interval"] = stl.Interval;
                                    trend["length"] = stl.Length;
                                    trend["description"] = stl.Description;
                                    JObject adv = new JObject { ["start"] = this.CreateDateObject(stl.StartDate, stl.StartTime, true), ["end"] = this.CreateDateObject(stl.EndDate, stl.EndTime, false), ["stopWhenFull"] = stl.StopWhenFull, ["clearLogData"] = false };
                                    trend["advanced"] = adv;

                                    // Archive data
                                    if (atrend.Exists)
                                    {
                                        // atrend comes from GetTrendInfo with the trend's mnemonic
                                        // and "1"; when it exists, its first and last samples go
                                        // through the DateTime overload and so use a zero-based
                                        // month.
                                        trend["firstSample"] = this.CreateDateObject(atrend.FirstSample);
                                        trend["lastSample"] = this.CreateDateObject(atrend.LastSample);
                                    }
                                    else
                                    {
                                        trend["firstSample"] = null;
                                        trend["lastSample"] = null;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        ro.ErrorStatus = (int)ErrorTrendlogs.SiteSystemCommunicationError;
                        ro.ErrorMessage = stls.ErrorCodes;
                    }
                }
                catch (Exception e)
                {
                    ro.ErrorStatus = (int)ErrorTrendlogs.WebViewServiceException;
                    ro.ErrorMessage = e.Message;
                    LegacyDataAccessor.InsertException(e);
                }
            }
            catch (Exception e)
            {
                ro.ErrorStatus = (int)ErrorTrendlogs.SiteSystemCommunicationError;
                ro.ErrorMessage = "Unknown error: " + e.Message;
                LegacyDataAccessor.InsertException(e);
            }

            return ro;
        }

        /// <summary>
        /// STL worksheet counterpart of LoadMTL, with the same response fields and error handling.
        /// It emits one point column gated on the trigger-object property, three log-type choices,
        /// an increment column, and advanced display set from property support alone.
        /// </summary>
        private ResponseObject LoadSTL(string mne, int systemId, bool forceReload = false)
        {
            ResponseObject ro = new ResponseObject();
            try
            {
                string[] outData = new string[3] { string.Empty, string.Empty, string.Empty };
                Match m = Regex.Match(mne, @"(\d+)(\D*)");
                uint device = (uint)(m.Groups.Count > 1 && !string.IsNullOrEmpty(m.Groups[1].Value) ? Convert.ToUInt32(m.Groups[1].Value) : 0);
                int sqlSite = LegacyDataAccessor.GetSiteIdBySystem(systemId);

                try
                {
                    // Instantiate Webview
                    RCWebviewServiceLib.Webview webview = new RCWebviewServiceLib.Webview();

                    // Read initial data
                    RCWebviewServiceLib.BACnetSTLs stls = null;
                    if (forceReload)
                    {
                        stls = webview.GetBACnetSTLsSynchronously(systemId, mne, string.Empty, true);
                    }
                    else
                    {
                        stls = webview.GetBACnetSTLs(systemId, mne, string.Empty);
                    }

                    if (stls.IsGood)
                    {
                        var descAccess = new DescriptorsAccess(systemId);
                        int deviceType = stls.DeviceType;

                        // Create the worksheet JSON
                        JObject meta = new JObject { ["mne"] = mne, ["max"] = stls.MaxObjects, ["deviceName"] = GeneralDBAccessor.GetDeviceName(systemId, (int)device) };
                        JArray col = new JArray();
                        meta["columns"] = col;
                        JObject newCol = new JObject { ["type"] = "text", ["id"] = "name", ["width"] = MaxNameWidth, ["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.NAME) ? DisplayEditable : DisplayReadOnly };
                        col.Add(newCol);

                        // A single "point1" column, unlike the eight columns an MTL worksheet
                        // gets.
                        newCol = new JObject { ["type"] = "point", ["id"] = "point1", ["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.Data_Transfers.BACnetSTLPropertyEnum.PROP_TRIGOBJ) ? DisplayEditable : DisplayReadOnly };
                        col.Add(newCol);

                        newCol = new JObject { ["type"] = "bool", ["id"] = "enable", ["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.Data_Transfers.BACnetSTLPropertyEnum.PROP_TRIGGER) ? DisplayEditable : DisplayReadOnly };
                        JArray values = new JArray { "No", "Yes" };
                        newCol["values"] = values;
                        col.Add(newCol);

                        newCol = new JObject { ["type"] = "multistate", ["id"] = "logtype", ["width"] = MaxIntervalWidth, ["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.LOG_TYPE) ? DisplayEditable : DisplayReadOnly };
                        // Log type values are indexed in this order, so the STL list has a middle
                        // "Cov" choice that the MTL list lacks.
                        values = new JArray { "Polled", "Cov", "Triggered" };
                        newCol["values"] = values;
                        col.Add(newCol);

                        newCol = new JObject { ["type"] = "number", ["id"] = "increment", ["width"] = MaxIntervalWidth, ["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.Data_Transfers.BACnetSTLPropertyEnum.PROP_GETINCR) ? DisplayEditable : DisplayReadOnly };
                        col.Add(newCol);

                        newCol = new JObject { ["type"] = "HourMinSec", ["id"] = "interval", ["width"] = MaxIntervalWidth, ["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.LOG_INTERVAL) ? DisplayEditable : DisplayReadOnly };
                        col.Add(newCol);

                        // The display set in this initializer is replaced by the device-type
                        // switch below; for non-23/34 devices the result is the same value.
                        newCol = new JObject { ["type"] = "number", ["id"] = "length", ["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.BUFFER_SIZE) ? DisplayEditable : DisplayReadOnly };
                        switch (deviceType)
                        {
                            case 34: // LCM
                            case 23: // FEC
                                newCol["display"] = DisplayInvisible;
                                break;
                            default: // PC
                                newCol["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.BUFFER_SIZE) ? DisplayEditable : DisplayReadOnly;
                                break;
                        }

                        col.Add(newCol);

                        newCol = new JObject { ["type"] = "text", ["id"] = "description", ["width"] = MaxDescriptionWidth, ["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.DESCRIPTION) ? DisplayEditable : DisplayReadOnly };
                        switch (deviceType)
                        {
                            case 34: // LCM
                            case 23: // FEC
                                newCol["display"] = DisplayInvisible;
                                break;
                            default: // PC
                                newCol["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.DESCRIPTION) ? DisplayEditable : DisplayReadOnly;
                                break;
                        }

                        col.Add(newCol);

                        // Add advanced object
                        newCol = new JObject { ["type"] = "object", ["id"] = "advanced" };
                        // The advanced column is editable when any of the three advanced
                        // properties is supported; on device types 23 and 34 its start and end
                        // parts are still hidden.
                        bool advancedSupported = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.START_TIME) || stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.STOP_TIME) || stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.STOP_WHEN_FULL_AND_ENABLED);
                        newCol["display"] = advancedSupported ? DisplayEditable : DisplayReadOnly;

                        // Make the pieces
                        JObject likeObj = new JObject();
                        JObject pieceOne = new JObject { ["date"] = "date", ["time"] = "time", ["always"] = "boolean" };
                        switch (deviceType)
                        {
                            case 34: // LCM
                            case 23: // FEC
                                pieceOne["display"] = DisplayInvisible;
                                break;
                            default: // PC
                                pieceOne["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.START_TIME) ? DisplayEditable : DisplayReadOnly;
                                break;
                        }

                        likeObj["start"] = pieceOne;

                        JObject pieceTwo = new JObject { ["date"] = "date", ["time"] = "time", ["never"] = "boolean" };
                        switch (deviceType)
                        {
                            case 34: // LCM
                            case 23: // FEC
                                pieceTwo["display"] = DisplayInvisible;
                                break;
                            default: // PC
                                pieceTwo["display"] = stls.IsPropSupported((int)RCWebViewDBLibrary.Database_Accessors.LegacyDB.ObjectPropertiesFlags.STOP_TIME) ? DisplayEditable : DisplayReadOnly;
                                break;
                        }

                        likeObj["end"] = pieceTwo;

                        likeObj["stopWhenFull"] = "boolean";

                        newCol["object"] = likeObj;

                        col.Add(newCol);

                        // Write in archived items
                        bool isArchiveEnabled = LegacyDataAccessor.IsArchiveEnabled(systemId);
                        newCol = new JObject { ["type"] = "dateTime", ["id"] = "firstSample", ["display"] = isArchiveEnabled ? DisplayReadOnly : DisplayInvisible };
                        col.Add(newCol);
                        newCol = new JObject { ["type"] = "dateTime", ["id"] = "lastSample", ["display"] = isArchiveEnabled ? DisplayReadOnly : DisplayInvisible };
                        col.Add(newCol);

                        // Do the data create
                        var skips = new ConcurrentBag<TrendlogEntry>();
                        RCWebviewServiceLib.STLCollection obs = stls.Trendlogs;
                        int count = obs.Count;
                        for (int i = 1; i <= count; i++)
                        {
                            RCWebviewServiceLib.BACnetSTL ait = obs[i];
                            string mnemonic = ait.Mne;
                            string name = ait.Name;
                            name = name.UTF8ToUnicode();
                            if (stls.FirstLoad)
                            {
                                // As in LoadMTL, first-load descriptor writes are started on
                                // unawaited background tasks.
                                Task.Factory.StartNew(() => descAccess.AddDescriptor(mnemonic, name, true));
                            }

                            var tempTl = new TrendlogEntry(ait) { Instance = this.GetInstanceFromMnemonic(mnemonic) };
                            RCWebviewServiceLib.BACnetObjectCollection obp = ait.Points;
                            int cntp = obp.Count;
                            TrendlogPoint[] cs = new TrendlogPoint[cntp];
                            for (int c = 1; c <= cntp; c++)
                            {
                                RCWebviewServiceLib.BACnetObject wet = obp[c];
                                cs[c - 1] =
                                    new TrendlogPoint
                                    {
                                        Mnemonic = wet.Mne,
                                        Name = descAccess.GetDescriptor(wet.Mne)
                                    };
                            }

                            tempTl.Points = cs;

                            tempTl.Advanced =
                                new AdvancedTrendlogProperties
                                {
                                    Start = this.CreateDateObject(ait.StartDate, ait.StartTime, true),
                                    End = this.CreateDateObject(ait.EndDate, ait.EndTime, false),
                                    StopWhenFull = ait.StopWhenFull,
                                    ClearLogData = false
                                };

                            // Get archive status
                            RCArchiveAJAX arm = new RCArchiveAJAX(this.exceptionLogger, sqlSite, systemId);
                            Dictionary<string, DateTime> ts = arm.GetFirstAndLastSampleTime(tempTl.Mnemonic);
                            tempTl.Archived = ts == null ? false : true;
                            if (tempTl.Archived)
                            {
                                tempTl.FirstSample = ts.ContainsKey("first") ? this.CreateDateObject(ts["first"]) : null;
                                tempTl.LastSample = ts.ContainsKey("last") ? this.CreateDateObject(ts["last"]) : null;
                            }
                            else
                            {
                                tempTl.FirstSample = null;
                                tempTl.LastSample = null;
                            }

                            skips.Add(tempTl);
                        }

                        meta["data"] = this.BuildSkips(skips);

                        // Calculate the DB percentage
                        uint highSize = 0;
                        double highPer = 0;
                        uint lowSize = 0;
                        double lowPer = 0;
                        if (stls.DBMemTotal > 0)
                        {
                            // Same headroom arithmetic as LoadMTL, with zero totals giving 0 bytes
                            // and 0 percent.
                            highSize = stls.DBMemTotal - stls.DBMemUsed;
                            highPer = ((double)highSize / (double)stls.DBMemTotal) * 100.0;
                        }

                        ro.ResponseData = meta;
                        ro.ResponseData["dbBytesRemaining"] = highSize;
                        ro.ResponseData["dbPercentRemaining"] = Math.Round(highPer, 0);

                        // Calculate the NVRAM percentage
                        if (stls.NVMemTotal > 0)
                        {
                            lowSize = stls.NVMemTotal - stls.NVMemUsed;
                            lowPer = ((double)lowSize / (double)stls.NVMemTotal) * 100.0;
                        }

                        ro.ResponseData["nvBytesRemaining"] = lowSize;
                        ro.ResponseData["nvPercentRemaining"] = Math.Round(lowPer, 0);

                        ro.ResponseData["initialLoad"] = stls.FirstLoad;
                        ro.ResponseData["worksheetState"] = (int)stls.State;

                        // Get values
                        ro.ErrorStatus = (int)ErrorTrendlogs.SuccessfulRequest;
                        ro.ErrorMessage = "Success";
                    }
                    else
                    {
                        ro.ErrorStatus = (int)ErrorTrendlogs.SiteSystemCommunicationError;
                        ro.ErrorMessage = stls.ErrorCodes;
                    }
                }
                catch (Exception e)
                {
                    ro.ErrorStatus = (int)ErrorTrendlogs.WebViewServiceException;
                    ro.ErrorMessage = e.Message;
                    LegacyDataAccessor.InsertException(e);
                }
            }
            catch (Exception e)
            {
                ro.ErrorStatus = (int)ErrorTrendlogs.SiteSystemCommunicationError;
                ro.ErrorMessage = "Unknown error: " + e.Message;
                LegacyDataAccessor.InsertException(e);
            }

            return ro;
        }

        /// <summary>
        /// Dispatches a read by the kind found in mne and by specificTrend, passing forceReload
        /// only to the worksheet loaders. Mnemonics with neither kind return UnknownObject with no
        /// message.
        /// </summary>
        private ResponseObject LoadTrendlogs(string mne, int systemId, bool specificTrend, bool forceReload = false)
        {
            ResponseObject ro = new ResponseObject();

            try
            {
                const string mtlRegex = "(MTL)";
                const string stlRegex = "(STL)";
                // The test is a case-insensitive substring search with MTL first, matching the
                // rule used by AddTrendlog and UpdateTrendlogs.
                if (Regex.IsMatch(mne.ToUpper(), mtlRegex))
                {
                    if (specificTrend)
                    {
                        ro = this.LoadSpecificMTL(mne, systemId);
                    }
                    else
                    {
                        ro = this.LoadMTL(mne, systemId, forceReload);
                    }
                }
                else if (Regex.IsMatch(mne.ToUpper(), stlRegex))
                {
                    if (specificTrend)
                    {
                        ro = this.LoadSpecificSTL(mne, systemId);
                    }
                    else
                    {
                        ro = this.LoadSTL(mne, systemId, forceReload);
                    }
                }
                else
                {
                    // Unsupported
                    ro.ErrorStatus = (int)ErrorTrendlogs.UnknownObject;
                }
            }
            catch (Exception e)
            {
                // Covers failures before dispatch, such as a null mne making ToUpper throw; the
                // loaders catch their own exceptions.
                ro.ErrorStatus = (int)ErrorTrendlogs.SiteSystemCommunicationError;
                ro.ErrorMessage = "Unknown error: " + e.Message;
                LegacyDataAccessor.InsertException(e);
            }

            return ro;
        }
    }
}
