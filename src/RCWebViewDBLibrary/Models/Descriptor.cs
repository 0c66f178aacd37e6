namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A descriptor of a panel object of a system, as the device service reported it.
    /// </summary>
    [Table(Name = "Descriptor")]
    public partial class Descriptor : Torrinor.BusinessDomains.Descriptors.SimpleDescriptors.ISimpleDescriptor
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int? SystemId { get; set; }

        /// <summary>
        /// The name of the object's system.
        /// </summary>
        [Column]
        public string SystemName { get; set; }

        /// <summary>
        /// The object's mnemonic.
        /// </summary>
        [Column]
        public string Mne { get; set; }

        /// <summary>
        /// The object's name.
        /// </summary>
        [Column]
        public string Name { get; set; }

        /// <summary>
        /// The object's type (<c>OBJECT_TYPE</c>).
        /// </summary>
        [Column]
        public int? ObjectType { get; set; }

        /// <summary>
        /// The name of the device (controller) that holds the object.
        /// </summary>
        [Column]
        public string ControllerName { get; set; }

        /// <summary>
        /// The BACnet device number of the device that holds the object.
        /// </summary>
        [Column]
        public int? BACnetDeviceNumber { get; set; }

        /// <summary>
        /// The mnemonic of the RCP panel that holds the object; null for a BACnet object.
        /// </summary>
        [Column]
        public string RCPPanelMne { get; set; }

        /// <summary>
        /// Whether the device that holds the object is another maker's.
        /// </summary>
        [Column]
        public bool ThirdParty { get; set; }

        /// <summary>
        /// The name and the mnemonic, which object searches look in; the database makes it.
        /// </summary>
        [Column(IsDbGenerated = true, AutoSync = AutoSync.Never, UpdateCheck = UpdateCheck.Never)]
        public string CombinedName { get; private set; }

        public bool IsDescriptorThirdParty()
        {
            return this.ThirdParty;
        }
    }
}
