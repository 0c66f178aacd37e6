namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Security.Cryptography;
    using System.Text;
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

        public JObject Post(string path, params string[] form)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i + 1 < form.Length; i += 2)
            {
                pairs.Add(new KeyValuePair<string, string>(form[i], form[i + 1]));
            }

            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(pairs) };
            request.Headers.Add("Origin", this.program.Address.GetLeftPart(UriPartial.Authority));
            return JObject.Parse(this.client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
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
