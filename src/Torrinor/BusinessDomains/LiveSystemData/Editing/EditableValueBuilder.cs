namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    /// <summary>
    /// Builds the editable values of system objects.
    /// </summary>
    public class EditableValueBuilder : IEditableValueBuilder
    {
    }
}
