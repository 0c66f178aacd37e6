namespace RCWebViewDBLibrary.Components.Change_Approval
{
    /// <summary>
    /// The approval a request comes with: what its browser session holds and the hash of the
    /// request itself.
    /// </summary>
    public class RequestsApprovalSession
    {
        /// <summary>
        /// The ASP.NET session id of the request.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// The approval token kept in the browser session.
        /// </summary>
        public string ApprovalToken { get; set; }

        /// <summary>
        /// The hash of the approved request, kept in the browser session.
        /// </summary>
        public string SessionHash { get; set; }

        /// <summary>
        /// The hash of the request being made.
        /// </summary>
        public string RequestHash { get; set; }
    }
}
