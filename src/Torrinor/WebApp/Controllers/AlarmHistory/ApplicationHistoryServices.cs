/*
 * Builds the object graphs that alarm history cleanup runs on: one container for automatic
 * configuration and one for manual cleanup. Each constructor wires data persistence, an audit
 * logger paired with its log builder, and a permitted-systems validator bound to the request
 * context's site and user. Only the finished services are exposed, as read-only properties. The
 * automatic container uses a database accessor it is given, while the manual one gets its own from
 * a DatabaseAccessProvider and releases it in Dispose, so its services must not be used after
 * disposal.
 */
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;

using Torrinor.BusinessDomains.AlarmHistory;
using Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic;
using Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual;
using Torrinor.BusinessDomains.EnterpriseSites;
using Torrinor.BusinessDomains.ExceptionLogging;
using Torrinor.BusinessDomains.Users.PermittedSystems;

using Torrinor.DataPersistence.AlarmHistory;
using Torrinor.DataPersistence.Sites.Systems;
using Torrinor.DataPersistence.Users.PermittedSystems;
using Torrinor.DataPersistence.Users.Roles;

using Torrinor.WebApp.Components;

using Torrinor.WebView.DataPersistence.Logs;

using System;

namespace Torrinor.WebApp.Controllers.AlarmHistory
{
	using AlarmHistoryDataAccessorFactory = Torrinor.DataPersistence.AlarmHistory.AlarmHistoryDataAccessorFactory;
	using AuditBuilderFactory = AuditLogBuilderFactoryProvider;
	using AuditLogger = AuditLoggerProvider;
	using ICoreAuditLogger = IAuditLogger;
	using PermittedSystemsValidator = CurrentUsersPermittedSystemsValidator;
	using PermittedSystemsValidatorCore = UsersPermittedSystemsValidator;
	using PermittedSystemsAccessor = PermittedSystemsAccessor;
	using PermittedSystemsContext = PermittedSystemsContext;
	using SitesDataPersistenceFactory = SitesSystemDataPersistenceFactory;
	using UserDataPersistenceFactory = UserRolesDataPersistenceFactory;

	/// <summary>
	/// Several short names here are namespace aliases: AuditLogger is AuditLoggerProvider,
	/// PermittedSystemsValidator is CurrentUsersPermittedSystemsValidator, and the two persistence
	/// factories are the sites-system and user-roles factories. Site and user IDs are read from the
	/// request context once, here, so a container serves one request.
	/// </summary>
	public sealed class AutomaticConfigurationServiceContainer : IAutomaticConfigurationServiceContainer
	{
		public AutomaticConfigurationServiceContainer(IDatabaseAccessor databaseAccessor, IRequestContext requestContext)
		{
			AlarmHistoryDataAccessorFactory historyDataAccessorFactory = new AlarmHistoryDataAccessorFactory(databaseAccessor);
			IAlarmHistoryDataAccessor historyDataAccessor = historyDataAccessorFactory.GetAccessor();

			IAuditLogger auditLogger = new AuditLogger().GetLogger(databaseAccessor);
			AuditBuilderFactory auditBuilderFactory = new AuditBuilderFactory();
			IAutomaticCleanupLogBuilder cleanupLogBuilder = auditBuilderFactory
				.Get()
				.GetAutomaticCleanupAlarmHistoryLogBuilder(databaseAccessor);
			// The generic audit logger is paired with the automatic-cleanup log builder, so
			// configuration change entries go through that builder.
			IConfigurationChangeAuditLogger cleanupAuditLogger = new ConfigurationChangeAuditLogger(auditLogger, cleanupLogBuilder);

			var sitesDataPersistenceFactory = new SitesDataPersistenceFactory();
			var userDataPersistenceFactory = new UserDataPersistenceFactory();
			ISiteConfigurationAccessor siteConfiguration = sitesDataPersistenceFactory.GetSiteConfigurationAccessor(databaseAccessor);
			IRolesSystemsDataAccessor roleSystemsDataAccessor = userDataPersistenceFactory.GetRolesSystemsDataAccessor(databaseAccessor);
			var permittedSystemsDataPersistence = new PermittedSystemsContext(databaseAccessor);
			// Permitted systems are resolved from the permitted-systems context, the site
			// configuration and the role-to-systems data. The result is then wrapped twice: first
			// by the core validator, then by an outer validator constructed with this request's
			// site and user.
			var permittedSystemsAccessor = new PermittedSystemsAccessor(permittedSystemsDataPersistence, siteConfiguration, roleSystemsDataAccessor);
			var permittedSystemsValidator = new PermittedSystemsValidatorCore(permittedSystemsAccessor);
			var userPermittedSystemsValidator = new PermittedSystemsValidator(
				permittedSystemsValidator,
				requestContext.SiteId,
				requestContext.UserId);

			HistoryDataAccessor = historyDataAccessor;
			AuditLogger = cleanupAuditLogger;
			SystemAccessProvider = userPermittedSystemsValidator;
		}
		public IConfigurationChangeAuditLogger AuditLogger { get; }
		public IAlarmHistoryDataAccessor HistoryDataAccessor { get; }
		public IAlarmHistorySystemAccessValidator SystemAccessProvider { get; }
	}

