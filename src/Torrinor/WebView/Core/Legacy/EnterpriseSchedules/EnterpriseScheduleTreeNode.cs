namespace Torrinor.WebView.Core.Legacy.EnterpriseSchedules
{
    /// <summary>
    /// A schedule of an enterprise schedule's tree: the schedule object and its system.
    /// </summary>
    public class EnterpriseScheduleTreeNode
    {
        public int SystemId { get; set; }

        public string Mnemonic { get; set; }
    }
}
