namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    /// <summary>
    /// An object's live data as an operator edits it.
    /// </summary>
    public interface IEditableObjectData
    {
    }
}
