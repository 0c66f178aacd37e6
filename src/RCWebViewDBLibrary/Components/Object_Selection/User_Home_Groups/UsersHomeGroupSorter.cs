namespace RCWebViewDBLibrary.Components.Object_Selection.User_Home_Groups
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Models;
    using Torrinor.CrossCuttingUtilities.AlphanumComparator;

    /// <summary>
    /// Orders home groups by name, numbers by their value.
    /// </summary>
    public class UsersHomeGroupSorter
    {
        public IEnumerable<Descriptor> Sort(IEnumerable<Descriptor> groups)
        {
            return groups.OrderBy(group => group.Name ?? group.Mne, new AlphanumComparator());
        }
    }
}
