/*
 * Builds the Autofac container for the MVC web app and returns it wrapped as an MVC dependency
 * resolver. BuildConfiguration registers controllers and the shared database types, then calls one
 * private helper per area, each adding registrations to the same ContainerBuilder, and finally
 * adds the filter provider and builds. Most services live one per HTTP request, some per lifetime
 * scope, the mapper as a single instance, and a few come from lambdas over hand-made objects. Two
 * helpers call MapPath while registering, so a current HttpContext is required. When a service is
 * registered twice, the later registration is its default.
 */
using ActiveDirectoryLogin;
using ActiveDirectoryLogin.MVCInfrastructure;
using Autofac;
using Autofac.Core;
using Autofac.Integration.Mvc;
using AutoMapper;
using Torrinor.BusinessDomains.AlarmHistory;
using Torrinor.BusinessDomains.AlarmHistory.Cleanup.Automatic;
using Torrinor.BusinessDomains.AlarmHistory.Cleanup.Manual;
using Torrinor.BusinessDomains.Animations;
using Torrinor.BusinessDomains.Animations.AnimationDetails;
using Torrinor.BusinessDomains.Animations.Extraction;
using Torrinor.BusinessDomains.Animations.FileAccess;
using Torrinor.BusinessDomains.Animations.Upload;
using Torrinor.BusinessDomains.AuditLogging;
using Torrinor.BusinessDomains.ChangeApproval;
using Torrinor.BusinessDomains.Descriptors;
using Torrinor.BusinessDomains.EnterpriseSites;
using Torrinor.BusinessDomains.ExceptionLogging;
using Torrinor.BusinessDomains.LiveSystemData;
using Torrinor.BusinessDomains.LiveSystemData.BACnetRelayService;
using Torrinor.BusinessDomains.LiveSystemData.BACnetRelayService.Writing;
using Torrinor.BusinessDomains.LiveSystemData.Displaying;
using Torrinor.BusinessDomains.LiveSystemData.Editing;
using Torrinor.BusinessDomains.NavigationGroupLiveData.DataConsumption;
using Torrinor.BusinessDomains.NavigationGroups;
using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
using Torrinor.BusinessDomains.NavigationGroups.RenderingService;
using Torrinor.BusinessDomains.NavigationGroups.Rendering;
using Torrinor.BusinessDomains.NavigationGroups.SystemData;
using Torrinor.BusinessDomains.NavigationTrees;
using Torrinor.BusinessDomains.NavigationTrees.Rendering;
using Torrinor.BusinessDomains.NavigationTrees.TreeBuildingService;
using Torrinor.BusinessDomains.SystemObjectProperties;
using Torrinor.BusinessDomains.SystemObjectProperties.Errors;
using Torrinor.BusinessDomains.SystemObjectProperties.MnemonicParsing;
using Torrinor.BusinessDomains.SystemObjectProperties.PresentValueOverride;
using Torrinor.BusinessDomains.SystemObjectProperties.Units;
using Torrinor.BusinessDomains.SystemObjectProperties.ValueEditing;
using Torrinor.BusinessDomains.SystemObjectProperties.ValueReading;
using Torrinor.BusinessDomains.Systems;
using Torrinor.BusinessDomains.UserSettings;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.BusinessDomains.Users.Permissions.Legacy;
using Torrinor.BusinessDomains.Users.PermittedSystems;
using Torrinor.CrossCuttingServices.ApplicationLocalization;
using Torrinor.CrossCuttingServices.FileIO;
using Torrinor.CrossCuttingServices.FileSystemUtilities;
using Torrinor.CrossCuttingServices.HexColours;
using Torrinor.CrossCuttingServices.Json;
using Torrinor.Communications.WCF.Contracts;
using Torrinor.Communications.WCF.NavigationGroups.RenderingService;
using Torrinor.Communications.WCF.Proxies.NavigationGroups;
using Torrinor.DataPersistence.AlarmHistory;
using Torrinor.DataPersistence.Animations;
using Torrinor.DataPersistence.Animations.UploadedAnimations;
using Torrinor.DataPersistence.Descriptors;
using Torrinor.DataPersistence.FileUploads;
using Torrinor.DataPersistence.NavigationGroups;
using Torrinor.DataPersistence.NavigationTrees;
using Torrinor.DataPersistence.Sites.Systems;
using Torrinor.DataPersistence.TaskFeedback;
using Torrinor.DataPersistence.Users.Permissions;
using Torrinor.DataPersistence.Users.PermittedSystems;
using Torrinor.DataPersistence.Users.Roles;
using Torrinor.DataPersistence.UsersSettings;
using Torrinor.MvcInfrastructure;
using Torrinor.WebApp.AuditLogging;
using Torrinor.WebApp.BootStrapper.NavigationGroups;
using Torrinor.WebApp.BootStrapper.SystemConfiguration;
using Torrinor.WebApp.BootStrapper.Users;
using Torrinor.WebApp.Components;
using Torrinor.WebApp.Controllers.AlarmHistory;
using Torrinor.WebApp.MVCInfrastructure;
using Torrinor.WebApp.NavigationGroups;
using Torrinor.WebApp.Session;
using Torrinor.WebView.DataPersistence.Logs;
using RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Components.Logger;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.Audit_Logging;
using RCWebviewServiceLib;
using System.Reflection;
using System.Web;

