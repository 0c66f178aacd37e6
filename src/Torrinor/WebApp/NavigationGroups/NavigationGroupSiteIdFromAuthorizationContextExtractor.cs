/*
 * Finds the site that an MVC request belongs to, so site-access checks can be applied. It reads an
 * integer "groupId" or "nodeId" argument from the authorization context and asks the
 * navigation-group site accessor for that group's or node's site.
 */
using System.Web.Mvc;
using ActiveDirectoryLogin.MVCInfrastructure;
using Torrinor.DataPersistence.NavigationGroups;
using Torrinor.MvcInfrastructure;

namespace Torrinor.WebApp.NavigationGroups
	{
	public class NavigationGroupSiteIdFromAuthorizationContextExtractor : ISiteIdFromAuthorizationContextExtractor
		{
		private readonly IAuthorizationContextParameterExtractor parameterExtractor;
		private readonly INavigationGroupSiteAccessor siteAccessor;

		public
		NavigationGroupSiteIdFromAuthorizationContextExtractor(INavigationGroupSiteAccessor siteAccessor ,
															   IAuthorizationContextParameterExtractor parameterExtractor)
			{
			this.siteAccessor = siteAccessor;
			this.parameterExtractor = parameterExtractor;
			}

		public int? GetSiteIdFromAuthorizationContext( AuthorizationContext authorizationContext )
			{
			// groupId is checked first, so a request carrying both arguments is resolved by its
			// group.
			if( parameterExtractor.TryGetIntegerArgument( authorizationContext , "groupId" , out int groupId ) )
				{
				return siteAccessor.GetSiteIdForGroup( groupId );
				}

			if( parameterExtractor.TryGetIntegerArgument( authorizationContext , "nodeId" , out int nodeId ) )
				{
				return siteAccessor.GetSiteIdForNode( nodeId );
				}

			// Null when neither argument is present or parses as an integer.
			return null;
			}
		}
	}
