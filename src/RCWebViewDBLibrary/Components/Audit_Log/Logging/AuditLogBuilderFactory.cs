namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Database_Accessors.Audit_Logging;

    /// <summary>
    /// Creates the audit log builder of each kind of action, each over the database accessor
    /// it is given.
    /// </summary>
    public class AuditLogBuilderFactory
    {
        /// <summary>
        /// A builder of the audit log entries of users logging in and out.
        /// </summary>
        public IUserAuthenticationLogBuilder GetAuthenticationLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new UserAuthenticationLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of changes of user accounts.
        /// </summary>
        public IUserLogBuilder GetUserLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new UserLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of the changes of the configuration of the
        /// automatic alarm history cleanup.
        /// </summary>
        public IAutomaticCleanupLogBuilder GetAutomaticCleanupAlarmHistoryLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new AutomaticCleanupAlarmHistoryLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of the manual cleanups of the alarm history.
        /// </summary>
        public IManualCleanupLogBuilder GetManualCleanupLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new ManualCleanupLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of changes of roles.
        /// </summary>
        public IRoleLogBuilder GetRoleLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new RoleLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of changes of sites.
        /// </summary>
        public ISiteLogBuilder GetSiteLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new SiteLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of changes of systems.
        /// </summary>
        public ISystemLogBuilder GetSystemLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new SystemLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of changes of navigation groups.
        /// </summary>
        public INavigationGroupLogBuilder GetNavigationGroupLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new NavigationGroupLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of changes of after-hours report templates.
        /// </summary>
        public IAHACReportTemplateLogBuilder GetAHACReportTemplateLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new AHACReportTemplateLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries that clients send.
        /// </summary>
        public IAuditEntryLogBuilder GetAuditEntryLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new AuditEntryLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of writes of BACnet properties.
        /// </summary>
        public IBACnetPropertyChangedLogBuilder GetPropertyChangedLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new BACnetPropertyChangedLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of changes of points.
        /// </summary>
        public IPointChangedLogBuilder GetPointChangedLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new PointChangedLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of changes of trendlogs.
        /// </summary>
        public ITrendLogLogBuilder GetTrendLogLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new TrendLogLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of the administration of enterprise schedules.
        /// </summary>
        public Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging.IESAdminLogBuilder GetESAdminLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging.ESAdminLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of schedules put into and taken out of blocks.
        /// </summary>
        public Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging.IESBlockScheduleUpdateLogBuilder GetESBlockScheduleUpdateLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging.ESBlockScheduleUpdateLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of changes of programs.
        /// </summary>
        public ICBASLogBuilder GetCBASLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new CBASLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of saves of the events of enterprise schedules.
        /// </summary>
        public Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging.IESLogBuilder GetESLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging.ESLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of schedules an enterprise schedule's events could
        /// not be saved to.
        /// </summary>
        public Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging.IESScheduleUpdateLogBuilder GetESScheduleUpdateLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Logging.ESScheduleUpdateLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of the points reports.
        /// </summary>
        public IPointReportsLogBuilder GetPointReportsLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new PointReportsLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of points changed from a points report.
        /// </summary>
        public IPointsReportLogBuilder GetPointsReportLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new PointsReportLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of changes of navigation trees.
        /// </summary>
        public INavigationTreeLogBuilder GetNavigationTreeLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new NavigationTreeLogBuilder(databaseAccessor, new NavigationTreeAccessor(databaseAccessor));
        }

        /// <summary>
        /// A builder of the audit log entries of panel file backups and restores.
        /// </summary>
        public IPanelFileLogBuilder GetPanelFileLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new PanelFileLogBuilder(databaseAccessor);
        }

        /// <summary>
        /// A builder of the audit log entries of notification classes.
        /// </summary>
        public INotificationClassesLogBuilder GetNotificationClassesLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new NotificationClassesLogBuilder(databaseAccessor);
        }
    }
}
