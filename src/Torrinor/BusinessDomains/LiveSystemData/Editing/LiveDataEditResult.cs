namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    /// <summary>
    /// The outcome of a read or write of an object's live data.
    /// </summary>
    public class LiveDataEditResult : ILiveDataEditResult
    {
        public LiveDataEditResult(LiveDataEditResultCode resultCode, string errorMessage, IEditableObjectData objectData)
        {
            this.ResultCode = resultCode;
            this.ErrorMessage = errorMessage;
            this.ObjectData = objectData;
        }

        public LiveDataEditResultCode ResultCode { get; }

        public string ErrorMessage { get; }

        public IEditableObjectData ObjectData { get; }
    }
}
