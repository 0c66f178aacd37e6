using System.Linq;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.MvcInfrastructure;
using Torrinor.WebView.Core.Legacy;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules;
using Torrinor.WebView.Core.Legacy.EnterpriseSchedules.Utilities;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Torrinor.WebView.Core.Legacy.RCWebAppService;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ActiveDirectoryLogin.Controllers
{
    /// <summary>
    /// The session is read-only for these actions, so ASP.NET does not take the exclusive session
    /// lock, and requests from the same session can run alongside each other.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class BlockController : BaseController
    {
        #region Methods
        /// <summary>
        /// Looks up the enterprise schedule that owns the block. A result of -1 means nothing is
        /// added and nothing is logged. Otherwise a SchedulesManager built from the user's
        /// permissions and the site path adds the schedule, and its bool result picks the success
        /// or the error audit entry. UpdateBlock calls this once per added schedule, in parallel.
        /// </summary>
        private void AddSchedToBlock(int blockId, int schedID, string changeReason)
        {
            int entId = Torrinor.WebView.Core.Legacy.EnterpriseSchedules.EnterpriseSchedulerDBAccessor.GetEntIdFromBlock(blockId);
            if(entId != -1)
            {
                SchedulesManager sm = new SchedulesManager(UserPermissions, entId, AppUrl.SitePath);
                EnterpriseScheduleTreeNode data = EnterpriseSchedulerDBAccessor.GetSchedule(schedID);
                // validationResultMessage is only used on failure, where it becomes the error
                // details of the audit entry.
                if(!sm.AddSchedToBlock(blockId, data, out string validationResultMessage, CurrentUser.UserName))
                {
                    LogScheduleAddedToBlockErrorAuditEntry(CurrentUser.Id, data, validationResultMessage, changeReason);
                }
                else
                {
                    LogScheduleAddedToBlockAuditEntry(CurrentUser.Id, data, changeReason);
                }
            }
        }
        /// <summary>
        /// Removes a block row together with its mapping rows. A block id that does not exist does
        /// nothing.
        /// </summary>
        private void DeleteBlock(int blockId)
        {
            using (AdminConfigDataContext db = new DatabaseAccessProvider().Get().Database)
            {
                var found = db.Blocks.Where(block => block.Id == blockId).FirstOrDefault();
                if (found != null)
                {
                    // Hierarchy rows are matched on ChildBlockId, so every link that nests this
                    // block under a parent is removed.
                    var entries = db.HierarchicalBlockMaps.Where(hmap => hmap.ChildBlockId == blockId).ToList();
                    if(entries.Count() > 0)
                    {
                        db.HierarchicalBlockMaps.DeleteAllOnSubmit(entries);
                    }

                    var scheduleBlockEntries = db.ScheduleBlockMaps.Where(map => map.BlockId == blockId).ToList();
                    if(scheduleBlockEntries != null)
                    {
                        db.ScheduleBlockMaps.DeleteAllOnSubmit(scheduleBlockEntries);
                    }

                    // All deletions so far are only queued. SubmitChanges sends them together, and
                    // LINQ to SQL wraps that submit in a transaction when none is open.
                    db.Blocks.DeleteOnSubmit(found);
                    db.SubmitChanges();
                }
            }
        }
        /// <summary>
        /// Sums one Rate per distinct schedule id returned by GetUniqueSchedulesInBlock. Because
        /// the ids come in a HashSet, a schedule id is counted at most once. For example, ids {3,
        /// 7} with rates 1.5 and 2.0 give 3.5, and an empty set gives 0.0.
        /// </summary>
        private double GetTotalBlockRate(int blockId)
        {
            double rate = 0.0;
            HashSet<int> uniqueSchedulesInBlock = EnterpriseSchedulerDBAccessor.GetUniqueSchedulesInBlock(blockId);
            using (AdminConfigDataContext repo = new DatabaseAccessProvider().Get().Database)
            {
                foreach (int scheduleId in uniqueSchedulesInBlock)
                {
                    // This runs one query per schedule and takes the first matching tree row. When
                    // no row matches, FirstOrDefault yields the type's default of 0, so that
                    // schedule adds nothing.
                    rate += repo.ScheduleTrees.Where(scheduleTreeNode => scheduleTreeNode.ScheduleId == scheduleId).Select(scheduleTreeNode => scheduleTreeNode.Rate).FirstOrDefault();
                }
            }

            return rate;
        }
        /// <summary>
        /// Queues one HierarchicalBlockMap row per token, with this block as parent. For block 12
        /// and [4, 9] it queues (12, 4) and (12, 9). Repeated ids produce repeated rows. Nothing is
        /// written until the caller calls SubmitChanges.
        /// </summary>
        private void InsertBlocksForBlock(AdminConfigDataContext db, int blockId, JArray blockIdArray)
        {
            List<HierarchicalBlockMap> childBlocks = new List<HierarchicalBlockMap>();
            foreach (JToken jv in blockIdArray)
            {
                // The explicit JToken-to-int conversion throws when a token cannot be converted,
                // so a bad id aborts the whole request.
                int currBlockId = (int)jv;
                childBlocks.Add(new HierarchicalBlockMap()
                {
                    ParentBlockId = blockId,
                    ChildBlockId = currBlockId
                });
            }

            db.HierarchicalBlockMaps.InsertAllOnSubmit(childBlocks);
        }
        /// <summary>
        /// Queues one ScheduleBlockMap row per schedule id, in the same way as
        /// InsertBlocksForBlock. The caller must submit the data context.
        /// </summary>
        private void InsertSchedulesForBlock(AdminConfigDataContext db, int blockId, JArray scheduleIdArray)
        {
            List<ScheduleBlockMap> schedules = new List<ScheduleBlockMap>();
            foreach(JToken jv in scheduleIdArray)
            {
                int scheduleId = (int)jv;
                schedules.Add(new ScheduleBlockMap()
                {
                    BlockId = blockId,
                    ScheduleId = scheduleId
                });
            }

            db.ScheduleBlockMaps.InsertAllOnSubmit(schedules);
        }
        /// <summary>
        /// Each logging helper opens its own accessor, gets a logger and a builder from it, stamps
        /// the entry with the client address and user id, and logs it before the accessor is
        /// disposed.
        /// </summary>
        private void LogBlockUpdateError(int blockId, int userId, string reason)
        {
            using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(accessor);
                IBlockUpdateLogBuilder updateLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetBlockUpdateLogBuilder(accessor);
                updateLogBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                // The error variant records the block id and the given reason.
                updateLogBuilder.BlockUpdatedWithError(blockId, reason);
                logger.Log(updateLogBuilder.LogEntry);
            }
        }
        private void LogBlockUpdateSuccess(int blockId, int userId)
        {
            using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(accessor);
                IBlockUpdateLogBuilder updateLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetBlockUpdateLogBuilder(accessor);
                updateLogBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                updateLogBuilder.BlockUpdated(blockId);
                logger.Log(updateLogBuilder.LogEntry);
            }
        }
        /// <summary>
        /// The schedule is identified in the audit entry by its SystemId and Mnemonic, along with
        /// the user's change reason.
        /// </summary>
        private void LogScheduleAddedToBlockAuditEntry(int userId, EnterpriseScheduleTreeNode scheduleData, string changeReason)
        {
            using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(accessor);
                IESBlockScheduleUpdateLogBuilder updateLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESBlockScheduleUpdateLogBuilder(accessor);
                updateLogBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                updateLogBuilder.ScheduleAddedToBlock(scheduleData.SystemId, scheduleData.Mnemonic, changeReason);
                logger.Log(updateLogBuilder.LogEntry);
            }
        }
        /// <summary>
        /// Like the success entry, but it also carries the validation message returned by
        /// SchedulesManager.
        /// </summary>
        private void LogScheduleAddedToBlockErrorAuditEntry(int userId, EnterpriseScheduleTreeNode scheduleData, string errorDetails, string changeReason)
        {
            using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(accessor);
                IESBlockScheduleUpdateLogBuilder updateLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESBlockScheduleUpdateLogBuilder(accessor);
                updateLogBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                updateLogBuilder.ScheduleAddedToBlockError(scheduleData.SystemId, scheduleData.Mnemonic, errorDetails, changeReason);
                logger.Log(updateLogBuilder.LogEntry);
            }
        }
        /// <summary>
        /// Records a successful removal with the same fields as the add entry.
        /// </summary>
        private void LogScheduleRemovedFromBlockAuditEntry(int userId, EnterpriseScheduleTreeNode scheduleData, string changeReason)
        {
            using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(accessor);
                IESBlockScheduleUpdateLogBuilder updateLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESBlockScheduleUpdateLogBuilder(accessor);
                updateLogBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                updateLogBuilder.ScheduleRemovedFromBlock(scheduleData.SystemId, scheduleData.Mnemonic, changeReason);
                logger.Log(updateLogBuilder.LogEntry);
            }
        }
        /// <summary>
        /// Records a failed removal along with the reason SchedulesManager gave.
        /// </summary>
        private void LogScheduleRemovedFromBlockErrorAuditEntry(int userId, EnterpriseScheduleTreeNode scheduleData, string errorReason, string changeReason)
        {
            using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(accessor);
                IESBlockScheduleUpdateLogBuilder updateLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESBlockScheduleUpdateLogBuilder(accessor);
                updateLogBuilder.SetRequestInfo(Request.UserHostAddress, userId);
                updateLogBuilder.ScheduleRemovedFromBlockError(scheduleData.SystemId, scheduleData.Mnemonic, errorReason, changeReason);
                logger.Log(updateLogBuilder.LogEntry);
            }
        }
        /// <summary>
        /// Mirrors AddSchedToBlock, but the caller passes in the site path. When the block has no
        /// enterprise schedule (-1), nothing is removed or logged.
        /// </summary>
        private void RemoveSchedFromBlock(string sitePath, int blockId, int schedID, string changeReason)
        {
            int entId = Torrinor.WebView.Core.Legacy.EnterpriseSchedules.EnterpriseSchedulerDBAccessor.GetEntIdFromBlock(blockId);
            if(entId != -1)
            {
                SchedulesManager sm = new SchedulesManager(UserPermissions, entId, sitePath);
                EnterpriseScheduleTreeNode data = EnterpriseSchedulerDBAccessor.GetSchedule(schedID);
                // Unlike the add call, removal does not take the user name.
                if(!sm.RemoveSchedFromBlock(blockId, data, out string validationResultMessage))
                {
                    LogScheduleRemovedFromBlockErrorAuditEntry(CurrentUser.Id, data, validationResultMessage, changeReason);
                }
                else
                {
                    LogScheduleRemovedFromBlockAuditEntry(CurrentUser.Id, data, changeReason);
                }
            }
        }
        #endregion

        #region Web Methods
        /// <summary>
        /// Both lists arrive as JSON array strings of ids. The call returns errStatus 505 when both
        /// are empty, 501 for a name already used in the same enterprise schedule, and otherwise
        /// 200 with the new block id.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [SiteSystemAccessFilter]
        public ActionResult CreateBlock(int entId, string blockName, string blocks, string schedules)
        {
            // An empty string gives null, and JArray.Parse throws on text that is not a JSON
            // array.
            JArray blockIdArray = string.IsNullOrEmpty(blocks) ? null : JArray.Parse(blocks);
            JArray scheduleIdArray = string.IsNullOrEmpty(schedules) ? null : JArray.Parse(schedules);

            // For example, schedules "[]" parses to an empty array and blocks "" gives null, so
            // both flags are false and the call returns 505.
            bool hasSchedule = scheduleIdArray == null ? false : scheduleIdArray.Any();
            bool hasBlock = blockIdArray == null ? false : blockIdArray.Any();
            if (!hasSchedule && !hasBlock)
            {
                return new JSONResult(new { Id = -1, errStatus = 505, errMSG = "Block contains no schedules" });
            }

            using (AdminConfigDataContext db = new DatabaseAccessProvider().Get().Database)
            {
                // Check if a block name was taken
                Block existingBlock = db.Blocks
                    .Where(duplicateBlock => duplicateBlock.EnterpriseScheduleId == entId && duplicateBlock.BlockName.Equals(blockName))
                    .FirstOrDefault();

                // Names only have to be unique within one enterprise schedule, so the same name
                // may exist under another entId.
                if (existingBlock != null)
                {
                    return new JSONResult(new { Id = -1, errStatus = 501, errMSG = "Block Name already exists" });
                }

                // Create the block in the DB
                Block newBlock = new Block();
                newBlock.EnterpriseScheduleId = entId;
                newBlock.BlockName = blockName;
                db.Blocks.InsertOnSubmit(newBlock);
                // newBlock.Id is read after this submit, because that is when LINQ to SQL fills in
                // the generated key. This also means the block row is stored before any mapping
                // row is written.
                db.SubmitChanges();

                int newBlockId = newBlock.Id;

                if (hasSchedule)
                {
                    InsertSchedulesForBlock(db, newBlockId, scheduleIdArray);
                }
                if (hasBlock)
                {
                    InsertBlocksForBlock(db, newBlockId, blockIdArray);
                }
                db.SubmitChanges();

                return new JSONResult(new { Id = newBlockId, errStatus = 200, errMSG = "Success" });
            }
        }

        /// <summary>
        /// There are two modes. Without deleteEvents, approval is skipped and the block is deleted
        /// directly. With deleteEvents, approval is checked first. Then each schedule is removed
        /// through SchedulesManager with an audit entry, the block is deleted, originating
        /// schedules are reset, the controller service receives the schedule ids, and one
        /// enterprise-schedule audit entry is written.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Delete)]
        [SiteSystemAccessFilter]
        public ActionResult DeleteBlock(int siteId, int blockId, bool deleteEvents = false, string changeReason = "")
        {
            // A null result means the request may go on. Any other result is returned to the
            // caller as it is.
            ActionResult permissionValidationResult = deleteEvents ? ChangeApprovalValidation(CurrentUser.Id, siteId) : null;
            if (permissionValidationResult != null)
            {
                return permissionValidationResult;
            }

            // Check that the Block exists
            if(EnterpriseSchedulerDBAccessor.GetBlockFromId(blockId) == null)
            {
                // This uses the same status and message as the preview endpoint returns for a
                // missing block.
                return new JSONResult(new { Id = -1, errStatus = 502, errMSG = "Block does not exist" });
            }

            if (!deleteEvents)
            {
                Torrinor.WebView.Core.Legacy.EnterpriseSchedules.EnterpriseSchedulerDBAccessor.DeleteBlock(blockId);
                return SuccessResponse();
            }

            // The set is copied to a list, and this list is also what the controller service
            // receives later. Removals run in the set's enumeration order, which is not defined.
            HashSet<int> uniqueSchedules = EnterpriseSchedulerDBAccessor.GetUniqueSchedulesInBlock(blockId);
            List<int> uniqueSchedulesList = new List<int>();
            if (uniqueSchedules.Count > 0)
            {
                foreach (int o in uniqueSchedules)
                {
                    uniqueSchedulesList.Add(o);
                }

                if (uniqueSchedulesList.Count > 0)
                {
                    foreach (int schedId in uniqueSchedulesList)
                    {
                        RemoveSchedFromBlock(AppUrl.SitePath, blockId, schedId, changeReason);
                    }
                }
            }

            // The enterprise schedule id is looked up through the block, so it must be read before
            // the block is deleted.
            int entId = EnterpriseSchedulerDBAccessor.GetEntIdFromBlock(blockId);
            EnterpriseSchedulerDBAccessor.DeleteBlock(blockId);
            EnterpriseSchedulerDBAccessor.ResetOriginatingSchedules();

            List<int> schedIds = new List<int>();

            schedIds.AddRange(uniqueSchedulesList);
            // The WCF client proxy is created from the endpoint configuration with this name.
            ESUtilitiesClient esutilsProxy = new ESUtilitiesClient("NetNamedPipeBinding_IESUtilities");
            // Sends the removed schedule ids and the enterprise schedule. The array is empty when
            // the block had no schedules.
            esutilsProxy.SaveEventsToController(schedIds.ToArray(), entId);

            using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger logger = new AuditLoggerProvider().GetLogger(accessor);
                // The entry is logged against the enterprise schedule, not the block, with the
                // change reason.
                IESLogBuilder updateLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESLogBuilder(accessor);
                updateLogBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                updateLogBuilder.EnterpriseScheduleUpdated(entId, changeReason);
                logger.Log(updateLogBuilder.LogEntry);
            }

            return SuccessResponse();
        }

        /// <summary>
        /// Returns 506 when the enterprise schedule is missing. Otherwise it lists the blocks
        /// sorted by name, keeping only those the user may update, each with its TotalRate. With no
        /// blocks at all it returns SuccessResponse without a Blocks key. If blocks exist but none
        /// are permitted, Blocks is an empty list.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get)]
        [SiteSystemAccessFilter]
        public ActionResult GetBlocks(int entId)
        {
            using (AdminConfigDataContext db = new DatabaseAccessProvider().Get().Database)
            {
                // Check that the ES exists
                if (!db.EnterpriseSchedules.Where(esCheck => esCheck.Id == entId).Select(esCheck => esCheck.Id).Any())
                {
                    return new JSONResult(new { Id = -1, errStatus = 506, errMSG = "Enterprise Schedule does not exist" });
                }

                var blocks = db.Blocks.Where(blockObj => blockObj.EnterpriseScheduleId == entId).OrderBy(blockObj => blockObj.BlockName).ToArray();
                if (blocks.Any())
                {
                    var retObj = new List<object>();
                    IUserSchedulePermissions schedPerms = UserInfoFactory.GetSchedulePermissions(CurrentUser);
                    foreach (Block b in blocks)   
                    {
                        if (schedPerms.CanUpdateBlock(entId, b.Id)) 
                        {
                            // GetTotalBlockRate opens its own data context and queries once per
                            // schedule, so the cost grows with blocks times schedules.
                            retObj.Add(new { BlockName = b.BlockName, Id = b.Id, TotalRate = GetTotalBlockRate(b.Id) });
                        }
                    }

                    return new JSONResult(new
                    {
                        errStatus = 200,
                        errMSG = "Success",
                        Blocks = retObj
                    });
                }
                return SuccessResponse();
            }
        }

        [AcceptVerbs(HttpVerbs.Get)]
        [SiteSystemAccessFilter]
        public ActionResult GetSchedulesInBlock(int blockId)
        {
            using (AdminConfigDataContext db = new DatabaseAccessProvider().Get().Database)
            {
                // Checks if the block exists
                Block b = db.Blocks.Where(blockCheck => blockCheck.Id == blockId).FirstOrDefault();
                // This endpoint reports a missing block with errStatus 502 and no Id field.
                if (b == null)
                {
                    return new JSONResult(new { errStatus = 502, errMSG = "Block does not exist" });
                }

                IEnumerable<int> blocks = db.HierarchicalBlockMaps.Where(childBlock => childBlock.ParentBlockId == b.Id).Select(childBlock => (int)childBlock.ChildBlockId);
                IEnumerable<int> schedules = db.ScheduleBlockMaps.Where(schedule => schedule.BlockId == blockId).Select(schedule => schedule.ScheduleId);

                // The response holds the block's name and two flat id lists.
                return new JSONResult(new { errStatus = 200, errMSG = "Success", BlockWithData = new { BlockName = b.BlockName, Blocks = blocks.ToList(), Schedules = schedules.ToList() } });

            }

        }

        /// <summary>
        /// Builds the response JObject by hand and always returns it as UTF-8 JSON, even on
        /// failure. Errors are mapped from the exception text rather than thrown to the caller.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get)]
        [SiteSystemAccessFilter]
        public ActionResult GetSchedulesInBlockForPreview(int blockId)
        {
            JObject ret = new JObject();

            System.Text.Encoding encoding = System.Text.Encoding.UTF8;

            try
            {
                ret["blockData"] = EnterpriseSchedulerDBAccessor.GetSchedulesInBlockForPreview(blockId, "root", blockId);
                ret["errStatus"] = 200;
                ret["errMSG"] = "Success";
            }
            catch (Exception e)
            {
                // The pattern looks for "status:", whitespace and digits in the message. For
                // example, "... status: 502" captures 502.
                var match = Regex.Match(e.Message, @"status:\s(\d+)", RegexOptions.IgnoreCase);
                int errStatus = 508;
                string errMSG = "Unexpected Error";
                if (match != Match.Empty)
                {
                    // A digit run too long for an int makes Convert.ToInt32 throw out of this
                    // handler.
                    errStatus = Convert.ToInt32(match.Groups[1].Value);
                    if (errStatus == 502)
                    {
                        // A 502 is reported as a missing block and is not written to the exception
                        // table.
                        errMSG = "Block does not exist";
                    }
                    else
                    {
                        errMSG = "Unexpected Error: " + e.Message;
                        // Any other parsed status is kept as errStatus, its message is appended,
                        // and the exception is stored.
                        LegacyDataAccessor.InsertException(e);
                    }
                }
                else
                {
                    // When no status is found, errStatus stays 508 and the exception is not
                    // stored.
                    errMSG = "Unexpected Error: " + e.Message;
                }

                ret["blockData"] = null;
                ret["errStatus"] = errStatus;
                ret["errMSG"] = errMSG;
            }

            // The whole JObject is serialized and streamed back with the application/json content
            // type.
            return new FileStreamResult(new System.IO.MemoryStream(encoding.GetBytes(ret.ToString())), "application/json");
        }

        /// <summary>
        /// Approval is only required when updateSchedules is true. Returns 507 when
        /// CheckForRecursiveBlock reports that the new child list would make the block contain
        /// itself. Otherwise the block is renamed and its contents updated. With updateSchedules,
        /// it also applies the schedule differences to SchedulesManager, notifies the controller
        /// service and writes an audit entry.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [SiteSystemAccessFilter]
        public ActionResult UpdateBlock(int siteId, int blockId, string blockName, string blocks, string schedules, bool updateSchedules = false, string changeReason = "")
        {

            ActionResult permissionValidationResult = updateSchedules ? ChangeApprovalValidation(CurrentUser.Id, siteId) : null;
            JObject response = new JObject();
            if (permissionValidationResult != null)
            {
                return permissionValidationResult;
            }

            AppUrl appUrl = new AppUrl(HttpContext.Request);
            // Empty input gives a null array, which is passed on unchanged. jv.Value<int>() throws
            // on a token that cannot be converted.
            int[] blockArray = string.IsNullOrEmpty(blocks) ? null : JArray.Parse(blocks).Select(jv => jv.Value<int>()).ToArray();
            int[] schedArray = string.IsNullOrEmpty(schedules) ? null : JArray.Parse(schedules).Select(jv => jv.Value<int>()).ToArray();

            if (!EnterpriseSchedulerDBAccessor.CheckForRecursiveBlock(blockId, blockArray))
            {

                // The rename happens before the contents update and is not undone if that update
                // fails.
                EnterpriseSchedulerDBAccessor.RenameBlock(blockId, blockName);
                if (!updateSchedules)
                {
                    response = EnterpriseSchedulerDBAccessor.UpdateBlockContents(blockId, blockArray, schedArray, true);
                }
                else
                {
                    /// Get the list of schedules what were in this block before the update
                    HashSet<int> oldSchedules = EnterpriseSchedulerDBAccessor.GetUniqueSchedulesInBlock(blockId);

                    response = EnterpriseSchedulerDBAccessor.UpdateBlockContents(blockId, blockArray, schedArray, false);
                    // Convert.ToInt32 of a missing errStatus token (null) gives 0, so the schedule
                    // sync runs only on an explicit 200.
                    if(Convert.ToInt32(response["errStatus"]) == 200)
                    {
                        ///Get the list of schedules in the block after the update
                        HashSet<int> newSchedules = EnterpriseSchedulerDBAccessor.GetUniqueSchedulesInBlock(blockId);

                        /// Find out what schedules were deleted from this block
                        List<int> deletedSchedules = new List<int>();
                        List<int> addedSchedules = new List<int>();

                        // These are set differences. For example, old {1,2,3} and new {2,3,4} give
                        // deleted [1] and added [4]. Schedules present both before and after are
                        // left alone.
                        foreach(int o in oldSchedules)
                        {
                            if (!newSchedules.Contains(o))
                            {
                                deletedSchedules.Add(o);
                            }
                        }

                        foreach(var o in newSchedules)
                        {
                            if(!oldSchedules.Contains(o))
                            {
                                addedSchedules.Add(o);
                            }
                        }

                        if (addedSchedules.Count > 0)
                        {
                            // The adds run concurrently in no fixed order. Parallel.ForEach
                            // returns only when all of them are done, so every add finishes before
                            // any removal starts.
                            Parallel.ForEach(addedSchedules, schedID =>
                            {
                                AddSchedToBlock(blockId, schedID, changeReason);
                            });
                        }

                        if (deletedSchedules.Count > 0)
                        {
                            Parallel.ForEach(deletedSchedules, schedID =>
                            {
                                // Each removal builds its own SchedulesManager and audit accessor,
                                // so no state is shared between the parallel calls.
                                RemoveSchedFromBlock(AppUrl.SitePath, blockId, schedID, changeReason);
                            });
                        }

                        /// Find the affected EnterpriseSchedule ID from BlockId
                        int entId = EnterpriseSchedulerDBAccessor.GetEntIdFromBlock(blockId);

                        // This runs after both loops, once per update rather than once per
                        // schedule.
                        EnterpriseSchedulerDBAccessor.ResetOriginatingSchedules();

                        List<int> schedIds = new List<int>();

                        // The controller service receives the deleted ids first and then the added
                        // ids. This list may be empty when only child blocks or the name changed.
                        schedIds.AddRange(deletedSchedules);
                        schedIds.AddRange(addedSchedules);
                        ESUtilitiesClient esutilsProxy = new ESUtilitiesClient("NetNamedPipeBinding_IESUtilities");
                        esutilsProxy.SaveEventsToController(schedIds.ToArray(), entId);

                        using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
                        {
                            IAuditLogger logger = new AuditLoggerProvider().GetLogger(accessor);
                            IESLogBuilder updateLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESLogBuilder(accessor);
                            updateLogBuilder.SetRequestInfo(Request.UserHostAddress, CurrentUser.Id);
                            updateLogBuilder.EnterpriseScheduleUpdated(entId, changeReason);
                            logger.Log(updateLogBuilder.LogEntry);
                        }
                    }
                }
            }
            else
            {
                response["errStatus"] = 507;
                response["errMSG"] = "Block cannot contain itself";
            }
            // The response is either the result from UpdateBlockContents or the 507 object. An
            // empty JObject is returned when the contents update was not reached.
            return GetFileStreamResult(response);
        }
        #endregion
    }
}
