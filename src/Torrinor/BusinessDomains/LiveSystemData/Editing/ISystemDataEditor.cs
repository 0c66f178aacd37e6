namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Torrinor.BusinessDomains.SystemObjectProperties;

    /// <summary>
    /// Reads and writes the live data of the objects of systems; each answer holds the object's
    /// data as it is afterwards.
    /// </summary>
    public interface ISystemDataEditor
    {
        Task<ILiveDataEditResult> GetEditableObjectAsync(int systemId, string mnemonic, CancellationToken token);

        Task<ILiveDataEditResult> WriteObjectAsync(int systemId, string mnemonic, ISystemObjectUpdateValues values, CancellationToken token);

        Task<ILiveDataEditResult> RelinquishPrioritiesAsync(int systemId, string mnemonic, ISet<byte> priorities, CancellationToken token);
    }
}
