namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// What the signing audit logger works with: the accessor of the main database that the
    /// entries are written through.
    /// </summary>
    public class SigningAuditLoggerContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SigningAuditLoggerContext"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public SigningAuditLoggerContext(IDatabaseAccessor databaseAccessor)
        {
            this.DatabaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// The accessor of the main database the entries are written through.
        /// </summary>
        public IDatabaseAccessor DatabaseAccessor { get; }
    }
}
