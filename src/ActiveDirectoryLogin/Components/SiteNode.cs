/*
 * Pairs a site path with an ArrayList of system ids, both settable.
 */
using System.Web;
using System.Collections;

namespace ActiveDirectoryLogin.Components
{
    public class SiteNode
    {
        public SiteNode(string sitePath, ArrayList systems)
        {
            this.SitePath = sitePath;
            this.SystemIds = systems;
        }

        public string SitePath { get; set; }

        public ArrayList SystemIds { get; set; }
    }
}
