namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    /// <summary>
    /// Edits the live data of systems.
    /// </summary>
    public interface ISystemDataEditor
    {
    }
}