namespace Torrinor.WebApp.AppStart;

/// <summary>
/// Static holder with no fields, so each call to BuildConfiguration yields a fresh, independent
/// container.
/// </summary>
public static class WebAppAutofacConfiguration
{
	/// <summary>
	/// The returned resolver owns the built container, and request-scoped components are resolved
	/// from the per-request child scopes that the Autofac MVC integration creates.
	/// </summary>
	public static AutofacDependencyResolver BuildConfiguration()
	{
		ContainerBuilder containerBuilder = new ContainerBuilder();
		// Every controller in the web app's assembly is registered; PropertiesAutowired also fills
		// public settable properties on them from the container, not only constructor parameters.
		containerBuilder.RegisterControllers(typeof(MvcApplication).Assembly).PropertiesAutowired();
		// Adds the Autofac MVC registrations for web abstractions such as HttpContextBase and
		// HttpRequestBase, so services can take the current request's objects as constructor
		// parameters.
		containerBuilder.RegisterModule<AutofacWebTypesModule>();
		// One DatabaseAccessor per HTTP request is shared by every component in that request that
		// asks for IDatabaseAccessor, including the two log builder wrappers whose parameters are
		// built by hand further down.
		containerBuilder.RegisterType<DatabaseAccessor>().As<IDatabaseAccessor>().InstancePerHttpRequest();
		// The lambda registrations further down create their own DatabaseAccessProvider rather
		// than taking this per-request one.
		containerBuilder.RegisterType<DatabaseAccessProvider>().As<IDatabaseAccessorProvider>().InstancePerHttpRequest();
		// Helper order matters only where two helpers register the same service, because the later
		// one becomes the default. IWebview is registered in both the live data and navigation
		// group helpers, and RCWebViewDBLibrary's IExceptionLogger in both the alarm API and
		// utility helpers, where the utility lambda wins because that helper runs last.
		RegisterAnimationConductors(containerBuilder);
		RegisterAuditLoggingServices(containerBuilder);
		RegisterChangeApprovalServices(containerBuilder);
		RegisterExceptionLoggingServices(containerBuilder);
		RegisterFileSystemServices(containerBuilder);
		RegisterMVCInfrastructure(containerBuilder);
		RegisterAlarmHistoryConductors(containerBuilder);
		RegisterAlarmApiConductors(containerBuilder);
		RegisterNavigationGroupConductors(containerBuilder);
		RegisterNavigationTreeServices(containerBuilder);
		RegisterLiveDataConductors(containerBuilder);
		RegisterUserSettingsServices(containerBuilder);
		RegisterUtiltyServices(containerBuilder);
		RegisterTaskFeedbackServices(containerBuilder);
		// Registers Autofac's MVC filter provider, which injects properties into filter attributes
		// from the container when actions run.
		containerBuilder.RegisterFilterProvider();
		// Components are constructed only when resolved, so an unsatisfiable constructor surfaces
		// at resolve time; only the MapPath calls and the AutoMapper configuration have already
		// run eagerly during the helpers.
		return new AutofacDependencyResolver(containerBuilder.Build());
	}

	/// <summary>
	/// Registers the current-alarms services and the site and system lookups they use. Its
	/// ExceptionLogDatabaseStore registration is later replaced as the default IExceptionLogger by
	/// the utility helper's lambda, though both remain when all implementations are resolved.
	/// </summary>
	private static void RegisterAlarmApiConductors(ContainerBuilder builder)
	{
		builder.RegisterType<ExceptionLogDatabaseStore>().As<RCWebViewDBLibrary.Components.Logger.IExceptionLogger>().InstancePerHttpRequest();
		builder.RegisterType<CurrentAlarmsService>().As<ICurrentAlarmsService>().InstancePerHttpRequest();
		builder.RegisterType<AlarmDescriptionExtender>().As<IAlarmDescriptionExtender>().InstancePerHttpRequest();
		builder.RegisterType<CurrentAlarmsProvider>().As<ICurrentAlarmsProvider>().InstancePerHttpRequest();
		builder.RegisterType<DefaultPreferencesRetriever>().As<IDefaultPreferencesRetriever>().InstancePerHttpRequest();
		// SiteAccessor is exposed only as ISiteIdFinder; UserAccessor and SitesSystemContext below
		// have no As clause, so they resolve only by their concrete type.
		builder.RegisterType<SiteAccessor>().As<ISiteIdFinder>().InstancePerHttpRequest();
		builder.RegisterType<UserAccessor>().InstancePerHttpRequest();
		builder.RegisterType<SitesSystemContext>().InstancePerHttpRequest();
		// GetSystemIdsOnSite is also registered as ISitePathProvider with lifetime-scope sharing
		// in the navigation tree helper; the two registrations produce separate instances.
		builder.RegisterType<GetSystemIdsOnSite>().As<ISiteConfigurationAccessor>().InstancePerHttpRequest();
		builder.RegisterType<SystemsAccessor>().As<IGetAllSystemIds>().InstancePerHttpRequest();
	}

