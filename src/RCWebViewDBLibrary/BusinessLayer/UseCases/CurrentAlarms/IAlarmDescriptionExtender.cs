namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
    /// <summary>
    /// Completes alarms with the descriptions configured for their priorities and types.
    /// </summary>
    public interface IAlarmDescriptionExtender
    {
    }
}
