namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    /// <summary>
    /// The outcome of a read or write of an object's live data, with the object's data as it is
    /// afterwards.
    /// </summary>
    public interface ILiveDataEditResult
    {
        LiveDataEditResultCode ResultCode { get; }
    }
}
