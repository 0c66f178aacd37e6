/*
 * Reads an object through the live-data reader and turns it into editable data, answering NotFound
 * when the reader gives null. Writes and relinquishes go through the writer or the relinquisher,
 * which answer an error text or null. On null the object is read again, so the result shows its
 * state after the change; otherwise Failed is returned with no object data. The work runs
 * synchronously and the returned tasks are already completed.
 */
namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Torrinor.BusinessDomains.NavigationGroupLiveData.DataConsumption;
    using Torrinor.BusinessDomains.SystemObjectProperties;
    using Torrinor.BusinessDomains.SystemObjectProperties.ObjectValues;
    using Torrinor.BusinessDomains.SystemObjectProperties.PresentValueOverride;

    /// <summary>
    /// Reads and writes the live data of the objects of systems through the live-data service. A
    /// manual value is written at the manual operator's priority (8), any other at the lowest
    /// (16); returning to automatic relinquishes the manual operator's priority.
    /// </summary>
    public class LiveSystemDataEditor : ISystemDataEditor
    {
        /// <summary>
        /// Priority for writes that are neither Auto nor Manual. 16 is the lowest BACnet priority,
        /// so any other priority that holds a value outranks it.
        /// </summary>
        private const byte DefaultPriority = 16;

        private readonly IReadNavigationGroupLiveData liveDataReader;

        private readonly IWriteNavigationGroupLiveData liveDataWriter;

        private readonly IEditableValueBuilder editableValueBuilder;

        private readonly IPRPointPriorityArrayRelinquisher relinquisher;

        public LiveSystemDataEditor(IReadNavigationGroupLiveData liveDataReader, IWriteNavigationGroupLiveData liveDataWriter, IEditableValueBuilder editableValueBuilder, IPRPointPriorityArrayRelinquisher relinquisher)
        {
            this.liveDataReader = liveDataReader;
            this.liveDataWriter = liveDataWriter;
            this.editableValueBuilder = editableValueBuilder;
            this.relinquisher = relinquisher;
        }

        public Task<ILiveDataEditResult> GetEditableObjectAsync(int systemId, string mnemonic, CancellationToken token)
        {
            ILivePointData point = this.liveDataReader.ReadPoint(systemId, mnemonic);
            ILiveDataEditResult result = point == null
                ? new LiveDataEditResult(LiveDataEditResultCode.NotFound, "The object is not reached", null)
                : new LiveDataEditResult(LiveDataEditResultCode.Success, null, this.editableValueBuilder.Build(point));
            return Task.FromResult(result);
        }

        public Task<ILiveDataEditResult> WriteObjectAsync(int systemId, string mnemonic, ISystemObjectUpdateValues values, CancellationToken token)
        {
            // Auto writes nothing and relinquishes priority 8, so the object falls back to the
            // next priority that holds a value or to its relinquish default. Manual writes at 8,
            // and any other state at 16. Example: Manual with value "72" and timed override 30
            // calls WritePoint(systemId, mnemonic, "72", 8, 30).
            string error = values.AutoManualState == OverrideValue.Auto
                ? this.relinquisher.Relinquish(systemId, mnemonic, new HashSet<byte> { EditableValueBuilder.ManualOperatorPriority })
                : this.liveDataWriter.WritePoint(systemId, mnemonic, values.Value, values.AutoManualState == OverrideValue.Manual ? EditableValueBuilder.ManualOperatorPriority : LiveSystemDataEditor.DefaultPriority, values.TimedOverride);
            return this.AfterWrite(systemId, mnemonic, error, token);
        }

        /// <summary>
        /// The priorities go to the relinquisher as given; an empty set is not rejected here.
        /// </summary>
        public Task<ILiveDataEditResult> RelinquishPrioritiesAsync(int systemId, string mnemonic, ISet<byte> priorities, CancellationToken token)
        {
            return this.AfterWrite(systemId, mnemonic, this.relinquisher.Relinquish(systemId, mnemonic, priorities), token);
        }

        private Task<ILiveDataEditResult> AfterWrite(int systemId, string mnemonic, string error, CancellationToken token)
        {
            // A null error means the change succeeded, yet the fresh read can still answer
            // NotFound if the object cannot be read afterwards.
            return error == null
                ? this.GetEditableObjectAsync(systemId, mnemonic, token)
                : Task.FromResult<ILiveDataEditResult>(new LiveDataEditResult(LiveDataEditResultCode.Failed, error, null));
        }
    }
}
