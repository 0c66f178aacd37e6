/*
 * Serves the admin area's endpoints: a device-name lookup, a JSON file browser, the admin page
 * itself, background database connection tests and certificate uploads. Connection tests use a
 * start-then-poll protocol. TestConnect records an async status row under a new process id, starts
 * a thread-pool task per test, and returns at once. TestConnectStatus is then polled with that id
 * until every task has stored a final result. Certificate uploads are routed through a static
 * table that maps each certificate type to a handler returning a JSON object with an error code, a
 * message and, on success, the certificate's expiry, thumbprint and file name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using ActiveDirectoryLogin.Models;
using ActiveDirectoryLogin.Properties;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Utilities;
using Torrinor.BusinessDomains.Systems;
using Torrinor.MvcInfrastructure;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.Async;
using LegacyDataAccessor = Torrinor.WebView.Core.Legacy.LegacyDataAccessor;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// Session is read-only for these actions; the connection test reads the login hash from it
    /// when the test starts.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class AdminController : BaseController
    {
        /// <summary>
        /// Used only by FileService, to turn a system id into that system's job directory.
        /// </summary>
        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;

        public AdminController(ISystemJobConfigurationFactory systemJobConfigurationFactory)
        {
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
        }

        [HttpGet]
        public ActionResult DeviceName(int systemId, int deviceNumber)
        {
            return new JSONResult(new { deviceName = GeneralDBAccessor.GetDeviceName(systemId, deviceNumber) });
        }

        [HttpGet]
        public ActionResult FileService(string path, String search, string id, string parent, int systemId = -1)
        {
            // When a system id is given, the caller's path is ignored and replaced by the job
            // directory with "bas" appended directly; the default of -1 keeps the caller's path.
            if (systemId != -1)
                path = systemJobConfigurationFactory.GetJobConfiguration(systemId).JobDirectory + "bas";

            FileService f = new FileService(path, search, id, parent, systemId);
            string jsonStr = f.Result;
            // FileService already yields serialized JSON text, so it is streamed as-is with a JSON
            // content type rather than wrapped in a JSONResult.
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(jsonStr)), "application/json");
        }

        public ActionResult Index()
        {
            var url = new AppUrl(HttpContext.Request);

            // The login URL is built from the site path and system id parsed out of the request
            // URL.
            if (!User.Identity.IsAuthenticated)
            {
                var loginUrl = RouteHelper.LoginUrlFromSiteSystem(url.SitePath, url.SystemId);
                return Redirect(loginUrl);
            }

            ActionResult result = null;

            try
            {
                // The view is served only at a path ending in "/". Otherwise the redirect goes to
                // the site path plus "/", not to the original path, so any extra segment after the
                // site path is dropped.
                if (!HttpContext.Request.CurrentExecutionFilePath.EndsWith("/"))
                {
                    string newUrl = url.SitePath + "/";
                    result = Redirect(newUrl);
                }
                else
                {
                    result = View();
                }
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex); //Log the exception and simply display a blank page
                result = new EmptyResult();
            }

            return result;
        }

        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult TestConnect(string testSettings)
        {
            // The GUID groups this request's status rows; the client passes it back to
            // TestConnectStatus to poll and to abort.
            string processID = System.Guid.NewGuid().ToString();
            var connectionTests = new List<CreateSystemSave> { new CreateSystemSave(testSettings) };
            // Each entry's TaskId is read afterwards and is the key under which TestConnection
            // stores its result through UpdateTestConnection.
            LegacyDataAccessor.CreateAsynStatus(ref connectionTests, processID, "");

            // The tasks are started but not awaited, so the request returns while the tests run in
            // the background. Calling TestConnectionTask here, on the request thread, is what lets
            // it read Session before each task starts.
            var tasks = connectionTests
               .Select(connectionData => TestConnectionTask(connectionData.DataToSave, processID, connectionData.TaskId))
               .ToArray();

            // Status 510 with "Test in progress" is the in-progress signal that TestConnectStatus
            // also uses.
            return new JSONResult(new { processID, status = 510, error = "Test in progress" });
        }

        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult TestConnectStatus(string processId = null, int abort = 0)
        {
            // Aborting only marks the status. A running TestConnection notices it at its next
            // ExceptionIfAsyncStatusAborted checkpoint and records status 511.
            if (abort == 1)
            {
                LegacyDataAccessor.AbortAsyncStatus(processId);
            }

            List<TestConnectionResult> testConnResult = LegacyDataAccessor.GetTestConnectionTasks(processId);

            // A null task list is reported as a fault with status 504, after clearing whatever
            // status rows exist for the id.
            if(testConnResult == null)
            {
                LegacyDataAccessor.DeleteAsyncStatus(processId, null);
                return new JSONResult(new
                {
                    status = 504,
                    error = "Faulted",
                    processID = processId
                });
            }
            var taskCount = testConnResult.Count;
            var finishedCount = 0;
            var httpResponse = 200;
            var httpResultMessage = Resources.HttpResponseSuccess;
            
            // Any status other than 510 counts as finished and overwrites the reply, so with
            // several finished tasks the last one in list order wins. For example, [200, 502]
            // gives 502 with its error, and [200, 510] gives 1 of 2 finished, which becomes 510
            // below.
            foreach (var result in testConnResult)
            {
                if (result.Status != 510)
                {
                    finishedCount++;
                    httpResponse = result.Status;
                    httpResultMessage = result.Error;
                   
                }
            }

            // Status rows are deleted only once every task is finished. An empty list gives 0 of
            // 0, which also counts as done and reports 200 with the success message.
            if (finishedCount == taskCount)
            {
                LegacyDataAccessor.DeleteAsyncStatus(processId, null);
            }
            else
            {
                httpResponse = 510;
                httpResultMessage = "Test in progress";
            }

            return new JSONResult(new
            {
                status = httpResponse,
                error = httpResultMessage,
                processID = processId
            });
        }
        /// <summary>
        /// Bound from the certType request value; Client and Private map to the same handler.
        /// </summary>
        public enum CertificateTypeMap
        {
            Root,
            Client,
            Private,
            RemoteAccess
        }
        /// <summary>
        /// Dispatch table for UploadCert; an enum value without an entry here makes the dictionary
        /// indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<CertificateTypeMap, Func<string, HttpFileCollectionBase, JObject>> InstallCertMap = new Dictionary<CertificateTypeMap, Func<string, HttpFileCollectionBase, JObject>>
        {
            { CertificateTypeMap.Root, (widget, files) => InstallRootCert(widget, files) },
            { CertificateTypeMap.Client, (widget, files) => InstallClientCert(widget, files) },
            { CertificateTypeMap.Private, (widget, files) => InstallClientCert(widget, files) },
            { CertificateTypeMap.RemoteAccess, (widget, files) => UploadRemoteAccessCert(widget, files) }
        };
        [AcceptVerbs(HttpVerbs.Post)]
        [SiteSystemAccessFilter]
        public ActionResult UploadCert(CertificateTypeMap certType, string widget)
        {
            // The handlers read only the first uploaded file, and exceptions they throw are not
            // caught here.
            var data_str = InstallCertMap[certType](widget, this.Request.Files).ToString();
            return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(data_str)), "application/json");
        }


        /// <summary>
        /// Re-encodes the string's UTF-16 bytes as ASCII; characters outside ASCII become '?', so
        /// "é" yields the single byte for '?'.
        /// </summary>
        protected byte[] GetBytes(string str)
        {
            System.Text.Encoding Ascii = System.Text.Encoding.ASCII;
            System.Text.Encoding Unicode = System.Text.Encoding.Unicode;

            byte[] unicodeBytes = Unicode.GetBytes(str);
            return System.Text.Encoding.Convert(Unicode, Ascii, unicodeBytes);
        }

        /// <summary>
        /// Returns code 512 with the "not supported" message for every call, without reading the
        /// widget or the files.
        /// </summary>
        private static JObject InstallClientCert(string widget, HttpFileCollectionBase files)
        {
            ErrorResponse errorResponse = new ErrorResponse();
            JObject uploadResponse = new JObject();
            errorResponse.ErrorCode = 512;
            errorResponse.ErrorMessage = "Client Certs are not currently supported";
            return JObject.FromObject(errorResponse);
        }

        /// <summary>
        /// Reads the first file into memory, parses it as a certificate, names it after the
        /// uploaded file, and installs it into the local machine's personal store. A file that does
        /// not parse as a certificate throws from the constructor before anything is installed.
        /// </summary>
        private static JObject InstallRootCert(string widget, HttpFileCollectionBase files)
        {
            ErrorResponse errorResponse = new ErrorResponse();
            JObject uploadResponse = new JObject();
            var file = files[0];
            byte[] certBytes = new byte[file.InputStream.Length];
            file.InputStream.Read(certBytes, 0, (int)file.InputStream.Length);
            X509Certificate2 cert;
            cert = new X509Certificate2(certBytes);
            cert.FriendlyName = file.FileName;
            CertificateUtilities.InstallCertificate(cert, StoreName.My, StoreLocation.LocalMachine);
            errorResponse.ErrorCode = (int)HttpStatusCode.OK;
            errorResponse.ErrorMessage = "Success!";
            uploadResponse = JObject.FromObject(errorResponse);
            uploadResponse["expiryDate"] = cert.NotAfter.ToString("G", Models.RCArchive.MyCultureInfo.Get()).Trim();
            uploadResponse["certThumbprint"] = cert.Thumbprint;
            uploadResponse["certFilename"] = file.FileName;
            return uploadResponse;
        }

        /// <summary>
        /// Stores the certificate as a file in the shared application-data certs folder instead of
        /// installing it into a certificate store.
        /// </summary>
        private static JObject UploadRemoteAccessCert(string widget, HttpFileCollectionBase files)
        {
            ErrorResponse errorResponse = new ErrorResponse();
            JObject uploadResponse = new JObject();
            var certPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Vendor\\RC-WebView\\certs");
            var file = files[0];

            byte[] certBytes = new byte[file.InputStream.Length];
            // GetFileName drops any directory part, so "..\\x.cer" becomes "x.cer". The folder
            // check then rejects anything still resolving outside the folder, or to the folder
            // itself (such as an empty name), with a 400 reply.
            var fileName = Path.GetFileName(file.FileName);
            var path = Path.Combine(certPath, fileName);
            if (!IsPathInsideFolder(certPath, path))
            {
                errorResponse.ErrorCode = (int)HttpStatusCode.BadRequest;
                errorResponse.ErrorMessage = "Invalid certificate file name.";
                return JObject.FromObject(errorResponse);
            }

            file.InputStream.Read(certBytes, 0, (int)file.InputStream.Length);
            X509Certificate2 cert;
            cert = new X509Certificate2(certBytes);
            cert.FriendlyName = fileName;

            // If the name is taken and the thumbprint matches, nothing is written but success is
            // still returned. If the thumbprint differs, the new file is saved beside it with "
            // (ID <guid>)" appended after the extension, and the friendly name returned as
            // certFilename gets the same suffix.
            if (System.IO.File.Exists(path))
            {
                X509Certificate2 existingCert;
                existingCert = new X509Certificate2(System.IO.File.ReadAllBytes(path));
                if(!existingCert.Thumbprint.Equals(cert.Thumbprint))
                {
                    Guid uid = Guid.NewGuid();
                    String uidStr = " (ID " + uid.ToString() + ")";
                    cert.FriendlyName += uidStr;
                    System.IO.File.WriteAllBytes(Path.Combine(path + uidStr), certBytes);
                }
            }
            else
            {
                System.IO.File.WriteAllBytes(path, certBytes);
            }
            errorResponse.ErrorCode = (int)HttpStatusCode.OK;
            errorResponse.ErrorMessage = "Success!";
            uploadResponse = JObject.FromObject(errorResponse);
            uploadResponse["expiryDate"] = cert.NotAfter.ToString("G", Models.RCArchive.MyCultureInfo.Get()).Trim();
            uploadResponse["certThumbprint"] = cert.Thumbprint;
            uploadResponse["certFilename"] = cert.FriendlyName;

            return uploadResponse;
        }

        private static bool IsPathInsideFolder(string folder, string path)
        {
            // Appending the separator stops a sibling such as "certs2" from passing as inside
            // "certs". The length check excludes the folder itself, and matching ignores case.
            var baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) && fullPath.Length > baseDir.Length;
        }

        /// <summary>
        /// True only when server, database and user all match the stored system; TestConnection
        /// uses this to decide whether the stored password may be reused.
        /// </summary>
        private bool AreArhiveSettingsUnchanged(Systems systemSettings, SqlConnectionStringBuilder connectionBuilder)
        {
            return systemSettings.ArchiveServerName == connectionBuilder.DataSource
                            && systemSettings.ArchiveName == connectionBuilder.InitialCatalog
                            && systemSettings.UnencryptedArchiveUser == connectionBuilder.UserID;
        }

        /// <summary>
        /// Null, empty or the fixed default string all count as using the default archive password.
        /// </summary>
        private bool IsSystemUsingDefaultArchivePassword(string configuredPassword)
        {
            return string.IsNullOrEmpty(configuredPassword) || configuredPassword == "<default-archive-password>";
        }

        /// <summary>
        /// Runs on a thread-pool task. It builds a connection string from the JSON body, tries to
        /// open it, maps the outcome to a status and message, and always stores the result under
        /// taskId before returning it.
        /// </summary>
        private TestConnectionResult TestConnection(string body, RSACryptoServiceProvider passwordDecrypter, string processId, int taskId)
        {
            var testResult = new TestConnectionResult
            {
                Error = "Connection success." // default message
            };

            try
            {
                // Abort checkpoints come before parsing, before the connection is created and
                // before it is opened; each throws when the process was aborted.
                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                var jobject = JObject.Parse(body);

                string pass = (string)jobject["pass"];
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = (string)jobject["serverName"];
                builder.InitialCatalog = HttpUtility.UrlDecode((string)jobject["dbName"]);
                builder.UserID = (string)jobject["username"];
                // An empty password stays empty and is resolved below; a non-empty one is
                // decrypted with the RSA provider taken from the session.
                builder.Password = pass.Length > 0 ? GetDecryptedPassword(passwordDecrypter, pass) : pass;

                // A missing or non-numeric systemId throws here and is reported by the outer catch
                // as 504.
                var systemId = (int)jobject["systemId"];
                Systems systemSettings = GeneralDBAccessor.GetSystem(systemId);
                // A blank password means "keep the saved one". The fixed default is used when the
                // system is on the default. The stored password is used only if server, database
                // and user are unchanged, so it is never sent to a different server.
                if (systemSettings != null
                    && string.IsNullOrEmpty(builder.Password))
                {
                    if (IsSystemUsingDefaultArchivePassword(systemSettings.UnencryptedArchiveUserPwd))
                    {
                        builder.Password = "<default-archive-password>";
                    } else if ( AreArhiveSettingsUnchanged(systemSettings, builder) )
                    {
                        builder.Password = systemSettings.UnencryptedArchiveUserPwd;
                    }
                }

                GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);

                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                {
                    GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
                    try
                    {
                        connection.Open();

                        testResult.Status = (int) HttpStatusCode.OK;
                        testResult.Error = "Connection success.";
                    }
                    catch (SqlException ex)
                    {
                        // The first SQL error number picks the reply, as the messages show: 4060
                        // is a database that cannot be opened (503), -1 is an unreachable server
                        // (502), and 18456 is a failed login (501). Anything else is 502 with the
                        // raw message.
                        if (ex.Errors.Count > 0)
                        {
                            if (ex.Errors[index: 0].Number == 4060)
                            {
                                testResult.Status = (int)HttpStatusCode.ServiceUnavailable;
                                testResult.Error = "Could not connect to database " + (string)jobject["dbName"];
                            }
                            else if (ex.Errors[index: 0].Number == -1)
                            {
                                testResult.Status = (int)HttpStatusCode.BadGateway;
                                testResult.Error = "Could not connect to server " + (string)jobject["serverName"];
                            }
                            else if (ex.Errors[index: 0].Number == 18456)
                            {
                                testResult.Status = (int)HttpStatusCode.NotImplemented;
                                testResult.Error = "Login failed for user " + (string)jobject["username"];
                            }
                            else
                            {
                                testResult.Status = (int)HttpStatusCode.BadGateway;
                                testResult.Error = ex.Message;
                            }
                        }
                        else
                        {
                            testResult.Status = (int)HttpStatusCode.BadGateway;
                            testResult.Error = ex.Message;
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including parse errors and aborts, lands here. An abort is
                // recognised by the aborted-process text in the message and gets 511; everything
                // else gets 504, and the exception is logged.
                testResult.Error = ex.Message;
                if (testResult.Error.Contains(GeneralDBAccessor.ProcessAbortedMessage))
                {
                    testResult.Status = 511;
                    
                }
                else
                {
                    testResult.Status = 504;
                }
                GeneralDBAccessor.InsertException(ex);
            }
            // The result is stored on success and on failure alike, so TestConnectStatus can stop
            // seeing 510 for this task.
            LegacyDataAccessor.UpdateTestConnection(taskId, testResult);

            return testResult;
        }

        private Task<TestConnectionResult> TestConnectionTask(string body, string processId, int taskId)
        {
            // The decrypter is obtained here, before the task starts, so the background work does
            // not read Session; without a login hash it is null.
            RSACryptoServiceProvider passwordDecrypter = Session["login hash"] != null ? GetPasswordDecrypter() : null;
            // TaskScheduler.Default puts the work on the thread pool whatever scheduler is
            // current; cancellation goes through the abort status, not a token.
            return Task<TestConnectionResult>.Factory.StartNew(() => TestConnection(body, passwordDecrypter, processId, taskId), System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }
    }
}
