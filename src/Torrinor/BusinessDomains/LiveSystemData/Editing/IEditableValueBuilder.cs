namespace Torrinor.BusinessDomains.LiveSystemData.Editing
{
    /// <summary>
    /// Builds the editable data of an object from its live data.
    /// </summary>
    public interface IEditableValueBuilder
    {
        IEditableObjectData Build(ILivePointData point);
    }
}
