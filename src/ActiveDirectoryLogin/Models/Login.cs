/*
 * Login form model. Username and Password are required and may not be empty, and Domain is derived
 * from the username.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Security.Principal;
using ActiveDirectoryLogin.Models.Authentication;

namespace ActiveDirectoryLogin.Models
{
    public class Login
    {
        [Required(AllowEmptyStrings = false)]
        public string Username { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string Password { get; set; }

        public string Domain
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Username))
                {
                    return GetDCFromUsername(Username);
                }

                return string.Empty;
            }
        }

        private static string GetDCFromUsername(string username)
        {
            string dc = string.Empty;

            if (!string.IsNullOrEmpty(username))
            {
                string[] candidates = username.Split('@');
                if (candidates.Length == 2)
                {
                    dc = candidates[1];
                }
                else
                {
                    dc = LdapAuthentication.GetDCFromRootDSE();
                }
            }

            return dc;
        }
    }
}