	/// <summary>
	/// Wires alarm history data access and the automatic and manual cleanup services, each one
	/// instance per request, so repeated resolution within a request returns the same object.
	/// </summary>
	private static void RegisterAlarmHistoryConductors(ContainerBuilder builder)
	{
		builder.RegisterType<AlarmHistoryDataAccessorFactory>().InstancePerHttpRequest();
		builder.RegisterType<AutomaticConfigurationServiceContainer>().As<IAutomaticConfigurationServiceContainer>().InstancePerHttpRequest();
		builder.RegisterType<AlarmHistoryDataAccessor>().As<IAlarmHistoryDataAccessor>().InstancePerHttpRequest();
		builder.RegisterType<AlarmHistoryContext>().InstancePerHttpRequest();
		builder.RegisterType<CleanupStatusChecker>().As<IAlarmHistoryCleanupStatusChecker>().InstancePerHttpRequest();
		builder.RegisterType<ManualCleanupServiceContainer>().As<IManualCleanupServiceContainer>().InstancePerHttpRequest();
		builder.RegisterType<CleanupExecuter>().As<IAlarmHistoryManualCleanupExecuter>().InstancePerHttpRequest();
	}

	/// <summary>
	/// Registers animation file access, upload, extraction, details and listing services around a
	/// single upload folder.
	/// </summary>
	private static void RegisterAnimationConductors(ContainerBuilder builder)
	{
		// MapPath runs now, during BuildConfiguration, not per request, so HttpContext.Current
		// must be set when the container is built; with no current context this line throws. The
		// physical path is captured by the lambda below and reused for every request.
		string animationDirectory = HttpContext.Current.Server.MapPath("~/Uploads/Animations");
		// A lambda is needed because AnimationPathProvider takes the folder path string, which the
		// container could not supply on its own.
		builder.Register((IComponentContext app) => new AnimationPathProvider(animationDirectory)).As<IAnimationPathProvider>().InstancePerHttpRequest();
		builder.RegisterType<AnimationFileReader>().As<IAnimationFileReader>().InstancePerHttpRequest();
		// Autofac tracks sharing per registration, so a request needing both IAnimationFileReader
		// and IAnimationModificationDetailsProvider gets two separate AnimationFileReader objects.
		builder.RegisterType<AnimationFileReader>().As<IAnimationModificationDetailsProvider>().InstancePerHttpRequest();
		builder.RegisterType<AnimationFileWriter>().As<IAnimationFileWriter>().InstancePerHttpRequest();
		builder.RegisterType<AnimationLoader>().As<IAnimationLoader>().InstancePerHttpRequest();
		builder.RegisterType<AnimationUploader>().As<IAnimationUploader>().InstancePerHttpRequest();
		builder.RegisterType<DialogConfigLoader>().As<IAnimationDialogConfigLoader>().InstancePerHttpRequest();
		builder.RegisterType<RCAExtractor>().As<IRCAExtractor>().InstancePerHttpRequest();
		builder.RegisterType<AnimationDetailsProvider>().As<IAnimationDetailsProvider>().InstancePerHttpRequest();
		builder.RegisterType<ExceptionLogger>().As<Torrinor.BusinessDomains.Animations.IExceptionLogger>().InstancePerHttpRequest();
		builder.RegisterType<UploadedAnimations>().As<IUploadedAnimations>().InstancePerHttpRequest();
		builder.RegisterType<AnimationListProvider>().As<IAnimationListProvider>().InstancePerHttpRequest();
	}

