namespace Torrinor.BusinessDomains.Users.Permissions.Legacy
{
    /// <summary>
    /// The legacy widgets a role can open. Each value is the position of the widget's bit in the
    /// role's 64-bit mask (bits 32 to 63 are stored in <c>Role.RoleMask2</c>); the bits follow those
    /// of <see cref="AllPermissions"/>.
    /// </summary>
    public enum WidgetType
    {
        /// <summary>
        /// The system configuration widget.
        /// </summary>
        SYSTEMCONFIGURATION = 32,

        /// <summary>
        /// The server groups list.
        /// </summary>
        SERVER_GROUPS_LIST = 33,

        /// <summary>
        /// The ATA administration widget.
        /// </summary>
        ATA_ADMINISTRATION = 34,

        /// <summary>
        /// The BACnet device widget.
        /// </summary>
        BACNET_DEVICE = 35,

        /// <summary>
        /// The e-mail configuration widget.
        /// </summary>
        EMAIL_CONFIGURATION = 36,

        /// <summary>
        /// The e-mail notification widget.
        /// </summary>
        EMAIL_NOTIFICATION = 37,

        /// <summary>
        /// The site settings widget.
        /// </summary>
        SITE_SETTING = 38,
    }
}
