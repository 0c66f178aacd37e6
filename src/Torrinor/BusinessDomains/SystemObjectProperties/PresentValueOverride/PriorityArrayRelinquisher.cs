namespace Torrinor.BusinessDomains.SystemObjectProperties.PresentValueOverride
{
    /// <summary>
    /// Relinquishes the priority-array slots of a point.
    /// </summary>
    public class PriorityArrayRelinquisher : IPRPointPriorityArrayRelinquisher
    {
    }
}
