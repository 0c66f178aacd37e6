namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    /// <summary>
    /// The outcome of a read or write of an object's live data, with the object's data as it is
    /// afterwards.
    /// </summary>
    public interface ILiveDataEditResult
    {
        LiveDataEditResultCode ResultCode { get; }

        /// <summary>
        /// What went wrong; null on success.
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// The object's editable data; null when it could not be read.
        /// </summary>
        IEditableObjectData ObjectData { get; }
    }
}
