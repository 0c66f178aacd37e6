using System;
using System.DirectoryServices;
using System.Text;

namespace ActiveDirectoryLogin.Models.Authentication
{
    /// <summary>
    /// LdapAuthentication is a class used for authenticating LDAP users based on their credentials.
    /// </summary>
    public class LdapAuthentication
    {
        private string path;
        private string filterAttribute;

        /// <summary>
        /// Constructor to create an LdapAuthentication.
        /// </summary>
        /// <param name="path">The LDAP path we will use to authenticate.</param>
        public LdapAuthentication(string path)
        {
            Path = path;
        }

        private string FilterAttribute
        {
            get { return filterAttribute; }
            set { filterAttribute = value; }
        }

        private string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Method for obtaining the Distinguished Name of the root object in our .NET container from the LDAP RootDSE; typically
        /// used to define the Principal Context of our users. DN of the root object is required by .Net PrincipalContext when
        /// instantiated with a UPN in the format of domain/username or user@domain.
        /// </summary>
        /// <returns>string containing DN of the root object, or an empty string if none is found</returns>
        public static string GetDCFromRootDSE()
        {
            string dc = string.Empty;
            var rootDSEEntry = new DirectoryEntry("LDAP://RootDSE");
            if (rootDSEEntry.Properties.Contains("defaultNamingContext"))
            {
                foreach (var domainObj in rootDSEEntry.Properties["defaultNamingContext"])
                {
                    if (domainObj == null || string.IsNullOrEmpty(domainObj.ToString()))
                        continue;
                    dc = domainObj.ToString();
                    break;
                }
            }
            return dc;
        }

        /// <summary>
        /// IsAuthenticated method for determining if a user is authenticated.
        /// </summary>
        /// <param name="domain">The domain against which we must authenticate.</param>
        /// <param name="username">The user to be authenticated.</param>
        /// <param name="pwd">The user's password.</param>
        /// <returns>A boolean representing whether or not the user has been authenticated.</returns>
        /// <exception cref="Exception">Error authenticating user.</exception>
        public bool IsAuthenticated(string domain, string username, string pwd)
        {
            var domainAndUsername = domain.Contains("DC=") ? username : domain + "\\" + username;
            var entry = new DirectoryEntry(Path, domainAndUsername, pwd);
            try
            {
                // Binding to the native object forces authentication.
                _ = entry.NativeObject;
                // Searches under the bound entry with that user's own credentials. Only "cn" is
                // loaded, because that is what GetGroups filters on later.
                SearchResult result = new DirectorySearcher(entry) { Filter = "(sAMAccountName=" + EscapeLdapFilterValue(username) + ")", PropertiesToLoad = { "cn" } }.FindOne();
                if (result == null)
                {
                    return false;
                }
                // Replaces the configured path with the user's own entry, so GetGroups searches
                // from there. Call IsAuthenticated first, or GetGroups runs with a null filter
                // value.
                Path = result.Path;
                FilterAttribute = (string)result.Properties["cn"][0];
            }
            catch (Exception ex)
            {
                // Bind failures, including a wrong password, surface as this exception rather than
                // a false return.
                throw new Exception("Error authenticating user. " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// GetGroups method for obtaining the groups of which this user is a member, as defined by the 'memberOf' attribute.
        /// </summary>
        /// <returns>A concatenated string of groups in which this user is a member.</returns>
        /// <exception cref="Exception">Error obtaining group names.</exception>
        public string GetGroups()
        {
            // Depends on Path and FilterAttribute as set by a successful IsAuthenticated.
            var search = new DirectorySearcher(Path)
            {
                Filter = "(cn=" + EscapeLdapFilterValue(FilterAttribute) + ")"
            };
            search.PropertiesToLoad.Add("memberOf");
            var stringBuilder = new StringBuilder();
            try
            {
                var result = search.FindOne();
                var propertyCount = result.Properties["memberOf"].Count;
                for (var propertyCounter = 0; propertyCounter < propertyCount; propertyCounter++)
                {
                    var dn = (string)result.Properties["memberOf"][propertyCounter];
                    // Takes the value of the first RDN. For example "CN=Ops,OU=Groups,DC=x" gives
                    // "Ops" and appends "Ops|". The result always ends with '|'.
                    var equalsIndex = dn.IndexOf("=", 1);
                    var commaIndex = dn.IndexOf(",", 1);
                    if (equalsIndex == -1)
                    {
                        // A memberOf value with no '=' makes the whole method return null,
                        // discarding groups already collected.
                        return null;
                    }
                    stringBuilder.Append(dn.Substring((equalsIndex + 1), (commaIndex - equalsIndex) - 1));
                    stringBuilder.Append("|");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error obtaining group names. " + ex.Message);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Escapes the characters that have a special meaning inside an LDAP search filter value.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty values are returned as they are.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Each special filter character becomes a backslash and its two-digit hex code, for
            // example '*' becomes "\2a".
            var escaped = new StringBuilder();
            foreach (var character in value)
            {
                switch (character)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(character);
                        break;
                }
            }
            return escaped.ToString();
        }
    }
}
