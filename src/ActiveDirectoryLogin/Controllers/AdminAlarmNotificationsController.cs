/*
 * Serves JSON endpoints for managing a site's alarm notification rules: listing alarm types,
 * rules, recipients and systems, and adding, replacing or deleting a rule together with its
 * dependent rows. Each action opens its own database context, checks that the site or rule exists,
 * and answers with an HttpResponse or HttpResponseWithData wrapped in a JSONResult. A rule owns
 * four kinds of child rows: alarm-type rows, system assignments, and user, role or email
 * destinations. The private DeleteDestinations clears destinations in its own context. LogUpdate
 * writes an audit entry after every successful write.
 */
using ActiveDirectoryLogin.Models.QueryClasses;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.AlarmNotification;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.CrossCuttingUtilities.AlphanumComparator;
using Torrinor.MvcInfrastructure;
using Torrinor.WebView.WebApp.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.SessionState;

namespace ActiveDirectoryLogin.Controllers {
    /// <summary>
    /// Read-only session state means these actions do not hold the exclusive session lock, so the
    /// actions must not write to the session.
    /// </summary>
    [SessionState( SessionStateBehavior.ReadOnly )]
    [SiteSystemAccessFilter]
    public class AdminAlarmNotificationsController : BaseController {

        /// <summary>
        /// Lists the alarm types configured for a site, found by joining each AlarmConfigType to
        /// its AlarmConfig and keeping those whose config belongs to siteId.
        /// </summary>
        [HttpGet]
        public ActionResult AlarmTypeData( int siteId ) {
            // The context is disposed when the block exits, including on the early returns.
            using(var ctx = new DatabaseAccessProvider().Get().Database)
            {
                // An unknown site returns status 513 inside the JSON body rather than an empty
                // list.
                if( ctx.Sites.Any( site => site.Id == siteId ) == false )
                {
                    return new JSONResult( new HttpResponse( 513, "Site does not exist." ) );
                }

                var alarmTypeConfigItems = ctx.GetTable<AlarmConfigType>();
                var alarmConfigItems = ctx.GetTable<AlarmConfig>();

                // The join, the site filter and the projection run as one database query.
                // AsEnumerable then moves the rest into memory, so the AlarmTypeItem constructor
                // and the custom comparer run in .NET code.
                var alarmTypes = alarmTypeConfigItems.Join(
                    alarmConfigItems,
                    alarmType => alarmType.AlarmConfigId,
                    alarmConfig => alarmConfig.Id,
                    ( alarmType, alarmConfig ) => new {
                        alarmType,
                        alarmConfig
                    } )
                    .Where( joined =>
                        joined.alarmConfig.SiteId == siteId )
                    .Select( joined =>
                        ( joined.alarmType ) ).AsEnumerable()
                    .Select( alarmTypeItem => new AlarmTypeItem( alarmTypeItem ) )
                    .OrderBy( alarm => (object)alarm.Type,
                        new AlphanumComparator() ).ToList();

                // A site that exists but has no alarm types is reported with status 502, not as a
                // successful empty list.
                if( alarmTypes.Any() == false )
                {
                    return new JSONResult( new HttpResponse( 502, "Alarm rule does not exist" ) );
                }
                return new JSONResult( new HttpResponseWithData( 200, "Success", alarmTypes ) );
            }
        }

        /// <summary>
        /// Reads all alarm rules for a site through AlarmRuleQuery, passing the optional "filter"
        /// request value along unchanged.
        /// </summary>
        [HttpGet]
        public ActionResult AlarmRules( int siteId )
        {
            // page 0 and takeCount -1 are passed to AlarmRuleQuery as they stand.
            var page = 0;
            var takeCount = -1;
            // Request.Params merges query string, form, cookie and server variables, so "filter"
            // can come from any of them. It is null when absent.
            var filter = Request.Params["filter"];

            var query = new AlarmRuleQuery( UserInfoFactory, siteId, page, takeCount, filter );
            return new JSONResult( query.GetAlarmRules() );
        }

