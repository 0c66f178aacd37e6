namespace RCWebViewDBLibrary.BusinessLayer.UseCases.CurrentAlarms
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.BusinessLayer.Models.Alarms;

    /// <summary>
    /// Completes alarms with the descriptions configured for their priorities and types.
    /// </summary>
    public interface IAlarmDescriptionExtender
    {
        void ExtendDescriptions(IEnumerable<DeviceAlarmStatus> alarms);
    }
}
