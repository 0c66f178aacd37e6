namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The object an audit log event is about: its mnemonic and name, and the site and system it
    /// belongs to.
    /// </summary>
    [Table(Name = "AuditLogMnemonic")]
    public partial class AuditLogMnemonic
    {
        private EntityRef<AuditLogSystem> _AuditLogSystem;

        public AuditLogMnemonic()
        {
            this._AuditLogSystem = default(EntityRef<AuditLogSystem>);
        }

        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column(CanBeNull = false)]
        public string Mnemonic { get; set; }

        /// <summary>
        /// The display name of the object; empty when it has none.
        /// </summary>
        [Column(CanBeNull = false)]
        public string Name { get; set; }

        [Column(CanBeNull = false)]
        public string Panel { get; set; }

        /// <summary>
        /// The site of the object; 0 for the Admin site.
        /// </summary>
        [Column]
        public int SiteId { get; set; }

        /// <summary>
        /// The system of the object; null for objects of no system.
        /// </summary>
        [Column]
        public int? SystemId { get; set; }

        /// <summary>
        /// The LogPointType of the object.
        /// </summary>
        [Column]
        public byte Type { get; set; }

        [Association(Name = "AuditLogSystem_AuditLogMnemonic", Storage = "_AuditLogSystem", ThisKey = "SystemId", OtherKey = "SystemId", IsForeignKey = true)]
        public AuditLogSystem AuditLogSystem
        {
            get
            {
                return this._AuditLogSystem.Entity;
            }

            set
            {
                AuditLogSystem previousValue = this._AuditLogSystem.Entity;
                if (previousValue != value || this._AuditLogSystem.HasLoadedOrAssignedValue == false)
                {
                    this._AuditLogSystem.Entity = value;
                    if (value != null)
                    {
                        this.SystemId = value.SystemId;
                    }
                    else
                    {
                        this.SystemId = default(int?);
                    }
                }
            }
        }
    }
}
