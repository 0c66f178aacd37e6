namespace Torrinor.BusinessDomains.Users.Permissions
{
    /// <summary>
    /// Permissions known by the feature they guard, for use in attributes.
    /// </summary>
    public static class PermissionConstants
    {
        /// <summary>
        /// The permission for schedules (and the notification classes they use).
        /// </summary>
        public const AllPermissions Schedules = AllPermissions.schedules_properties_create_update_delete;
    }
}