        /// <summary>
        /// Removes the alarm rule with the given Id
        /// </summary>
        /// <param name="ruleId">The Id of the alarm rule</param>
        /// <returns>JSON Result</returns>
        [HttpDelete]
        [UserPermissionAuthorize( AllPermissions.Manage_Alarm_Notifications )]
        public ActionResult DeleteAlarmRules( int ruleId )
        {
            // Captured inside the using block so LogUpdate can run after the context is disposed.
            int siteId;
            using( var ctx = new DatabaseAccessProvider().Get().Database )
            {
                var rule = ctx.GetTable< AlarmNotificationRule >().Where(
                    alarm => alarm.Id == ruleId
                ).FirstOrDefault();
                if( rule == null )
                {
                    return new JSONResult( new HttpResponse( 502, "Alarm rule does not exist." ) );
                }
                siteId = rule.SiteId;

                // Existing alarm-type rows are queued for deletion. Any() skips the call when
                // there is nothing to remove.
                var alarmTypes = ctx.GetTable<AlarmTypeRule>().Where( type => type.AlarmNotificationRuleId == rule.Id );
                if( alarmTypes.Any() )
                {
                    ctx.GetTable<AlarmTypeRule>().DeleteAllOnSubmit(alarmTypes);
                }
                // DeleteDestinations uses its own context and calls SubmitChanges itself. The
                // destination rows are therefore committed before this context's SubmitChanges.
                DeleteDestinations( rule.Id );

                var systemsAssigned = ctx.GetTable< AlarmRuleSystem >().Where( ruleSystem =>
                    ruleSystem.AlarmNotificationRuleId == rule.Id );

                if( systemsAssigned.Any() )
                {
                    ctx.GetTable< AlarmRuleSystem >().DeleteAllOnSubmit( systemsAssigned );
                }

                // The rule is queued after its type and system rows, so one SubmitChanges removes
                // the rule and those children together.
                ctx.GetTable< AlarmNotificationRule >().DeleteOnSubmit( rule );
                ctx.SubmitChanges();
            }

            // Reached only when the rule existed and the deletes were submitted. The unknown-rule
            // path returns before logging.
            LogUpdate( CurrentUser.Id, siteId );
            return SuccessResponse();
        }