	/// <summary>
	/// Registers audit log builders and loggers. The two log builder wrappers need an
	/// IWebviewObjectAccessor, which each registration builds by hand through a ResolvedParameter
	/// instead of resolving it.
	/// </summary>
	private static void RegisterAuditLoggingServices(ContainerBuilder builder)
	{
		builder.RegisterType<RCWebViewDBLibrary.Database_Accessors.Audit_Logging.DescriptorsAccessor>().As<RCWebViewDBLibrary.Database_Accessors.Audit_Logging.IDescriptorsAccessor>().InstancePerHttpRequest();
		// SystemInfoAccessor is registered here as itself and again below as ISystemInfoAccessor;
		// as separate registrations, the two services yield different instances in one request.
		builder.RegisterType<SystemInfoAccessor>().InstancePerHttpRequest();
		builder.RegisterType<SigningAuditLogger>().As<IAuditLogger>().InstancePerHttpRequest();
		builder.RegisterType<SigningAuditLoggerContext>().InstancePerHttpRequest();
		builder.RegisterType<AuditContext>().As<IAuditLoggingContext>().InstancePerHttpRequest();
		builder.RegisterType<NavigationGroupLiveDataLogBuilder>().As<INavigationGroupLiveDataLogBuilder>().InstancePerHttpRequest();
		builder.RegisterType<NavigationGroupLiveDataAuditLogger>().As<INavigationGroupLiveDataAuditLogger>().InstancePerHttpRequest();
		builder.RegisterType<SystemObjectLogBuilderWrapper>().As<ISystemObjectLogBuilder>().InstancePerHttpRequest();
		builder.RegisterType<SystemInfoAccessor>().As<ISystemInfoAccessor>().InstancePerHttpRequest();
		// The predicate matches only the constructor parameter typed IWebviewObjectAccessor; every
		// other parameter of NavigationGroupLogBuilderWrapper is resolved normally. The value
		// delegate runs each time a wrapper is created, which is once per request.
		builder.RegisterType<NavigationGroupLogBuilderWrapper>().WithParameter(new ResolvedParameter((ParameterInfo pi, IComponentContext ctx) => pi.ParameterType == typeof(IWebviewObjectAccessor), delegate(ParameterInfo pi, IComponentContext ctx)
		{
			IDatabaseAccessor service = null;
			// Resolving through ctx yields the same per-request DatabaseAccessor that other
			// components receive, so the navigation group accessor works on the request's shared
			// database access object.
			object obj = ctx.Resolve(typeof(IDatabaseAccessor));
			if (obj != null && obj is IDatabaseAccessor databaseAccessor)
			{
				service = databaseAccessor;
			}
			// When the resolved object is null or not an IDatabaseAccessor, a new DatabaseAccessor
			// is made that is not shared with the rest of the request.
			if (service == null)
			{
				service = new DatabaseAccessor();
			}
			return new NavigationGroupAccessor(service);
		})).As<INavigationGroupConfigurationLogBuilder>().InstancePerHttpRequest();
		builder.RegisterType<NavigationGroupConfigurationAuditLogger>().As<INavigationGroupConfigurationAuditLogger>().InstancePerHttpRequest();
		builder.RegisterType<NavigationTreeItemAuditLogger>().As<INavigationTreeItemAuditLogger>().InstancePerHttpRequest();
		// Same parameter substitution as above, but supplying a NavigationTreeAccessor; this
		// wrapper has no As clause, so consumers must ask for NavigationTreeLogBuilderWrapper
		// itself.
		builder.RegisterType<NavigationTreeLogBuilderWrapper>().WithParameter(new ResolvedParameter((ParameterInfo pi, IComponentContext ctx) => pi.ParameterType == typeof(IWebviewObjectAccessor), delegate(ParameterInfo pi, IComponentContext ctx)
		{
			IDatabaseAccessor service = null;
			object obj = ctx.Resolve(typeof(IDatabaseAccessor));
			if (obj != null && obj is IDatabaseAccessor databaseAccessor)
			{
				service = databaseAccessor;
			}
			if (service == null)
			{
				service = new DatabaseAccessor();
			}
			return new NavigationTreeAccessor(service);
		})).InstancePerHttpRequest();
	}

	private static void RegisterChangeApprovalServices(ContainerBuilder builder)
	{
		builder.RegisterType<ChangeRequestValidatorWrapper>().As<IChangeRequestValidator>().InstancePerHttpRequest();
	}

	/// <summary>
	/// ExceptionLogContext has no As clause and is resolvable only by its concrete type.
	/// </summary>
	private static void RegisterExceptionLoggingServices(ContainerBuilder builder)
	{
		builder.RegisterType<ExceptionLogAccessor>().As<IExceptionLogDataAccessor>().InstancePerHttpRequest();
		builder.RegisterType<ExceptionLogContext>().InstancePerHttpRequest();
	}

	private static void RegisterFileSystemServices(ContainerBuilder builder)
	{
		// FileSystemAccessor is registered once per interface, so a component taking both
		// IFileSystemWriter and IFileSystemReader receives two separate accessors rather than one
		// shared object.
		builder.RegisterType<FileSystemAccessor>().As<IFileSystemWriter>().InstancePerHttpRequest();
		builder.RegisterType<FileSystemAccessor>().As<IFileSystemReader>().InstancePerHttpRequest();
	}

