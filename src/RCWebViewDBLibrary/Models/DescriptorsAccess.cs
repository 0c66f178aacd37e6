namespace RCWebViewDBLibrary.Models
{
    using System.Linq;
    using System.Text.RegularExpressions;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// The descriptors (names) of the objects of one system, as the Descriptor table keeps them
    /// for the pages that show the objects without asking the panels.
    /// </summary>
    public class DescriptorsAccess
    {
        private readonly int systemId;

        public DescriptorsAccess(int systemId)
        {
            this.systemId = systemId;
        }

        /// <summary>
        /// Records the object's name; for a BACnet object also its device, the number its
        /// mnemonic begins with.
        /// </summary>
        public void AddDescriptor(string mnemonic, string name, bool bacnet, int? objectType = null)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                Descriptor descriptor = db.GetTable<Descriptor>().FirstOrDefault(row => row.SystemId == this.systemId && row.Mne == mnemonic);
                if (descriptor == null)
                {
                    descriptor = new Descriptor { SystemId = this.systemId, Mne = mnemonic, SystemName = GeneralDBAccessor.GetSystemName(this.systemId) };
                    db.GetTable<Descriptor>().InsertOnSubmit(descriptor);
                }

                Match device = Regex.Match(mnemonic ?? string.Empty, @"^\d+");
                descriptor.Name = name;
                descriptor.BACnetDeviceNumber = bacnet && device.Success ? int.Parse(device.Value) : (int?)null;
                descriptor.ObjectType = objectType ?? descriptor.ObjectType;
                db.SubmitChanges();
            }
        }

        public void DeleteDescriptor(string mnemonic)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                db.GetTable<Descriptor>().DeleteAllOnSubmit(db.GetTable<Descriptor>().Where(row => row.SystemId == this.systemId && row.Mne == mnemonic));
                db.SubmitChanges();
            }
        }

        /// <summary>
        /// The object's name; empty when none is recorded.
        /// </summary>
        public string GetDescriptor(string mnemonic)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Descriptor>().Where(row => row.SystemId == this.systemId && row.Mne == mnemonic).Select(row => row.Name).FirstOrDefault() ?? string.Empty;
            }
        }

        /// <summary>
        /// The name of the device that holds the object, the number its mnemonic begins with;
        /// empty when none is recorded.
        /// </summary>
        public string GetDeviceName(string mnemonic)
        {
            Match device = Regex.Match(mnemonic ?? string.Empty, @"^\d+");
            return device.Success && int.TryParse(device.Value, out int number) ? GeneralDBAccessor.GetDeviceName(this.systemId, number) : string.Empty;
        }
    }
}