        /// <summary>
        /// Updates the given alarm rule
        /// </summary>
        /// <param name="updateAlarmRules">Alarm Rule Model</param>
        /// <returns>JSON Result</returns>
        [HttpPut]
        [UserPermissionAuthorize( AllPermissions.Manage_Alarm_Notifications )]
        public ActionResult UpdateAlarmRules( AlarmNotificationItem updateAlarmRules )
        {
            // Held outside the context so LogUpdate can run after the context is disposed.
            int siteId;
            using( var ctx = new DatabaseAccessProvider().Get().Database )
            {
                var rule = ctx.GetTable< AlarmNotificationRule >().Where(
                    alarm => alarm.Id == updateAlarmRules.Id
                ).FirstOrDefault();
                if( rule == null )
                {
                    return new JSONResult( new HttpResponse( 502, "Alarm rule does not exist." ) );
                }
                siteId = rule.SiteId;
                // Only Days, AllSystems and EnableHTML are copied onto the rule. SiteId and the
                // other fields on the stored row stay as they were.
                rule.Days = updateAlarmRules.Days;
                rule.AllSystems = updateAlarmRules.AllSystems;
                rule.EnableHTML = updateAlarmRules.EnableHTML;

                // The child collections are replaced, not merged. Every existing row is deleted,
                // then the rows in the model are inserted.
                var alarmTypes = ctx.GetTable<AlarmTypeRule>().Where( type => type.AlarmNotificationRuleId == rule.Id );
                if( alarmTypes.Any() )
                {
                    ctx.GetTable<AlarmTypeRule>().DeleteAllOnSubmit(alarmTypes);
                }

                // A null AlarmTypes leaves the rule with no alarm-type rows, because the old ones
                // were already queued for deletion.
                if( updateAlarmRules.AlarmTypes != null )
                {
                    var newAlarmTypes = new List<AlarmTypeRule>();
                    foreach( var alarmType in updateAlarmRules.AlarmTypes )
                    {
                        // Only the Type of each incoming alarm type is stored. Duplicate types in
                        // the model produce duplicate rows.
                        newAlarmTypes.Add( new AlarmTypeRule
                        {
                            AlarmNotificationRuleId = rule.Id,
                            AlarmType = alarmType.Type
                        } );
                    }
                    ctx.GetTable< AlarmTypeRule >().InsertAllOnSubmit( newAlarmTypes );
                }

                // Destinations are always cleared, even when the model carries none. A null
                // Destinations therefore leaves the rule with no recipients.
                DeleteDestinations( rule.Id );
                if( updateAlarmRules.Destinations != null )
                {
                    foreach( var destination in updateAlarmRules.Destinations )
                    {
                        // Each destination becomes a row in the table for its type. A type not
                        // named in the switch is skipped without error.
                        switch( destination.Type )
                        {
                            case AlarmDestination.AlarmDestinationType.User:
                                // For user and role destinations, destination.Id is stored as the
                                // UserId or RoleId.
                                var userAlarmRule = new UserAlarmRule
                                {
                                    AlarmNotificationRuleId = rule.Id,
                                    UserId = destination.Id
                                };
                                ctx.GetTable< UserAlarmRule >().InsertOnSubmit( userAlarmRule );
                                break;
                            case AlarmDestination.AlarmDestinationType.Role:
                                var roleAlarmRule = new RoleAlarmRule
                                {
                                    AlarmNotificationRuleId = rule.Id,
                                    RoleId = destination.Id
                                };
                                ctx.GetTable< RoleAlarmRule >().InsertOnSubmit( roleAlarmRule );
                                break;
                            case AlarmDestination.AlarmDestinationType.Email:
                                // Email destinations store DisplayName as the address, not Id.
                                var emailAlarmRule = new EmailAlarmRule
                                {
                                    AlarmNotificationRuleId = rule.Id,
                                    Email = destination.DisplayName
                                };
                                ctx.GetTable< EmailAlarmRule >().InsertOnSubmit( emailAlarmRule );
                                break;
                        }
                    }
                }

                // System assignments follow the same replace pattern as alarm types: delete all
                // existing, then insert the model's list.
                var systemsAssigned = ctx.GetTable< AlarmRuleSystem >().Where( ruleSystem =>
                    ruleSystem.AlarmNotificationRuleId == rule.Id );

                if( systemsAssigned.Any() )
                {
                    ctx.GetTable< AlarmRuleSystem >().DeleteAllOnSubmit( systemsAssigned );
                }

                // A null SystemsAssigned leaves no system rows. AllSystems is still taken from the
                // model above.
                if( updateAlarmRules.SystemsAssigned != null )
                {
                    var assignedSystems = new List<AlarmRuleSystem>();
                    foreach( var systemId in updateAlarmRules.SystemsAssigned )
                    {
                        assignedSystems.Add( new AlarmRuleSystem
                        {
                            AlarmNotificationRuleId = rule.Id,
                            SystemId = systemId
                        } );
                    }
                    ctx.GetTable< AlarmRuleSystem >().InsertAllOnSubmit( assignedSystems );
                }

                // One submit writes the rule's field changes and the type and system rows.
                // Destination rows were already written by DeleteDestinations and the inserts
                // above.
                ctx.SubmitChanges();
            }

            LogUpdate( CurrentUser.Id, siteId );
            return SuccessResponse();
        }

        /// <summary>
        /// Adds an alarm rule
        /// </summary>
        /// <param name="siteId">Site id of the currently selected site</param>
        /// <returns>JSON Response</returns>
        [HttpPost]
        [UserPermissionAuthorize( AllPermissions.Manage_Alarm_Notifications )]
        public ActionResult AddAlarmRules( int siteId )
        {
            // Creates a rule with fixed defaults for an existing site. The request carries no rule
            // content.
            using( var ctx = new DatabaseAccessProvider().Get().Database )
            {
                if( ctx.Sites.Any( site => site.Id == siteId ) == false )
                {
                    return new JSONResult( new HttpResponse( 513, "Site does not exist." ) );
                }

                // 127 + 127 evaluates to 254, which fits in a byte, so Convert.ToByte does not
                // throw. The rule starts with Days 254, AllSystems true and HTML mail off.
                var newRule = new AlarmNotificationRule
                {
                    Days = Convert.ToByte(127 + 127),
                    AllSystems = true,
                    EnableHTML = false,
                    SiteId = siteId
                };
                ctx.GetTable< AlarmNotificationRule >().InsertOnSubmit( newRule );
                // The rule is submitted first so that newRule.Id can be set on the child
                // alarm-type row.
                ctx.SubmitChanges();
                // Every new rule gets one alarm-type row with AlarmType 1, written in a second
                // submit.
                var newType = new AlarmTypeRule
                {
                    AlarmNotificationRuleId = newRule.Id,
                    AlarmType = 1
                };
                ctx.AlarmTypeRules.InsertOnSubmit( newType );
                ctx.SubmitChanges();
                // Unlike the update and delete actions, the audit entry is written while this
                // context is still open.
                LogUpdate( CurrentUser.Id, siteId );
            }

            return SuccessResponse();
        }