	/// <summary>
	/// Registers display and edit value builders, mnemonic parsing, priority array relinquishing
	/// and the live data read, write and notify services.
	/// </summary>
	private static void RegisterLiveDataConductors(ContainerBuilder builder)
	{
		builder.RegisterType<DisplayValueFromPRPointParserFactory>().As<IDisplayValueBuilderFactory>().InstancePerHttpRequest();
		// InstancePerLifetimeScope rather than per request: inside a request it is still one
		// instance per request scope, but it can also be resolved from the root container, where
		// that instance then lives as long as the container.
		builder.RegisterType<EditableValueBuilder>().As<IEditableValueBuilder>().InstancePerLifetimeScope();
		builder.RegisterType<SystemObjectUpdaterProvider>().As<ISystemObjectUpdaterProvider>().InstancePerHttpRequest();
		builder.RegisterType<MnemonicParser>().As<IMnemonicParser>().InstancePerHttpRequest();
		builder.RegisterType<SystemDataProcessor>().As<ISystemDataProcessor>().InstancePerHttpRequest();
		builder.RegisterType<Webview>().As<IWebview>().InstancePerHttpRequest();
		builder.RegisterType<LinkedObjectParser>().As<ILinkedObjectParser>().InstancePerHttpRequest();
		builder.RegisterType<HasDisplayValueProvider>().As<IHasDisplayValueProvider>().InstancePerHttpRequest();
		builder.RegisterType<ObjectSupportsValuesProvider>().As<IObjectSupportsValuesProvider>().InstancePerHttpRequest();
		builder.RegisterType<PriorityArrayRelinquisher>().As<IPRPointPriorityArrayRelinquisher>().InstancePerHttpRequest();
		// ISystemObjectUpdaterProvider is registered again with the same type and lifetime; the
		// later registration is the default, and resolving all implementations returns two.
		builder.RegisterType<SystemObjectUpdaterProvider>().As<ISystemObjectUpdaterProvider>().InstancePerHttpRequest();
		builder.RegisterType<NotifyNavigationGroupEvents>().As<INotifyNavigationGroupEvents>().InstancePerHttpRequest();
		builder.RegisterType<ReadNavigationGroupLiveData>().As<IReadNavigationGroupLiveData>().InstancePerHttpRequest();
		builder.RegisterType<WriteNavigationGroupLiveData>().As<IWriteNavigationGroupLiveData>().InstancePerHttpRequest();
		builder.RegisterType<PRPointDataContract>().As<ILivePointData>().InstancePerHttpRequest();
		builder.RegisterType<NavigationGroupsLiveDataClientFactory>().As<INavigationGroupsLiveDataClientFactory>().InstancePerHttpRequest();
		builder.RegisterType<PointReportReader>().InstancePerHttpRequest();
		builder.RegisterType<RendererLiveDataProvider>().As<IRendererLiveDataProvider>().InstancePerHttpRequest();
	}

	/// <summary>
	/// Registers session reading, path and URL readers, and two filter attribute types as
	/// themselves.
	/// </summary>
	private static void RegisterMVCInfrastructure(ContainerBuilder builder)
	{
		builder.RegisterType<AuthorizationContextParameterExtractor>().As<IAuthorizationContextParameterExtractor>().InstancePerHttpRequest();
		builder.RegisterType<SessionReader>().As<ISessionReader>().InstancePerHttpRequest();
		builder.RegisterType<CSRFValidationFilterAttribute>().InstancePerHttpRequest();
		builder.RegisterType<SessionValidationFilterAttribute>().InstancePerHttpRequest();
		// WebAppPathReader is registered separately for each of its two interfaces, giving two
		// instances per request when both are needed.
		builder.RegisterType<WebAppPathReader>().As<IWebAppPathReader>().InstancePerHttpRequest();
		builder.RegisterType<WebAppPathReader>().As<IWebAppUrlAuthorityReader>().InstancePerHttpRequest();
		// UsingConstructor forces the constructor that takes exactly one IWebAppPathReader, even
		// if a longer one could be satisfied; if no such constructor exists, resolving IAppUrl
		// throws. The reader comes from the registration above.
		builder.RegisterType<AppUrl>().UsingConstructor(typeof(IWebAppPathReader)).As<IAppUrl>()
			.InstancePerHttpRequest();
		// Same constructor choice for IAppNameProvider; as a separate registration it creates its
		// own AppUrl instance.
		builder.RegisterType<AppUrl>().UsingConstructor(typeof(IWebAppPathReader)).As<IAppNameProvider>()
			.InstancePerHttpRequest();
		// No As clause, so WebAppSessionFactory is resolved by its concrete type and reused within
		// a lifetime scope.
		builder.RegisterType<WebAppSessionFactory>().InstancePerLifetimeScope();
	}

