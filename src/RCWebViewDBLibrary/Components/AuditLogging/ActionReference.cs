namespace RCWebViewDBLibrary.Components.AuditLogging
{
    /// <summary>
    /// The actions an audit log entry records, stored as AuditLogEvent.ActionReference. Values 70
    /// to 73 (panel files) and 100 (after-hours requests) are taken by the log filters.
    /// </summary>
    public enum ActionReference
    {
        /// <summary>
        /// A user logged in.
        /// </summary>
        UserLoggedIn = 1,

        /// <summary>
        /// A user logged out.
        /// </summary>
        UserLoggedOut = 2,

        /// <summary>
        /// A user account was added.
        /// </summary>
        UserAdded = 3,

        /// <summary>
        /// A user account was changed.
        /// </summary>
        UserUpdated = 4,

        /// <summary>
        /// A user's login password was changed.
        /// </summary>
        UserPasswordUpdated = 5,

        /// <summary>
        /// A user's approval password was changed.
        /// </summary>
        UserApprovalPasswordUpdated = 6,

        /// <summary>
        /// A user account was deleted.
        /// </summary>
        UserDeleted = 7,

        /// <summary>
        /// The permissions of a user account were changed.
        /// </summary>
        UserPermissionsUpdated = 8,

        /// <summary>
        /// A role was added.
        /// </summary>
        RoleAdded = 10,

        /// <summary>
        /// A role was changed.
        /// </summary>
        RoleUpdated = 11,

        /// <summary>
        /// The permissions of a role were changed.
        /// </summary>
        RolePermissionsUpdated = 12,

        /// <summary>
        /// A role was deleted.
        /// </summary>
        RoleDeleted = 13,

        /// <summary>
        /// A site was added.
        /// </summary>
        SiteAdded = 15,

        /// <summary>
        /// A setting of a site was changed.
        /// </summary>
        SiteUpdated = 16,

        /// <summary>
        /// A site was deleted.
        /// </summary>
        SiteDeleted = 17,

        /// <summary>
        /// The alarm notification rules of a site were changed.
        /// </summary>
        AlarmDistributionUpdated = 18,

        /// <summary>
        /// A system was added.
        /// </summary>
        SystemAdded = 20,

        /// <summary>
        /// A system was changed.
        /// </summary>
        SystemUpdated = 21,

        /// <summary>
        /// A system was deleted.
        /// </summary>
        SystemDeleted = 22,

        /// <summary>
        /// The configuration of the automatic cleanup of a site's alarm history was saved.
        /// </summary>
        AlarmHistoryCleanupConfigurationUpdated = 50,

        /// <summary>
        /// A system's alarm history was cleaned up by hand.
        /// </summary>
        AlarmHistoryCleanedUp = 51,

        /// <summary>
        /// Nodes were added to a navigation group.
        /// </summary>
        NavigationGroupNodesAdded = 60,

        /// <summary>
        /// Nodes of a navigation group were changed.
        /// </summary>
        NavigationGroupNodesUpdated = 61,

        /// <summary>
        /// Nodes were deleted from a navigation group.
        /// </summary>
        NavigationGroupNodesDeleted = 62,

        /// <summary>
        /// A value was written to an object from a navigation group.
        /// </summary>
        NavigationGroupObjectValueWritten = 63,

        /// <summary>
        /// Priorities of an object's priority array were relinquished from a navigation group.
        /// </summary>
        NavigationGroupObjectPrioritiesRelinquished = 64,

        /// <summary>
        /// A navigation tree was changed: renamed, or its items edited.
        /// </summary>
        NavigationTreeUpdated = 31,

        /// <summary>
        /// A navigation tree was added.
        /// </summary>
        NavigationTreeAdded = 30,

        /// <summary>
        /// A navigation tree was deleted.
        /// </summary>
        NavigationTreeDeleted = 32,

        /// <summary>
        /// A navigation group was added.
        /// </summary>
        NavigationGroupAdded = 35,

        /// <summary>
        /// A navigation group was renamed or given another background.
        /// </summary>
        NavigationGroupUpdated = 36,

        /// <summary>
        /// A navigation group was deleted.
        /// </summary>
        NavigationGroupDeleted = 37,

        /// <summary>
        /// An after-hours report template was added.
        /// </summary>
        AHACReportTemplateAdded = 90,

        /// <summary>
        /// An after-hours report template was changed.
        /// </summary>
        AHACReportTemplateUpdated = 91,

        /// <summary>
        /// An after-hours report template was deleted.
        /// </summary>
        AHACReportTemplateDeleted = 92,

        /// <summary>
        /// A property of a BACnet object was written.
        /// </summary>
        BACnetPropertyChanged = 40,

        /// <summary>
        /// The value or command of a point was changed, or its priorities relinquished.
        /// </summary>
        PointChanged = 41,

        /// <summary>
        /// A trendlog was added to a device.
        /// </summary>
        TrendLogAdded = 80,

        /// <summary>
        /// A trendlog was updated.
        /// </summary>
        TrendLogUpdated = 81,

        /// <summary>
        /// A trendlog was deleted.
        /// </summary>
        TrendLogDeleted = 82,

        /// <summary>
        /// A device was backed up to a panel file.
        /// </summary>
        PanelFileBackedUp = 70,

        /// <summary>
        /// A backup of a device to a panel file failed.
        /// </summary>
        PanelFileBackupFailed = 71,

        /// <summary>
        /// A device was restored from a panel file.
        /// </summary>
        PanelFileRestored = 72,

        /// <summary>
        /// A restore of a device from a panel file failed.
        /// </summary>
        PanelFileRestoreFailed = 73,

        /// <summary>
        /// An enterprise schedule was added.
        /// </summary>
        EnterpriseScheduleAdded = 84,

        /// <summary>
        /// The properties of an enterprise schedule were changed.
        /// </summary>
        EnterpriseSchedulePropertiesUpdated = 85,

        /// <summary>
        /// The schedule tree of an enterprise schedule was saved.
        /// </summary>
        EnterpriseScheduleTreeUpdated = 86,

        /// <summary>
        /// An enterprise schedule was deleted.
        /// </summary>
        EnterpriseScheduleDeleted = 87,

        /// <summary>
        /// A schedule was taken out of a block.
        /// </summary>
        ScheduleRemovedFromBlock = 88,

        /// <summary>
        /// A schedule could not be taken out of a block.
        /// </summary>
        ScheduleRemovedFromBlockError = 89,

        /// <summary>
        /// A program was added to a device.
        /// </summary>
        ProgramAdded = 120,

        /// <summary>
        /// A program (its code or its settings) was updated.
        /// </summary>
        ProgramUpdated = 121,

        /// <summary>
        /// A program was deleted.
        /// </summary>
        ProgramDeleted = 122,

        /// <summary>
        /// A program's code was sent to the program of another device.
        /// </summary>
        ProgramSentToDevice = 123,

        /// <summary>
        /// A program's code could not be sent to the program of another device.
        /// </summary>
        ProgramSendToDeviceFailed = 124,

        /// <summary>
        /// The events of an enterprise schedule were saved.
        /// </summary>
        EnterpriseScheduleEventsUpdated = 125,

        /// <summary>
        /// A schedule was left out of an enterprise schedule's save: the user may not change it.
        /// </summary>
        ScheduleUpdateRefused = 126,

        /// <summary>
        /// An enterprise schedule's events could not be saved to a schedule.
        /// </summary>
        ScheduleUpdatedWithErrors = 127,

        /// <summary>
        /// A points report was added.
        /// </summary>
        PointsReportAdded = 101,

        /// <summary>
        /// A points report was changed.
        /// </summary>
        PointsReportUpdated = 102,

        /// <summary>
        /// A points report was deleted.
        /// </summary>
        PointsReportDeleted = 103,

        /// <summary>
        /// A point was changed from a points report.
        /// </summary>
        PointsReportPointChanged = 104,

        /// <summary>
        /// A notification class was added to a device.
        /// </summary>
        NotificationClassAdded = 105,

        /// <summary>
        /// A notification class was changed.
        /// </summary>
        NotificationClassUpdated = 106,

        /// <summary>
        /// A notification class was deleted.
        /// </summary>
        NotificationClassDeleted = 107,

        /// <summary>
        /// A schedule was put into a block.
        /// </summary>
        ScheduleAddedToBlock = 74,

        /// <summary>
        /// A schedule could not be put into a block.
        /// </summary>
        ScheduleAddedToBlockError = 75,

        /// <summary>
        /// A block of an enterprise schedule was changed.
        /// </summary>
        BlockUpdated = 76,

        /// <summary>
        /// A block of an enterprise schedule was changed with errors.
        /// </summary>
        BlockUpdatedWithError = 77,

        /// <summary>
        /// After-hours requests were answered.
        /// </summary>
        AHACRequestUpdated = 100,
    }
}
