namespace Torrinor.BusinessDomains.AlarmHistory.Cleanup
{
    /// <summary>
    /// What a manual cleanup deletes: the records older than the age in months of the systems.
    /// </summary>
    public interface ICleanupParameters
    {
    }
}
