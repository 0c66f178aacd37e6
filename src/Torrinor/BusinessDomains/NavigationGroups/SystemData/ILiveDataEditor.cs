namespace Torrinor.BusinessDomains.NavigationGroups.SystemData
{
    using System.Threading;
    using System.Threading.Tasks;
    using Torrinor.BusinessDomains.LiveSystemData.Editing;

    /// <summary>
    /// Edits the live data of the objects shown by navigation-group nodes: the object a node
    /// shows, or that of one of its click destinations.
    /// </summary>
    public interface ILiveDataEditor
    {
        Task<ILiveDataEditResult> GetEditableObjectAsync(int nodeId, CancellationToken token);

        Task<ILiveDataEditResult> GetEditableObjectAsync(int nodeId, int clickDestAssocIndex, CancellationToken token);

        Task<ILiveDataEditResult> EditLiveObjectAsync(int nodeId, INodesObjectUpdate objectUpdate, CancellationToken token);

        Task<ILiveDataEditResult> EditLiveObjectAsync(int nodeId, int clickDestAssocIndex, INodesObjectUpdate objectUpdate, CancellationToken token);

        Task<ILiveDataEditResult> ReliquishPriorityArrayAsync(int nodeId, IRelinquishData relinquishData, CancellationToken token);

        Task<ILiveDataEditResult> ReliquishPriorityArrayAsync(int nodeId, int clickDestAssocIndex, IRelinquishData relinquishData, CancellationToken token);
    }
}
