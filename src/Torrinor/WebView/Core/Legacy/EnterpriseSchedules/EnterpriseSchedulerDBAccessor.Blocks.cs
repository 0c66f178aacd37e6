namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The blocks of enterprise schedules: schedules and other blocks grouped to take events
    /// together.
    /// </summary>
    public static partial class EnterpriseSchedulerDBAccessor
    {
        /// <summary>
        /// The block with the id, or null.
        /// </summary>
        public static Block GetBlockFromId(int blockId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return databaseAccessor.GetTable<Block>().FirstOrDefault(block => block.Id == blockId);
            }
        }

        /// <summary>
        /// The enterprise schedule of the block; -1 for an unknown block.
        /// </summary>
        public static int GetEntIdFromBlock(int blockId)
        {
            return GetBlockFromId(blockId)?.EnterpriseScheduleId ?? -1;
        }

        /// <summary>
        /// Renames the block.
        /// </summary>
        public static void RenameBlock(int blockId, string blockName)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Block block = databaseAccessor.GetTable<Block>().FirstOrDefault(found => found.Id == blockId);
                if (block != null && !string.IsNullOrEmpty(blockName))
                {
                    block.BlockName = blockName;
                    databaseAccessor.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Deletes the block, its place in other blocks, its contents and its events' links.
        /// </summary>
        public static void DeleteBlock(int blockId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                databaseAccessor.GetTable<HierarchicalBlockMap>().DeleteAllOnSubmit(databaseAccessor.GetTable<HierarchicalBlockMap>().Where(map => map.ParentBlockId == blockId || map.ChildBlockId == blockId));
                databaseAccessor.GetTable<ScheduleBlockMap>().DeleteAllOnSubmit(databaseAccessor.GetTable<ScheduleBlockMap>().Where(map => map.BlockId == blockId));
                databaseAccessor.GetTable<EventBlockMap>().DeleteAllOnSubmit(databaseAccessor.GetTable<EventBlockMap>().Where(map => map.BlockId == blockId));
                databaseAccessor.SubmitChanges();
                databaseAccessor.GetTable<Block>().DeleteAllOnSubmit(databaseAccessor.GetTable<Block>().Where(block => block.Id == blockId));
                databaseAccessor.SubmitChanges();
            }
        }

        /// <summary>
        /// Whether the block would contain itself: it is one of the blocks, or inside one of them.
        /// </summary>
        public static bool CheckForRecursiveBlock(int blockId, int[] blocks)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                return GetBlocksWithin(databaseAccessor, blocks ?? new int[0]).Contains(blockId);
            }
        }

        /// <summary>
        /// The blocks and every block under them, each once.
        /// </summary>
        private static HashSet<int> GetBlocksWithin(IDatabaseAccessor databaseAccessor, IEnumerable<int> blocks)
        {
            var seen = new HashSet<int>();
            var waiting = new Queue<int>(blocks);
            while (waiting.Count > 0)
            {
                int block = waiting.Dequeue();
                if (seen.Add(block))
                {
                    databaseAccessor.GetTable<HierarchicalBlockMap>().Where(map => map.ParentBlockId == block && map.ChildBlockId != null).Select(map => map.ChildBlockId.Value).ToList().ForEach(waiting.Enqueue);
                }
            }

            return seen;
        }

        /// <summary>
        /// Puts the blocks and schedules into the block in place of its contents. The events of
        /// the schedules taken in or out are moved by the caller (<see cref="SchedulesManager"/>);
        /// contentsOnly says that none are.
        /// </summary>
        /// <returns>{errStatus, errMSG}: 200, or 502 for an unknown block.</returns>
        public static JObject UpdateBlockContents(int blockId, int[] blocks, int[] schedules, bool contentsOnly)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                if (!databaseAccessor.GetTable<Block>().Any(block => block.Id == blockId))
                {
                    return new JObject { ["errStatus"] = 502, ["errMSG"] = "Block does not exist" };
                }

                databaseAccessor.GetTable<HierarchicalBlockMap>().DeleteAllOnSubmit(databaseAccessor.GetTable<HierarchicalBlockMap>().Where(map => map.ParentBlockId == blockId));
                databaseAccessor.GetTable<ScheduleBlockMap>().DeleteAllOnSubmit(databaseAccessor.GetTable<ScheduleBlockMap>().Where(map => map.BlockId == blockId));
                databaseAccessor.GetTable<HierarchicalBlockMap>().InsertAllOnSubmit((blocks ?? new int[0]).Select(child => new HierarchicalBlockMap { ParentBlockId = blockId, ChildBlockId = child }));
                databaseAccessor.GetTable<ScheduleBlockMap>().InsertAllOnSubmit((schedules ?? new int[0]).Select(schedule => new ScheduleBlockMap { BlockId = blockId, ScheduleId = schedule }));
                databaseAccessor.SubmitChanges();
                return new JObject { ["errStatus"] = 200, ["errMSG"] = "Success" };
            }
        }

        /// <summary>
        /// The block for a preview: {id, name, parent, schedules: [{id, label, mnemonic,
        /// systemId}], blocks: [the blocks inside, alike]}; a block inside itself is left out.
        /// </summary>
        /// <exception cref="InvalidOperationException">The block does not exist (status: 502).</exception>
        public static JObject GetSchedulesInBlockForPreview(int blockId, string parent, int rootBlockId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                Block block = databaseAccessor.GetTable<Block>().FirstOrDefault(found => found.Id == blockId) ?? throw new InvalidOperationException("Block " + blockId + " does not exist, status: 502");
                var schedules = (from map in databaseAccessor.GetTable<ScheduleBlockMap>()
                                 join schedule in databaseAccessor.GetTable<Schedule>() on map.ScheduleId equals schedule.Id
                                 where map.BlockId == blockId
                                 select schedule).ToList()
                    .Select(schedule => new JObject { ["id"] = schedule.Id, ["label"] = schedule.Label, ["mnemonic"] = schedule.ScheduleBacnetMne, ["systemId"] = schedule.SystemId });
                List<int> children = databaseAccessor.GetTable<HierarchicalBlockMap>()
                    .Where(map => map.ParentBlockId == blockId && map.ChildBlockId != null && map.ChildBlockId != rootBlockId)
                    .Select(map => map.ChildBlockId.Value).ToList();

                return new JObject
                {
                    ["id"] = block.Id,
                    ["name"] = block.BlockName,
                    ["parent"] = parent,
                    ["schedules"] = new JArray(schedules),
                    ["blocks"] = new JArray(children.Select(child => GetSchedulesInBlockForPreview(child, block.BlockName, rootBlockId)))
                };
            }
        }
    }
}