	/// <summary>
	/// Unlike the automatic container, this one owns its database accessor, so the caller must
	/// dispose it when cleanup work is done.
	/// </summary>
	public sealed class ManualCleanupServiceContainer : IManualCleanupServiceContainer, IDisposable
	{
		public ManualCleanupServiceContainer(IRequestContext requestContext)
		{
			DatabaseAccessProvider provider = new DatabaseAccessProvider();
			// Every persistence object, logger and exception logger built below shares this one
			// accessor.
			databaseAccessor = provider.Get();

			var sitesDataPersistenceFactory = new SitesDataPersistenceFactory();
			var userDataPersistenceFactory = new UserDataPersistenceFactory();
			ISiteConfigurationAccessor siteConfiguration = sitesDataPersistenceFactory.GetSiteConfigurationAccessor(databaseAccessor);
			IRolesSystemsDataAccessor roleSystemsDataAccessor = userDataPersistenceFactory.GetRolesSystemsDataAccessor(databaseAccessor);
			var permittedSystemsDataPersistence = new PermittedSystemsContext(databaseAccessor);
			var permittedSystemsAccessor = new PermittedSystemsAccessor(permittedSystemsDataPersistence, siteConfiguration, roleSystemsDataAccessor);
			var permittedSystemsValidator = new PermittedSystemsValidatorCore(permittedSystemsAccessor);
			var userPermittedSystemsValidator = new PermittedSystemsValidator(
				permittedSystemsValidator,
				requestContext.SiteId,
				requestContext.UserId);

			ICoreAuditLogger coreAuditLogger = new AuditLogger().GetLogger(databaseAccessor);
			AuditBuilderFactory auditBuilderFactory = new AuditBuilderFactory();
			IManualCleanupLogBuilder manualCleanupLogBuilder = auditBuilderFactory
				.Get()
				.GetManualCleanupLogBuilder(databaseAccessor);
			// ManualCleanupController sets the change reason and request info on this logger
			// before a cleanup task starts.
			IManualCleanupAuditLogger manualCleanupLogger = new ManualCleanupAuditLogger(coreAuditLogger, manualCleanupLogBuilder);
			var exceptionAccessor = new ExceptionLoggerFactory(databaseAccessor).GetExceptionLogAccessor();
			var exceptionLogger = new ExceptionLogger(exceptionAccessor);
			AlarmHistoryDataAccessorFactory historyDataAccessorFactory = new AlarmHistoryDataAccessorFactory(databaseAccessor);
			IAlarmHistoryDataAccessor historyDataAccessor = historyDataAccessorFactory.GetAccessor();

			SystemAccessValidator = userPermittedSystemsValidator;
			AuditLogger = manualCleanupLogger;
			ExceptionLogger = exceptionLogger;
			HistoryDataAccessor = historyDataAccessor;
		}

		public IManualCleanupAuditLogger AuditLogger { get; }
		public IExceptionLogger ExceptionLogger { get; }
		public IAlarmHistoryDataAccessor HistoryDataAccessor { get; }
		public IAlarmHistorySystemAccessValidator SystemAccessValidator { get; }

		/// <summary>
		/// Releases the accessor shared by all four exposed services, so none of them should be
		/// used afterwards.
		/// </summary>
		public void Dispose() => databaseAccessor.Dispose();

		private readonly IDatabaseAccessor databaseAccessor;
	}
}
