namespace RCWebViewDBLibrary.Components.Change_Approval
{
    /// <summary>
    /// How the data of an approved request is hashed (stored as an int in
    /// ApprovalSession.ValidationType).
    /// </summary>
    public enum ValidationTypes
    {
        /// <summary>
        /// The request's form (or query string) fields: names and values.
        /// </summary>
        Forms = 0
    }
}