        /// <summary>
        /// Gathers the distinct recipients used by any rule of a site: roles first, then users,
        /// then email addresses.
        /// </summary>
        [HttpGet]
        public ActionResult AlarmRuleDestinations( int siteId )
        {
            var destinations = new List< AlarmDestination >();

            using( var ctx = new DatabaseAccessProvider().Get().Database )
            {
                // count numbers destinations across all three kinds, starting at 1. For example, 2
                // roles, 1 user and 1 email get numbers 1, 2, 3 and 4 in that order.
                int count = 1;
                if( ctx.Sites.Any( site => site.Id == siteId ) == false)
                {
                    return new JSONResult( new HttpResponse( 513, "Site does not exist." ) );
                }

                // Grouping on RoleId and taking First keeps one row per role, even when several of
                // the site's rules name the same role.
                var roleAlarmRules = ctx.GetTable< RoleAlarmRule >().Join(
                    ctx.GetTable< AlarmNotificationRule >(),
                    roleRule => roleRule.AlarmNotificationRuleId,
                    alarmRule => alarmRule.Id,
                    ( roleRule, alarmRule ) => new {
                        roleRule,
                        alarmRule
                    } )
                    .Where( joined =>
                        joined.alarmRule.SiteId == siteId )
                    .Select( joined =>
                         joined.roleRule )
                    .GroupBy( role => role.RoleId )
                    .Select( roleGroup => roleGroup.First() ).ToList();

                if( roleAlarmRules.Any() )
                {
                    foreach( var roleAlarmRule in roleAlarmRules )
                    {
                        // Each destination is built with an empty integer list and the next value
                        // of count.
                        destinations.Add( new AlarmDestination( roleAlarmRule, ctx, new List<int>(), count++ ) );
                    }
                }

                // Users are deduplicated by UserId in the same way. Their destinations are built
                // with UserInfoFactory.
                var userAlarmRules = ctx.GetTable< UserAlarmRule >().Join(
                    ctx.GetTable< AlarmNotificationRule >(),
                    userRule => userRule.AlarmNotificationRuleId,
                    alarmRule => alarmRule.Id,
                    ( userRule, alarmRule ) => new {
                        userRule,
                        alarmRule
                    } )
                    .Where( joined =>
                        joined.alarmRule.SiteId == siteId )
                    .Select( joined =>
                         joined.userRule )
                    .GroupBy( user => user.UserId )
                    .Select( userGroup => userGroup.First() ).ToList();

                if( userAlarmRules.Any() )
                {
                    foreach( var userAlarmRule in userAlarmRules )
                    {
                        destinations.Add( new AlarmDestination( UserInfoFactory, userAlarmRule, ctx, new List<int>(), count++ ) );
                    }
                }

                // Emails are deduplicated by the exact Email string, so values that differ only in
                // letter case can stay separate.
                var emailAlarmRules = ctx.GetTable< EmailAlarmRule >().Join(
                    ctx.GetTable< AlarmNotificationRule >(),
                    emailRule => emailRule.AlarmNotificationRuleId,
                    alarmRule => alarmRule.Id,
                    ( emailRule, alarmRule ) => new {
                        emailRule,
                        alarmRule
                    } )
                    .Where( joined =>
                        joined.alarmRule.SiteId == siteId )
                    .Select( joined =>
                         joined.emailRule )
                    .GroupBy( email => email.Email )
                    .Select( emailGroup => emailGroup.First() ).ToList();

                if( emailAlarmRules.Any() )
                {
                    foreach( var emailAlarmRule in emailAlarmRules )
                    {
                        destinations.Add( new AlarmDestination( emailAlarmRule, count++ ) );
                    }
                }
            }

            return new JSONResult( new HttpResponseWithData( 200, "Success", destinations ) );
        }

