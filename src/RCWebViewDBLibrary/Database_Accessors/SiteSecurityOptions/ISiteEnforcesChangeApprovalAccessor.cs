namespace RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions
{
    /// <summary>
    /// Tells whether a site makes its changes wait for an approval.
    /// </summary>
    public interface ISiteEnforcesChangeApprovalAccessor
    {
        /// <summary>
        /// Whether the site enforces change approval.
        /// </summary>
        bool GetEnforceChangeApproval();
    }
}