	/// <summary>
	/// Registers what navigation groups use: localization, rendering managers and service
	/// accessors, node configuration, permissions, descriptors and data access. Several services
	/// here repeat registrations from other helpers or from this one; for each, the last
	/// registration made is the default.
	/// </summary>
	private static void RegisterNavigationGroupConductors(ContainerBuilder builder)
	{
		// The ExceptionLogger type is registered once per consuming interface here and in other
		// helpers; each registration yields its own instance per request.
		builder.RegisterType<ExceptionLogger>().As<Torrinor.BusinessDomains.NavigationGroups.IExceptionLogger>().InstancePerHttpRequest();
		builder.RegisterType<ApplicationLocalization.ApplicationLocalization>().As<IApplicationLocalization>().InstancePerHttpRequest();
		builder.RegisterType<LocalizationManager>().As<ILocalizationManager>().InstancePerHttpRequest();
		builder.RegisterType<UnitLocalizer>().As<IUnitLocalizer>().InstancePerHttpRequest();
		builder.RegisterType<ErrorMessageLocalizer>().As<IErrorMessageLocalizer>().InstancePerHttpRequest();
		builder.RegisterType<PresentValueOverrideLocalizer>().As<IPresentValueOverrideLocalizer>().InstancePerHttpRequest();
		builder.RegisterType<LiveSystemDataEditor>().As<ISystemDataEditor>().InstancePerLifetimeScope();
		builder.RegisterType<LiveDataEditor>().As<ILiveDataEditor>().InstancePerHttpRequest();
		builder.RegisterType<GroupRenderingManager>().As<IGroupRenderingManager>().InstancePerHttpRequest();
		builder.RegisterType<TextNodeConfigurationManager>().As<ITextNodeConfigurationManager>().InstancePerHttpRequest();
		builder.RegisterType<TextNodeRenderingManager>().As<ITextNodeRenderingManager>().InstancePerHttpRequest();
		builder.RegisterType<AnimationNodeRenderingBuilder>().As<IAnimationNodeRenderingBuilder>().InstancePerHttpRequest();
		builder.RegisterType<Torrinor.Communications.WCF.NavigationGroups.RenderingService.AnimationNodeRenderingServiceAccessor>().As<IAnimationNodeRenderingServiceAccessor>().InstancePerHttpRequest();
		builder.RegisterType<SystemObjectActionParser>().InstancePerHttpRequest();
		builder.RegisterType<AnimationNodeConfigurationManager>().As<IAnimationNodeConfigurationManager>().InstancePerHttpRequest();
		builder.RegisterType<AnimationCustomFileCopier>().As<IAnimationCustomFileCopier>().InstancePerHttpRequest();
		builder.RegisterType<NavigationGroupPermissionsProvider>().As<INavigationGroupPermissionsProvider>().InstancePerHttpRequest();
		// UserPermissions is exposed here per request as INavigationGroupPermissions and again in
		// the user settings helper per lifetime scope as IUserPermissionsVerifier; the two are
		// separate instances.
		builder.RegisterType<UserPermissions>().As<INavigationGroupPermissions>().InstancePerHttpRequest();
		builder.RegisterType<UsersSecurityAccessor>().As<IUsersSecurityAccessor>().InstancePerHttpRequest();
		builder.RegisterType<PermittedSystemsAccessor>().As<IPermittedSystemsAccessor>().InstancePerHttpRequest();
		builder.RegisterType<UserRolesAccessor>().As<IRolesSystemsDataAccessor>().InstancePerHttpRequest();
		builder.RegisterType<NavigationGroupResources>().As<INavigationGroupResources>().InstancePerHttpRequest();
		builder.RegisterType<UserRolesContext>().InstancePerHttpRequest();
		builder.RegisterType<PermittedSystemsContext>().InstancePerHttpRequest();
		// Repeats the SitesSystemContext self registration from the alarm API helper with the same
		// lifetime; this later one becomes the default.
		builder.RegisterType<SitesSystemContext>().InstancePerHttpRequest();
		builder.RegisterType<DescriptorsProvider>().As<INavigationGroupDescriptorsProvider>().InstancePerHttpRequest();
		builder.RegisterType<Torrinor.DataPersistence.Descriptors.DescriptorsAccessor>().As<Torrinor.BusinessDomains.Descriptors.IDescriptorsAccessor>().InstancePerHttpRequest();
		builder.RegisterType<DescriptorsContext>().InstancePerHttpRequest();
		// InstancePerDependency creates a new DescriptorsContextProvider for every component that
		// takes one, unlike the per-request types around it.
		builder.RegisterType<DescriptorsContextProvider>().InstancePerDependency();
		// Repeats the IWebview registration from the live data helper, which ran earlier, so this
		// one is the default.
		builder.RegisterType<Webview>().As<IWebview>().InstancePerHttpRequest();
		builder.RegisterType<NavigationGroupDatabaseContextProvider>().As<INavigationGroupDatabaseContextProvider>().InstancePerHttpRequest();
		builder.RegisterType<NavigationGroupMnemonicProvider>().As<INavigationGroupMnemonicProvider>().InstancePerHttpRequest();
		// The lambda builds the text node accessor from new objects rather than resolving them, so
		// its context provider and DatabaseAccessProvider are not the per-request instances other
		// components receive.
		builder.Register((IComponentContext ngda) => new TextNodeDatabaseAccessor(new HexColourFormatter(), new NavigationGroupDatabaseContextProvider(new DatabaseAccessProvider()))).As<ITextNodeDataAccessor>().InstancePerHttpRequest();
		// Like the animation folder, this MapPath call runs during BuildConfiguration and needs a
		// current HttpContext; the physical path is captured by the lambda below.
		string workingDirectory = HttpContext.Current.Server.MapPath("~/Uploads/NavGroup");
		// NavigationGroupAttributesQueries receives hand-made context provider and image reader
		// objects plus the captured folder path, so it shares neither with the registered
		// FileSystemImageReader nor with the request's database providers.
		builder.Register((IComponentContext ngaq) => new NavigationGroupAttributesQueries(new NavigationGroupDatabaseContextProvider(new DatabaseAccessProvider()), new FileSystemImageReader(), workingDirectory)).As<INavigationGroupAttributesProvider>().InstancePerHttpRequest();
		builder.RegisterType<AnimationNodeDataAccessorFactory>().As<IAnimationNodeDataAccessorFactory>().InstancePerHttpRequest();
		builder.RegisterType<AnimationNodeUpdaterFactory>().InstancePerHttpRequest();
		builder.RegisterType<LinkedObjectParser>().As<ILinkedObjectParser>().InstancePerHttpRequest();
		builder.RegisterType<HasDisplayValueProvider>().As<IHasDisplayValueProvider>().InstancePerHttpRequest();
		builder.RegisterType<ObjectSupportsValuesProvider>().As<IObjectSupportsValuesProvider>().InstancePerHttpRequest();
		builder.RegisterType<NavigationGroupSiteIdFromAuthorizationContextExtractor>().As<ISiteIdFromAuthorizationContextExtractor>().InstancePerHttpRequest();
		builder.RegisterType<NavigationGroupSiteAccessor>().As<INavigationGroupSiteAccessor>().InstancePerHttpRequest();
		builder.RegisterType<AnimationNodeQueries>().As<IAnimationNodeConfigurationProvider>().InstancePerHttpRequest();
		// Second registration of INavigationGroupDatabaseContextProvider in this helper with the
		// same type and lifetime; it is the default.
		builder.RegisterType<NavigationGroupDatabaseContextProvider>().As<INavigationGroupDatabaseContextProvider>().InstancePerHttpRequest();
		builder.RegisterType<RenderingServiceClientFactory>().As<IRenderingServiceClientFactory>().InstancePerHttpRequest();
		builder.RegisterType<Torrinor.Communications.WCF.NavigationGroups.RenderingService.AnimationNodeRenderingServiceAccessor>().As<IAnimationNodeRenderingServiceAccessor>().InstancePerHttpRequest();
		builder.RegisterType<Torrinor.Communications.WCF.NavigationGroups.RenderingService.TextNodeRenderingServiceAccessor>().As<ITextNodeRenderingServiceAccessor>().InstancePerHttpRequest();
	}