        /// <summary>
        /// Lists the distinct systems that appear in any rule's system assignments for a site.
        /// </summary>
        [HttpGet]
        public ActionResult AlarmRuleSystems( int siteId )
        {
            var systems = new List< AlarmSystem >();
            using( var ctx = new DatabaseAccessProvider().Get().Database )
            {
                if( ctx.Sites.Any( site => site.Id == siteId ) == false )
                {
                    return new JSONResult( new HttpResponse( 513, "Site does not exist." ) );
                }

                // The site filter uses the system's SiteId, not the rule's SiteId. Grouping by
                // system Id keeps each system only once.
                var systemAlarmRules = ctx.GetTable< AlarmRuleSystem >().Join(
                    ctx.GetTable< Systems >(),
                    systemRule => systemRule.SystemId,
                    system => system.Id,
                    ( systemRule, system ) => new {
                        systemRule,
                        system
                    } )
                    .Where( joined =>
                        joined.system.SiteId == siteId )
                    .Select( joined =>
                         joined.system )
                    .GroupBy( sys => sys.Id )
                    .Select( roleGroup => roleGroup.First() ).ToList();

                // When no rule assigns a system, an empty list is still returned with status 200.
                if( systemAlarmRules.Any() )
                {
                    foreach( var systemAlarmRule in systemAlarmRules )
                    {
                        systems.Add( new AlarmSystem( systemAlarmRule ) );
                    }
                }
            }

            return new JSONResult( new HttpResponseWithData( 200, "Success", systems ) );
        }
        #region Private Functions
        /// <summary>
        /// Queues deletion of every role, user and email destination for the rule, then submits at
        /// once in a context separate from the caller's.
        /// </summary>
        private void DeleteDestinations( int alarmRuleId )
        {
            using( var ctx = new DatabaseAccessProvider().Get().Database )
            {
                var roleRulesAssigned = ctx.GetTable< RoleAlarmRule >().Where( roleRule =>
                    roleRule.AlarmNotificationRuleId == alarmRuleId );

                // Each Any() check skips a DeleteAllOnSubmit when that destination table has no
                // rows for the rule.
                if( roleRulesAssigned.Any() )
                {
                    ctx.GetTable< RoleAlarmRule >().DeleteAllOnSubmit( roleRulesAssigned );
                }

                var userRulesAssigned = ctx.GetTable< UserAlarmRule >().Where( userRule =>
                    userRule.AlarmNotificationRuleId == alarmRuleId );

                if( userRulesAssigned.Any() )
                {
                    ctx.GetTable< UserAlarmRule >().DeleteAllOnSubmit( userRulesAssigned );
                }

                var emailRulesAssigned = ctx.GetTable< EmailAlarmRule >().Where( emailRule =>
                    emailRule.AlarmNotificationRuleId == alarmRuleId );

                if( emailRulesAssigned.Any() )
                {
                    ctx.GetTable< EmailAlarmRule >().DeleteAllOnSubmit( emailRulesAssigned );
                }
                ctx.SubmitChanges();
            }
        }
        /// <summary>
        /// Writes a site audit entry recording that the site's alarm distribution changed, with the
        /// caller's host address and user id.
        /// </summary>
        private void LogUpdate( int userId, int siteId )
        {
            // The same accessor is passed to both the log builder and the logger. It is disposed
            // after the entry is logged.
            using( var accessor = new DatabaseAccessProvider().Get() )
            {
                var builder = new AuditLogBuilderFactoryProvider().Get().GetSiteLogBuilder( accessor );
                builder.SetRequestInfo( Request.UserHostAddress, userId );
                builder.AlarmDistributionUpdated( siteId );
                new AuditLoggerProvider().GetLogger( accessor ).Log( builder.LogEntry );
            }
        }
        #endregion
    }
}
