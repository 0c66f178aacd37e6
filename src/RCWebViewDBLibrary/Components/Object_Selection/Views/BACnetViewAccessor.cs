/*
 * Lists a system's equipment-view descriptors, keeping only those the given IViewVerifier accepts,
 * so the same accessor serves both the groups-folder check and the myControl-folder check.
 */
namespace RCWebViewDBLibrary.Components.Object_Selection.Views
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The equipment views of a system (its descriptors of that type) that have their group file.
    /// </summary>
    public class BACnetViewAccessor
    {
        private readonly int systemId;

        private readonly IDatabaseAccessor databaseAccessor;

        private readonly IViewVerifier viewVerifier;

        public BACnetViewAccessor(int systemId, IDatabaseAccessor databaseAccessor, IViewVerifier viewVerifier)
        {
            this.systemId = systemId;
            this.databaseAccessor = databaseAccessor;
            this.viewVerifier = viewVerifier;
        }

        /// <summary>
        /// Gets the views.
        /// </summary>
        public IEnumerable<Descriptor> Views
        {
            get
            {
                // ToList runs the system and type filter in the database; the verifier's file
                // check then runs in memory, since it is a plain method call. That second Where is
                // lazy, so Verify runs again on each enumeration of Views.
                return this.databaseAccessor.GetTable<Descriptor>()
                    .Where(descriptor => descriptor.SystemId == this.systemId && descriptor.ObjectType == (int)OBJECT_TYPE.EQUIPMENT_VIEW)
                    .ToList()
                    .Where(descriptor => this.viewVerifier.Verify(descriptor.Mne));
            }
        }
    }
}
