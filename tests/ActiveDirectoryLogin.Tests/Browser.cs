namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// What the browser client does against the started program: one session, the login key,
    /// RSA-encrypted credentials as hex, same-origin posts.
    /// </summary>
    public sealed class Browser : IDisposable
    {
        private readonly StartedProgram program;
        private readonly HttpClient client;
        private RSAParameters key;

        public Browser(StartedProgram program)
        {
            this.program = program;
            this.client = program.NewClient();
        }

        public HttpResponseMessage Get(string path) => this.client.GetAsync(path).Result;

        public string Text(string path) => this.Get(path).Content.ReadAsStringAsync().Result;

        public JObject Json(string path)
        {
            string text = this.Text(path);
            try
            {
                return JObject.Parse(text);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                throw new InvalidOperationException(path + " answered: " + text);
            }
        }

        public JObject Post(string path, params string[] form) => this.SendForm(HttpMethod.Post, path, form);

        /// <summary>
        /// The JSON answer of a same-origin request with the form given as name, value, ...
        /// </summary>
        public JObject SendForm(HttpMethod method, string path, params object[] form) => Body(this.Send(method, path, Form(form)));

        /// <summary>
        /// The answer of a background operation's status URL once the part that the selector picks
        /// (all of it without one) no longer says 510 (in progress), or after thirty seconds.
        /// </summary>
        public JObject Poll(string path, Func<JObject, JToken> part = null)
        {
            for (int attempt = 0; ; attempt++)
            {
                JObject answer = this.Json(path);
                if ((int)(part?.Invoke(answer) ?? answer)["errStatus"] != 510 || attempt == 150)
                {
                    return answer;
                }

                Thread.Sleep(200);
            }
        }

        public static JObject Body(HttpResponseMessage response) => JObject.Parse(response.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// A form of the pairs given as name, value, ...
        /// </summary>
        public static FormUrlEncodedContent Form(params object[] pairs)
        {
            return new FormUrlEncodedContent(Enumerable.Range(0, pairs.Length / 2).Select(i => new KeyValuePair<string, string>((string)pairs[2 * i], Convert.ToString(pairs[(2 * i) + 1], CultureInfo.InvariantCulture))));
        }

        /// <summary>
        /// A same-origin request with the content and the headers given as name, value, ...
        /// </summary>
        public HttpResponseMessage Send(HttpMethod method, string path, HttpContent content = null, params string[] headers)
        {
            var request = new HttpRequestMessage(method, path) { Content = content };
            request.Headers.Add("Origin", this.program.Address.GetLeftPart(UriPartial.Authority));
            for (int i = 0; i + 1 < headers.Length; i += 2)
            {
                request.Headers.TryAddWithoutValidation(headers[i], headers[i + 1]);
            }

            return this.client.SendAsync(request).Result;
        }

        /// <summary>
        /// Asks for the login key (cmd=5) and keeps it.
        /// </summary>
        public JObject RequestKey(string site = "Admin")
        {
            JObject answer = this.Json(site + "/CMD/Query?cmd=5");
            JObject numbers = JObject.Parse((string)answer["message"]);
            this.key = new RSAParameters { Modulus = FromHex((string)numbers["N"]), Exponent = FromHex((string)numbers["V"]) };
            return answer;
        }

        public JObject LogIn(string userName, string password, string site = "Admin")
        {
            this.RequestKey(site);
            string name = Uri.EscapeDataString(userName);
            string login = this.Encrypt(name + Uri.EscapeDataString(password));
            return this.Json(site + "/CMD/Query?cmd=5&login=" + login + "&cnt=" + name.Length + "&quietlogin=0");
        }

        public JObject LogOut(string site = "Admin") => this.Json(site + "/CMD/Query?cmd=5&logout=1");

        public string Encrypt(string text)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(this.key);
                return string.Concat(rsa.Encrypt(Encoding.UTF8.GetBytes(text), false).Select(b => b.ToString("X2")));
            }
        }

        public void Dispose() => this.client.Dispose();

        private static byte[] FromHex(string hex)
        {
            hex = hex.Length % 2 == 1 ? "0" + hex : hex;
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }
    }
}
