namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    /// <summary>
    /// Edits the live data of systems.
    /// </summary>
    public class LiveSystemDataEditor : ISystemDataEditor
    {
    }
}
