// Stand-in for BugSplat crash reporting (the BugSplat .NET client, which sends crash reports to
// the BugSplat service), used because that service is not reachable here: each report is
// appended, with its attachment's text, to a local file, App_Data/BugSplat/BugSplatReports.log
// under the application's directory once it is set up, else BugSplat/BugSplatReports.log in the
// temp directory.

using System;
using System.IO;
using System.Text;

namespace Torrinor.CrossCuttingServices.Logging
{
    /// <summary>
    /// Reports exceptions to BugSplat.
    /// </summary>
    public static class BugSplatReporter
    {
        private const string ReportFileName = "BugSplatReports.log";

        private static readonly object ReportFileLock = new object();

        private static string database = string.Empty;

        private static string version = string.Empty;

        private static string reportDirectory = Path.Combine(Path.GetTempPath(), "BugSplat");

        /// <summary>
        /// Sets the BugSplat database and application version the reports are filed under; the
        /// reports are kept under the application's directory.
        /// </summary>
        public static void SetUpBugSplatForWebApp(string bugSplatDatabase, string applicationVersion, string applicationDirectory)
        {
            database = bugSplatDatabase ?? string.Empty;
            version = applicationVersion ?? string.Empty;
            reportDirectory = Path.Combine(applicationDirectory, "App_Data", "BugSplat");
        }

        /// <summary>
        /// Reports the exception, with the file to attach (none when empty), a description and the
        /// user it happened to.
        /// </summary>
        public static void ReportToBugSplat(Exception exception, string attachmentFileName = null, string description = null, string userName = null)
        {
            StringBuilder report = new StringBuilder();
            report.AppendLine("==== " + DateTime.Now.ToString("o") + " database: " + database + ", version: " + version);
            report.AppendLine("User: " + userName);
            report.AppendLine("Description: " + description);
            report.AppendLine(exception?.ToString());
            if (!string.IsNullOrEmpty(attachmentFileName))
            {
                report.AppendLine("Attachment " + attachmentFileName + ":");
                report.AppendLine(File.Exists(attachmentFileName) ? File.ReadAllText(attachmentFileName) : "(missing)");
            }

            lock (ReportFileLock)
            {
                Directory.CreateDirectory(reportDirectory);
                File.AppendAllText(Path.Combine(reportDirectory, ReportFileName), report.ToString());
            }
        }
    }
}
