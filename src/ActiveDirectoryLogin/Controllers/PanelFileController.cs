/*
 * Serves the JSON endpoints for backing up and restoring a system's panel files (.pan) and for
 * reading and saving its automatic network backup settings. A backup or restore request builds one
 * target path per device inside the system's panel file folder. It hands that list to
 * PanelFileUtilites.PerformOperation under a new GUID process id and returns the id.
 * GetBackupStatus and GetRestoreStatus take that id back to report progress, or to cancel when
 * abort is set. Each action writes its JObject as UTF-8 bytes into a FileStreamResult typed
 * application/json, and failures are reported through errStatus and errMSG fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Torrinor.BusinessDomains.Systems;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.MvcInfrastructure;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging;
using Torrinor.WebView.Core.Legacy.PanelFile;
using Torrinor.WebView.Core.Legacy.SystemTree;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// A read-only session keeps ASP.NET from serializing concurrent requests of one session, so
    /// status polls can run while other requests are in flight.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class PanelFileController : BaseController
    {
        /// <summary>
        /// Used only by GetOperationStatus to load the job configuration that the status query
        /// needs.
        /// </summary>
        private readonly Torrinor.BusinessDomains.Systems.ISystemJobConfigurationFactory systemJobConfigurationFactory;

        /// <summary>
        /// A list of panel file's compatibility types that currently cannot be restored properly and
        /// 
        /// should not be shown in the site
        /// </summary>
        private readonly List<PanelFileCompatibilityTypes> restrictedPanelFileTypes = new List<PanelFileCompatibilityTypes>()
        {
            PanelFileCompatibilityTypes.CBUS,
            PanelFileCompatibilityTypes.GE_6200
        };

        /// <summary>
        /// The factory arrives through the constructor, so the controller cannot be built without
        /// one.
        /// </summary>
        public PanelFileController(ISystemJobConfigurationFactory systemJobConfigurationFactory) : base()
        {
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
        }

        [HttpGet]
        public ActionResult GetAutoNetworkBackupPreferences(int systemId)
        {
            ActionResult ret = new EmptyResult();
            var jo = new JObject();
            try
            {
                Models.PanelFile.SystemAutoNetworkBackupPreferences prefs = null;
                int errStatus = 200;
                string errMSG = "Success";
                var pref = GeneralDBAccessor.GetAutoNetworkBackupPreferences(systemId);
                // A system with no stored preferences is not an error: the response still carries
                // status 200, with autoNetworkBackupPreferences set to null.
                if (pref != null)
                {
                    prefs = new Models.PanelFile.SystemAutoNetworkBackupPreferences(pref);
                    jo["autoNetworkBackupPreferences"] = JObject.FromObject(prefs);
                    jo["errMSG"] = errMSG;
                    jo["errStatus"] = errStatus;
                }
                else
                {
                    jo["autoNetworkBackupPreferences"] = null;
                    jo["errMSG"] = errMSG;
                    jo["errStatus"] = errStatus;
                }
            }
            catch (Exception ex)
            {
                jo["autoNetworkBackupPreferences"] = null;
                jo["errMSG"] = $"Unexpected Error: {ex.Message}";
                // A thrown exception is reported as status 504 with its message, and it is logged
                // through LegacyDataAccessor.
                jo["errStatus"] = 504;
                LegacyDataAccessor.InsertException(ex);
            }
            var byteArray = Encoding.UTF8.GetBytes(jo.ToString());
            ret = new FileStreamResult(new MemoryStream(byteArray), "application/json");
            return ret;
        }

        public ActionResult GetBackupStatus(int systemId, int userId, string processId, bool abort = false, bool removeOpOnCompletion = true)
        {
            return GetOperationStatus(systemId, userId, processId, "backup", abort, true, removeOpOnCompletion);
        }

        [HttpGet]
        public ActionResult GetLastLoggedResult(int systemId)
        {
            ActionResult ret = new EmptyResult();
            var jo = new JObject();
            try
            {
                // The stored result is returned exactly as saved, so it must already be a JSON
                // object; if parsing throws, jo is still the empty object created above and
                // receives the error fields.
                jo = JObject.Parse(GeneralDBAccessor.GetLastLoggedResult(systemId));
            }
            catch (Exception ex)
            {
                jo["results"] = null;
                jo["errMSG"] = $"Unexpected Error: {ex.Message}";
                jo["errStatus"] = 504;
                LegacyDataAccessor.InsertException(ex);
            }
            var byteArray = Encoding.UTF8.GetBytes(jo.ToString());
            ret = new FileStreamResult(new MemoryStream(byteArray), "application/json");
            return ret;
        }

        [HttpGet]
        public ActionResult GetPanelFiles(int systemId)
        {
            ActionResult ret = new EmptyResult();
            var jo = new JObject();
            try
            {
                var panelFiles = new ConcurrentBag<Models.PanelFile.PanelFileCls>();
                // Metadata for each file is loaded in parallel, so the results go into a
                // ConcurrentBag, and the array order need not match the directory listing.
                Parallel.ForEach(GetPanelFilePathsForSystem(systemId), (path) =>
                {
                    var pf = new Models.PanelFile.PanelFileCls(new FileInfo(path), systemId);
                    pf.LoadMetaData();
                    // Files whose compatibility type is in restrictedPanelFileTypes are dropped
                    // after their metadata is read.
                    if (!this.restrictedPanelFileTypes.Contains(pf.CompatibilityType))
                    {
                        panelFiles.Add(pf);
                    }
                });
                var lastSavedPanelFiles = GeneralDBAccessor.GetSystemsLastSavedPanelFileList(systemId).Select(x => new SystemLastSavedPanelFile(x)).ToList();
                jo = new JObject { { "panelFiles", JArray.FromObject(panelFiles) } };
                // This is true whenever the database returns any non-null value for the system,
                // whether or not that value would parse.
                jo["systemHasLoggedResult"] = GeneralDBAccessor.GetLastLoggedResult(systemId) != null;
                jo["lastSavedPanelFile"] = JArray.FromObject(lastSavedPanelFiles);
                jo["errStatus"] = 200;
                jo["errMSG"] = "Success!";
            }
            catch (Exception e)
            {
                // Any failure replaces the whole response with only the error fields, so no
                // partial file list is returned.
                jo = new JObject { { "errStatus", 504 }, { "errMSG", $"Unexpected error: {e.Message}" }};
                GeneralDBAccessor.InsertException(e);
            }
            var byteArray = Encoding.UTF8.GetBytes(jo.ToString());
            ret = new FileStreamResult(new MemoryStream(byteArray), "application/json");
            return ret;
        }

        public ActionResult GetRestoreStatus(int systemId, int userId, string processId, bool abort = false, bool removeOpOnCompletion = true)
        {
            return GetOperationStatus(systemId, userId, processId, "restore", abort, true, removeOpOnCompletion);
        }

        [HttpPut]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.PanelFileBackup)]
        public ActionResult InitializeBackup(int userId, int systemId, bool needsBundling, int[] devices, string filePrefix = "", string filename = "", string encryptedPassword = "")
        {
            JObject jo;
            var processId = Guid.NewGuid().ToString();
            var directory = GetPanelFileDirectoryForSystem(systemId);

            var files = new List<PanelFileResult.PanelFileStorage>();
            // With several devices, each file is named prefix plus device number; for example,
            // prefix "Site_" with devices [3, 7] gives Site_3.pan and Site_7.pan, and filename is
            // ignored.
            if (devices.Length > 1)
            {
                foreach (var d in devices)
                {
                    files.Add(new PanelFileResult.PanelFileStorage()
                    {
                        Filename = directory + "\\" + GetPanelFileName(filePrefix + d.ToString() + ".pan"),
                        Device = d
                    });
                }
            }
            else
            {
                // With one device, an explicit filename wins and the prefix is not used; otherwise
                // the name is prefix plus device number. An empty devices array throws
                // IndexOutOfRangeException here, and this action does not catch it.
                var filenameWithDevice = string.IsNullOrWhiteSpace(filename) ? (filePrefix + devices[0].ToString() + ".pan") : (filename + ".pan");
                files.Add(new PanelFileResult.PanelFileStorage() { Filename = directory + "\\" + GetPanelFileName(filenameWithDevice), Device = devices[0] });
            }

            // The overwrite check applies only when bundling is off and the user lacks overwrite
            // permission; in that case, if any target path already exists, nothing is started and
            // status 515 is returned.
            if (!needsBundling && !UserPermissions.PanFileOverwritePermissions() && BackupWillOverwrite(files, systemId))
            {
                jo = new JObject { { "errStatus", 515 }, { "errMSG", "Insufficient privileges to overwrite files." } };
            }
            else
            {
                var decryptedString = string.Empty;
                if (!String.IsNullOrEmpty(encryptedPassword))
                {
                    decryptedString = GetDecryptedPassword(encryptedPassword);
                }

                var pfUtilities = new PanelFileUtilites();
                // The call is given the process id that is returned below, and that id is what
                // GetBackupStatus later uses to find this operation.
                pfUtilities.PerformOperation(systemId, files, processId, needsBundling, true, String.Empty, decryptedString);

                jo = new JObject { { "processId", processId }, { "errStatus", 200 }, { "errMSG", "Success!" }};
            }
            // The type field is added on both the success path and the refusal path.
            jo["type"] = "backup";
            var byteArray = Encoding.UTF8.GetBytes(jo.ToString());
            return new FileStreamResult(new MemoryStream(byteArray), "application/json");
        }

        [HttpPut]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.PanelFileRestore)]
        public ActionResult InitializeRestore(int userId, int systemId, int[] devices, string filename = "", string encryptedPassword = "", string changeReason = "")
        {
            JObject jo;
            var processId = Guid.NewGuid().ToString();
            var directory = GetPanelFileDirectoryForSystem(systemId);

            var files = new List<PanelFileResult.PanelFileStorage>();
            if (devices.Length > 1)
            {
                foreach (var d in devices)
                {
                    var restoreDevice = new SystemLastSavedPanelFile(systemId, d);
                    // In the multi-device case, each device restores from its last saved file
                    // name, or from its device number when none is recorded. For example, device 4
                    // with no saved name uses 4.pan.
                    var fileUsedForRestore = string.IsNullOrEmpty(restoreDevice.LastSavedFilename) ? d.ToString() : restoreDevice.LastSavedFilename;
                    fileUsedForRestore += ".pan";
                    files.Add(new PanelFileResult.PanelFileStorage() { Filename = Path.Combine(directory, GetPanelFileName(fileUsedForRestore)), Device = d });
                }
            }
            else
            {
                var restoreDevice = new SystemLastSavedPanelFile(systemId, devices[0]);
                // For a single device the order is: explicit filename, then the last saved name,
                // then the device number.
                var filenameWithDevice = string.IsNullOrWhiteSpace(filename) ? restoreDevice.LastSavedFilename : filename;
                if (string.IsNullOrEmpty(filenameWithDevice))
                    filenameWithDevice = devices[0].ToString();
                filenameWithDevice += ".pan";
                // GetPanelFileName throws if the chosen name contains directory parts, so a
                // restore cannot point outside the system's panel file folder.
                files.Add(new PanelFileResult.PanelFileStorage() { Filename = Path.Combine(directory, GetPanelFileName(filenameWithDevice)), Device = devices[0] });
            }

            var decryptedString = String.Empty;
            if (!String.IsNullOrEmpty(encryptedPassword))
            {
                decryptedString = GetDecryptedPassword(encryptedPassword);
            }
            var pfUtilities = new PanelFileUtilites();
            // Unlike backup, restore does no overwrite check. It passes false for both flags that
            // backup sets from needsBundling and to true, and it forwards the change reason.
            pfUtilities.PerformOperation(systemId, files, processId, false, false, changeReason, decryptedString);

            jo = new JObject { { "processId", processId }, { "errStatus", 200 }, { "errMSG", "Success!" }};
            jo["type"] = "restore";
            var byteArray = Encoding.UTF8.GetBytes(jo.ToString());
            return new FileStreamResult(new MemoryStream(byteArray), "application/json");
        }

        [HttpPut]
        [SiteSystemAccessFilter]
        [UserPermissionAuthorize(AllPermissions.PanelFileBackup)]
        public ActionResult SetAutoNetworkBackupPreferences(int userId, int systemId, string autoNetworkBackupPreferences)
        {
            var jo = new JObject();
            var errStatus = 200;
            var errMsg = string.Empty;

            // The body arrives as a JSON string and is bound to the preferences model here; the
            // model's own method saves it and sets the status and message that are sent back.
            var autoPref = JsonConvert.DeserializeObject<Models.PanelFile.SystemAutoNetworkBackupPreferences>(autoNetworkBackupPreferences);
            autoPref.SetAutoNetworkBackupPreferences(systemId, out errStatus, out errMsg);

            jo["errMSG"] = errMsg;
            jo["errStatus"] = errStatus;
            var byteArray = Encoding.UTF8.GetBytes(jo.ToString());
            return new FileStreamResult(new MemoryStream(byteArray), "application/json");
        }

        private bool BackupWillOverwrite(List<PanelFileResult.PanelFileStorage> filenames, int systemId)
        {
            var overwritten = false;
            var panelFilePaths = GetPanelFilePathsForSystem(systemId);

            foreach (var file in filenames)
            {
                // Matching uses the full path, ignoring case, against the .pan files directly in
                // the system's folder; it stops at the first match.
                if (panelFilePaths.Contains(file.Filename, StringComparer.OrdinalIgnoreCase))
                {
                    overwritten = true;
                    break;
                }
            }

            return overwritten;
        }

        private ActionResult CancelTask(int systemId, string processId)
        {
            var rcWebView = new RCWebviewServiceLib.Webview();
            // This drops the operation from the service's list, and the response is status 511.
            rcWebView.RemovePanelFileOperation(systemId, processId);

            var jo = new JObject { { "errStatus", 511 }, { "errMSG", "Cancelled by user." } };
            var byteArray = Encoding.UTF8.GetBytes(jo.ToString());
            return new FileStreamResult(new MemoryStream(byteArray), "application/json");
        }

        private ActionResult GetOperationStatus(int systemId, int userId, string processId, string operation, bool abort = false, bool logStatus = true, bool removeOpOnCompletion = true)
        {
            ActionResult ret = new EmptyResult();
            try
            {
                var pfUtilities = new PanelFileUtilites();
                var systemConfiguration = systemJobConfigurationFactory.GetJobConfiguration(systemId);
                // The abort flag is passed to the status query as well, so the utility sees the
                // cancel request before CancelTask runs.
                var opResults = pfUtilities.GetPanelFileStatus(systemConfiguration, processId, operation, userId, abort, HttpContext.Request.UserHostAddress, logStatus, removeOpOnCompletion);

                if (abort)
                {
                    // When aborting, the status results are discarded and the caller receives only
                    // the cancellation reply.
                    ret = CancelTask(systemId, processId);
                }
                else
                {
                    var jObj = JObject.FromObject(opResults);

                    var byteArray = Encoding.UTF8.GetBytes(jObj.ToString());
                    ret = new FileStreamResult(new MemoryStream(byteArray), "application/json");
                }
            }
            catch (Exception ex)
            {
                LegacyDataAccessor.InsertException(ex);
                // On failure, the async status record and the service's operation entry are both
                // removed, so later polls with this id will not find a stale operation. The error
                // itself is reported as status 508.
                LegacyDataAccessor.DeleteAsyncStatus(processId, null);
                var rcWebView = new RCWebviewServiceLib.Webview();
                rcWebView.RemovePanelFileOperation(systemId, processId);
                var jo = new JObject { { "errStatus", 508 }, { "errMSG", "Unexpected error: " + ex.Message } };
                var byteArray = Encoding.UTF8.GetBytes(jo.ToString());
                ret = new FileStreamResult(new MemoryStream(byteArray), "application/json");
            }
            return ret;
        }

        private static string GetPanelFileName(string fileName)
        {
            // Path.GetFileName strips any directory part, so a name such as "sub\x.pan" yields
            // "x.pan", which differs from the input and is rejected; null or empty names are
            // rejected too.
            if (string.IsNullOrEmpty(fileName) || Path.GetFileName(fileName) != fileName)
            {
                throw new ArgumentException("Invalid panel file name.", nameof(fileName));
            }
            return fileName;
        }

        private string GetPanelFileDirectoryForSystem(int systemId)
        {
            // The panel file folder is the images path with every "\pic" replaced by "\pan"; for
            // example, C:\data\pic becomes C:\data\pan.
            return GeneralDBAccessor.GetSystem(systemId).ImagesPath.Replace(@"\pic", @"\pan");
        }

        private string[] GetPanelFilePathsForSystem(int systemId)
        {
            // The search takes only the top level of the folder and only files with the .pan
            // extension.
            return Directory.GetFiles(GetPanelFileDirectoryForSystem(systemId) ?? "", "*.pan", SearchOption.TopDirectoryOnly);
        }
    }
}