	/// <summary>
	/// Registers cached navigation tree services, mostly with lifetime-scope sharing, plus a
	/// per-request exception logger and tree updater.
	/// </summary>
	private static void RegisterNavigationTreeServices(ContainerBuilder builder)
	{
		builder.RegisterType<GetSystemIdsOnSite>().As<ISitePathProvider>().InstancePerLifetimeScope();
		// ICachedTreeFactory is registered twice in this helper with the same type and lifetime;
		// the second is the default.
		builder.RegisterType<CachedTreeFactory>().As<ICachedTreeFactory>().InstancePerLifetimeScope();
		builder.RegisterType<CachedClientTreeBuildingItemsSource>().As<IClientTreeBuildingItemsSource>().InstancePerLifetimeScope();
		builder.RegisterType<NavigationTreesQueries>().As<ICachedNavigationTreeAccessor>().InstancePerLifetimeScope();
		builder.RegisterType<CachedTreeFactory>().As<ICachedTreeFactory>().InstancePerLifetimeScope();
		builder.RegisterType<NavigationTreeOperationsManager>().As<INavigationTreeOperationsManager>().InstancePerLifetimeScope();
		// NavigationTreesCommands has one registration per interface, so copying and resetting in
		// one scope use separate instances.
		builder.RegisterType<NavigationTreesCommands>().As<INavigationTreeCopier>().InstancePerLifetimeScope();
		builder.RegisterType<NavigationTreesCommands>().As<IResetClientSiteTree>().InstancePerLifetimeScope();
		builder.RegisterType<NavigationTreesDatabaseContextProvider>().As<INavigationTreesDatabaseContextProvider>().InstancePerLifetimeScope();
		builder.RegisterType<TreeBuildingServiceClientFactory>().As<ITreeBuildingServiceClientFactory>().InstancePerLifetimeScope();
		builder.RegisterType<UpdatedTreeItemFactory>().As<IUpdatedTreeItemFactory>().InstancePerLifetimeScope();
		builder.RegisterType<NavigationTreeItemDatabaseWriter>().As<INavigationTreeItemDatabaseWriter>().InstancePerLifetimeScope();
		builder.RegisterType<ExceptionLogger>().As<Torrinor.BusinessDomains.NavigationTrees.IExceptionLogger>().InstancePerHttpRequest();
		builder.RegisterType<NavigationTreeUpdater>().As<INavigationTreeUpdater>().InstancePerHttpRequest();
	}

