/*
 * Turns a node id, or a node id with a click-destination index, into the object it is bound to
 * through the mnemonic provider, then reads, writes or relinquishes priorities on that object
 * through the system data editor. Each public overload only resolves the target and hands it to a
 * private overload of the same name. Writes and relinquishes share ChangeAsync, which audits a
 * change only after the editor reports success. When no object is resolved, every path returns a
 * NotFound result without calling the editor.
 */
namespace Torrinor.BusinessDomains.NavigationGroups.SystemData
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Torrinor.BusinessDomains.AuditLogging;
    using Torrinor.BusinessDomains.LiveSystemData.Editing;
    using Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration;
    using Torrinor.DataPersistence.NavigationGroups;

    /// <summary>
    /// Edits the live data of the objects shown by navigation-group nodes through the system data
    /// editor; every write is audited.
    /// </summary>
    public class LiveDataEditor : ILiveDataEditor
    {
        /// <summary>
        /// Resolves targets: GetLinkedObject for the node's own object, GetClickDestination for one
        /// of its click destinations; a null answer means there is no object.
        /// </summary>
        private readonly INavigationGroupMnemonicProvider mnemonicProvider;

        private readonly ISystemDataEditor systemDataEditor;

        /// <summary>
        /// Called only from ChangeAsync, after a successful write or relinquish; reads through
        /// GetEditableObjectAsync are not audited.
        /// </summary>
        private readonly INavigationGroupLiveDataAuditLogger auditLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveDataEditor"/> class.
        /// </summary>
        /// <param name="mnemonicProvider">
        /// Finds the objects the nodes are bound to.
        /// </param>
        /// <param name="systemDataEditor">
        /// Edits the live data of systems.
        /// </param>
        /// <param name="auditLogger">
        /// Audits the writes.
        /// </param>
        public LiveDataEditor(INavigationGroupMnemonicProvider mnemonicProvider, ISystemDataEditor systemDataEditor, INavigationGroupLiveDataAuditLogger auditLogger)
        {
            this.mnemonicProvider = mnemonicProvider;
            this.systemDataEditor = systemDataEditor;
            this.auditLogger = auditLogger;
        }

        public Task<ILiveDataEditResult> GetEditableObjectAsync(int nodeId, CancellationToken token)
        {
            return this.GetEditableObjectAsync(this.mnemonicProvider.GetLinkedObject(nodeId), token);
        }

        public Task<ILiveDataEditResult> GetEditableObjectAsync(int nodeId, int clickDestAssocIndex, CancellationToken token)
        {
            return this.GetEditableObjectAsync(this.mnemonicProvider.GetClickDestination(nodeId, clickDestAssocIndex), token);
        }

        public Task<ILiveDataEditResult> EditLiveObjectAsync(int nodeId, INodesObjectUpdate objectUpdate, CancellationToken token)
        {
            return this.EditLiveObjectAsync(this.mnemonicProvider.GetLinkedObject(nodeId), objectUpdate, token);
        }

        public Task<ILiveDataEditResult> EditLiveObjectAsync(int nodeId, int clickDestAssocIndex, INodesObjectUpdate objectUpdate, CancellationToken token)
        {
            return this.EditLiveObjectAsync(this.mnemonicProvider.GetClickDestination(nodeId, clickDestAssocIndex), objectUpdate, token);
        }

        public Task<ILiveDataEditResult> ReliquishPriorityArrayAsync(int nodeId, IRelinquishData relinquishData, CancellationToken token)
        {
            return this.ReliquishPriorityArrayAsync(this.mnemonicProvider.GetLinkedObject(nodeId), relinquishData, token);
        }

        public Task<ILiveDataEditResult> ReliquishPriorityArrayAsync(int nodeId, int clickDestAssocIndex, IRelinquishData relinquishData, CancellationToken token)
        {
            return this.ReliquishPriorityArrayAsync(this.mnemonicProvider.GetClickDestination(nodeId, clickDestAssocIndex), relinquishData, token);
        }

        private Task<ILiveDataEditResult> GetEditableObjectAsync(IAssociatedObjectData target, CancellationToken token)
        {
            // A null target short-circuits to NotFound; otherwise the read goes to the editor by
            // the target's system id and mnemonic.
            return target == null ? LiveDataEditor.NoObject() : this.systemDataEditor.GetEditableObjectAsync(target.SystemId.Value, target.Mnemonic, token);
        }

        private Task<ILiveDataEditResult> EditLiveObjectAsync(IAssociatedObjectData target, INodesObjectUpdate objectUpdate, CancellationToken token)
        {
            // The write and its audit are passed as lambdas so that target is not dereferenced
            // until ChangeAsync has ruled out null; the audit records the same values as the
            // write, plus the update's reason.
            return this.ChangeAsync(
                target,
                () => this.systemDataEditor.WriteObjectAsync(target.SystemId.Value, target.Mnemonic, objectUpdate.Values, token),
                () => this.auditLogger.ValueWritten(target.SystemId.Value, target.Mnemonic, objectUpdate.Values, objectUpdate.Reason));
        }

        private Task<ILiveDataEditResult> ReliquishPriorityArrayAsync(IAssociatedObjectData target, IRelinquishData relinquishData, CancellationToken token)
        {
            // Same shape as the write: the same set of relinquished indexes goes to the editor and
            // to the audit, and the reason goes only to the audit.
            return this.ChangeAsync(
                target,
                () => this.systemDataEditor.RelinquishPrioritiesAsync(target.SystemId.Value, target.Mnemonic, relinquishData.RelinquishedIndexes, token),
                () => this.auditLogger.PrioritiesRelinquished(target.SystemId.Value, target.Mnemonic, relinquishData.RelinquishedIndexes, relinquishData.Reason));
        }

        /// <summary>
        /// Makes the change to the node's object and audits it when it succeeded.
        /// </summary>
        private async Task<ILiveDataEditResult> ChangeAsync(IAssociatedObjectData target, Func<Task<ILiveDataEditResult>> change, Action audit)
        {
            // This check must come before change() is called, since both lambdas dereference
            // target.
            if (target == null)
            {
                return await LiveDataEditor.NoObject();
            }

            ILiveDataEditResult result = await change();
            // Any code other than Success is returned without an audit entry; an exception thrown
            // by change propagates and also skips the audit.
            if (result.ResultCode == LiveDataEditResultCode.Success)
            {
                audit();
            }

            return result;
        }

        private static Task<ILiveDataEditResult> NoObject()
        {
            // An already-completed task carrying NotFound, shared by reads, writes and
            // relinquishes when the node has no object.
            return Task.FromResult<ILiveDataEditResult>(new LiveDataEditResult(LiveDataEditResultCode.NotFound, "The node shows no object", null));
        }
    }
}
