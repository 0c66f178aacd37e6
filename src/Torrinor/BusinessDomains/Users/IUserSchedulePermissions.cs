namespace Torrinor.BusinessDomains.Users
{
    using System.Collections.Generic;

    /// <summary>
    /// Which schedules of the enterprise schedules a user may change.
    /// </summary>
    public interface IUserSchedulePermissions
    {
        /// <summary>
        /// The schedules of the enterprise schedule that the user is given (by name or through
        /// a role); none when the user is given none, and so is not restricted.
        /// </summary>
        ISet<int> GetPermittedSchedules(int enterpriseScheduleId);

        bool CanUpdateSchedule(int enterpriseScheduleId, int scheduleId);

        /// <summary>
        /// Whether the user may change every schedule of the block.
        /// </summary>
        bool CanUpdateBlock(int enterpriseScheduleId, int blockId);
    }
}