	private static void RegisterTaskFeedbackServices(ContainerBuilder builder)
	{
		builder.RegisterType<TaskFeedbackAccessor>().As<ITaskFeedbackAccessor>().InstancePerLifetimeScope();
		builder.RegisterType<TaskFeedbackDatabaseContextProvider>().As<ITaskFeedbackDatabaseContextProvider>().InstancePerLifetimeScope();
	}

	/// <summary>
	/// Registers widget types, user info, permission checks, permitted systems validation, user
	/// settings and help file access.
	/// </summary>
	private static void RegisterUserSettingsServices(ContainerBuilder builder)
	{
		builder.RegisterType<WidgetTypeProxy>().As<IWidgetTypeProxy>().InstancePerLifetimeScope();
		builder.RegisterType<UserInfoFactory>().As<IUserInfoFactory>().InstancePerLifetimeScope();
		builder.RegisterType<UserPermissions>().As<IUserPermissionsVerifier>().InstancePerLifetimeScope();
		builder.RegisterType<UsersPermittedSystemsValidator>().As<IPermittedSystemsValidator>().InstancePerHttpRequest();
		builder.RegisterType<UserSettingsAccessor>().As<IUserSettingsAccessor>().InstancePerHttpRequest();
		builder.RegisterType<UploadedFileAccessor>().As<IUploadedHelpFileAccessor>().InstancePerHttpRequest();
	}

	/// <summary>
	/// Registers JSON conversion, the AutoMapper mapper, current user and request context, image
	/// reading, the database exception logger and upload file access.
	/// </summary>
	private static void RegisterUtiltyServices(ContainerBuilder builder)
	{
		// JsonConverter is registered once per interface, giving separate instances for
		// IJsonDeserializer and IJsonConverter within a scope.
		builder.RegisterType<CrossCuttingServices.Json.JsonConverter>().As<IJsonDeserializer>().InstancePerLifetimeScope();
		builder.RegisterType<CrossCuttingServices.Json.JsonConverter>().As<IJsonConverter>().InstancePerLifetimeScope();
		builder.RegisterType<JsonContentResultBuilder>().As<IJsonContentResultBuilder>().InstancePerLifetimeScope();
		// The AutoMapper configuration is created immediately, once per BuildConfiguration call,
		// so any exception it throws stops the container from being built.
		MapperConfiguration mc = new AutoMapperConfigurationFactory().CreateConfiguration();
		// SingleInstance shares one Mapper over the captured configuration across all requests for
		// the container's lifetime.
		builder.Register((IComponentContext m) => new Mapper(mc)).As<IMapper>().SingleInstance();
		builder.RegisterType<WebAppUserInfoProvider>().As<ICurrentUserProvider>().InstancePerHttpRequest();
		builder.RegisterType<RequestContext>().As<IRequestContext>().InstancePerHttpRequest();
		builder.RegisterType<FileSystemImageReader>().As<IFileSystemImageReader>().InstancePerLifetimeScope();
		// Built from a fresh DatabaseAccessProvider rather than the per-request one; because this
		// helper runs after the alarm API helper, this registration replaces
		// ExceptionLogDatabaseStore as the default RCWebViewDBLibrary IExceptionLogger.
		builder.Register((IComponentContext exceptionLogger) => new ExceptionLogProvider().Get(new DatabaseAccessProvider().Get())).As<RCWebViewDBLibrary.Components.Logger.IExceptionLogger>().InstancePerHttpRequest();
		builder.RegisterType<SystemJobConfigurationFactory>().As<ISystemJobConfigurationFactory>().InstancePerHttpRequest();
		// Separate from the IUploadedHelpFileAccessor registration, so resolving
		// UploadedFileAccessor by its concrete type gives a different instance from the interface.
		builder.RegisterType<UploadedFileAccessor>().InstancePerHttpRequest();
		builder.RegisterType<UploadedFilesDatabaseContext>().InstancePerHttpRequest();
	}
}
