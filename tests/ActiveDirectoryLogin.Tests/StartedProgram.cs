namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using Mono.Data.Sqlite;
    using RCWebViewDBLibrary.Components.User_Passwords;
    using Xunit;

    /// <summary>
    /// The program started as a user starts it (the README's start command) on a free port, over
    /// a fresh database, no device-service data file and an empty certificate store; the
    /// developer's own files are put back afterwards.
    /// </summary>
    public sealed class StartedProgram : IDisposable
    {
        private readonly string root;
        private readonly string database;
        private readonly string deviceData;
        private readonly string certificateStore;
        private readonly string runDirectory;
        private Process process;

        public StartedProgram()
        {
            this.root = FindRoot();
            this.database = Path.Combine(this.root, "src", "ActiveDirectoryLogin", "App_Data", "RCWebView.db");
            this.deviceData = Path.Combine(this.root, "src", "ActiveDirectoryLogin", "App_Data", "DeviceService.json");
            this.certificateStore = Path.Combine(this.root, "src", "ActiveDirectoryLogin", "App_Data", "Certificates", "LocalMachine.My.pfx");
            this.runDirectory = Path.Combine(Path.GetTempPath(), "rcwebview-run-" + Guid.NewGuid().ToString("N"));
            foreach (string file in new[] { this.database, this.deviceData, this.certificateStore })
            {
                if (File.Exists(file))
                {
                    File.Move(file, file + ".before-tests");
                }
            }

            this.Port = 18000 + new Random().Next(1000);
            this.Start();
        }

        public int Port { get; }

        /// <summary>
        /// The folder of the web application the program serves.
        /// </summary>
        public string ApplicationFolder => Path.Combine(this.root, "src", "ActiveDirectoryLogin");

        public Uri Address => new Uri("http://127.0.0.1:" + this.Port + "/");

        /// <summary>
        /// Writes the device-service stand-in's data file (its shape: stubs/RCWebviewServiceLib/SimulatedState.cs).
        /// </summary>
        public void WriteDeviceData(string json)
        {
            File.WriteAllText(this.deviceData, json);
        }

        /// <summary>
        /// Runs SQL on the program's database, with values as parameters (@p0, @p1, ...); returns
        /// the first value of the first row it gives, if any.
        /// </summary>
        public object Sql(string sql, params object[] values)
        {
            using (var connection = new SqliteConnection("Data Source=" + this.database))
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    }

                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// A browser with the session of the Admin site's administrator of the name, who is added
        /// with the password when the database does not hold the user yet.
        /// </summary>
        public Browser LogIn(string userName, string password)
        {
            this.Sql("INSERT INTO Users (UserID, IsAdmin, LoginPasswordHash) SELECT @p0, 1, @p1 WHERE NOT EXISTS (SELECT 1 FROM Users WHERE UserID = @p0)", userName, new LoginPasswordEncrypter(password).Hash);
            var browser = new Browser(this);
            Assert.Equal(210, (int)browser.LogIn(userName, password)["code"]);
            return browser;
        }

        /// <summary>
        /// Adds the site (its name is its path) with the systems; returns its id.
        /// </summary>
        public int NewSite(string path, params string[] systems)
        {
            this.Sql("INSERT INTO Site (SiteName, Path) VALUES (@p0, @p0)", path);
            int site = Convert.ToInt32(this.Sql("SELECT Id FROM Site WHERE Path = @p0", path));
            foreach (string system in systems)
            {
                this.Sql("INSERT INTO Systems (SiteId, SystemName) VALUES (@p0, @p1)", site, system);
            }

            return site;
        }

        /// <summary>
        /// A self-signed RSA certificate of the subject with its private key, made with openssl,
        /// written to the file as PKCS#12 without password (a certificate store's file).
        /// </summary>
        public static X509Certificate2 MakeCertificate(string file, string subject)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string key = Path.GetTempFileName();
            string certificate = Path.GetTempFileName();
            RunOpenssl("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=" + subject + " -keyout " + key + " -out " + certificate);
            RunOpenssl("pkcs12 -export -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -inkey " + key + " -in " + certificate + " -out " + file);
            File.Delete(key);
            File.Delete(certificate);
            return new X509Certificate2(File.ReadAllBytes(file), string.Empty);
        }

        /// <summary>
        /// A client with its own cookies (its own session) that does not follow redirects.
        /// </summary>
        public HttpClient NewClient()
        {
            var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() };
            return new HttpClient(handler) { BaseAddress = this.Address, Timeout = TimeSpan.FromSeconds(60) };
        }

        public void Restart()
        {
            this.Stop();
            this.Start();
        }

        public void Dispose()
        {
            this.Stop();
            foreach (string file in new[] { this.database, this.deviceData, this.certificateStore })
            {
                File.Delete(file);
                if (File.Exists(file + ".before-tests"))
                {
                    File.Move(file + ".before-tests", file);
                }
            }
        }

        private static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "start.sh")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }

            return folder;
        }

        private static void RunOpenssl(string arguments)
        {
            using (Process openssl = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                openssl.StandardError.ReadToEnd();
                openssl.WaitForExit();
                Assert.Equal(0, openssl.ExitCode);
            }
        }

        private void Start()
        {
            var start = new ProcessStartInfo("setsid", "bash start.sh")
            {
                WorkingDirectory = this.root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["PORT"] = this.Port.ToString();
            start.EnvironmentVariables["RUN_DIR"] = this.runDirectory;
            this.process = Process.Start(start);
            this.process.OutputDataReceived += (sender, line) => { };
            this.process.ErrorDataReceived += (sender, line) => { };
            this.process.BeginOutputReadLine();
            this.process.BeginErrorReadLine();

            using (HttpClient client = this.NewClient())
            {
                DateTime deadline = DateTime.UtcNow.AddMinutes(3);
                while (true)
                {
                    try
                    {
                        if ((int)client.GetAsync("Admin/Login").Result.StatusCode == 200)
                        {
                            return;
                        }
                    }
                    catch (AggregateException)
                    {
                    }

                    Assert.True(DateTime.UtcNow < deadline, "The program did not start.");
                    Assert.False(this.process.HasExited, "The start command ended.");
                    Thread.Sleep(500);
                }
            }
        }

        private void Stop()
        {
            if (this.process != null && !this.process.HasExited)
            {
                Process.Start("kill", "-TERM -- -" + this.process.Id).WaitForExit();
                this.process.WaitForExit(30000);
            }
        }
    }

    [CollectionDefinition("Started program")]
    public class StartedProgramCollection : ICollectionFixture<StartedProgram>
    {
    }
}
