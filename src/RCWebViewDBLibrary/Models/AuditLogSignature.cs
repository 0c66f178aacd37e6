namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The signature of one audit log event, made with a site certificate, and what is needed to
    /// verify it.
    /// </summary>
    [Table(Name = "AuditLogSignature")]
    public partial class AuditLogSignature
    {
        private EntityRef<AuditLogEvent> _AuditLogEvent;

        public AuditLogSignature()
        {
            this._AuditLogEvent = default(EntityRef<AuditLogEvent>);
        }

        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int AuditLogEventId { get; set; }

        /// <summary>
        /// The signature of the event's serialized text.
        /// </summary>
        [Column(CanBeNull = false)]
        public Binary Signature { get; set; }

        [Column]
        public string HashingAlgorithm { get; set; }

        [Column]
        public string SecurityCertificatePublicKey { get; set; }

        [Column]
        public string SecurityCertificateThumbprint { get; set; }

        /// <summary>
        /// What verifies the event (AuditLogVerifier): the signature, its algorithm and public
        /// key, which this row holds. Not mapped: LINQ to SQL reads it from the row in a
        /// projection.
        /// </summary>
        public AuditLogSignature SignatureInfo => this;

        [Association(Name = "AuditLogEvent_AuditLogSignature", Storage = "_AuditLogEvent", ThisKey = "AuditLogEventId", OtherKey = "Id", IsForeignKey = true)]
        public AuditLogEvent AuditLogEvent
        {
            get
            {
                return this._AuditLogEvent.Entity;
            }

            set
            {
                AuditLogEvent previousValue = this._AuditLogEvent.Entity;
                if (previousValue != value || this._AuditLogEvent.HasLoadedOrAssignedValue == false)
                {
                    if (previousValue != null)
                    {
                        this._AuditLogEvent.Entity = null;
                        previousValue.AuditLogSignatures.Remove(this);
                    }

                    this._AuditLogEvent.Entity = value;
                    if (value != null)
                    {
                        value.AuditLogSignatures.Add(this);
                        this.AuditLogEventId = value.Id;
                    }
                    else
                    {
                        this.AuditLogEventId = default(int);
                    }
                }
            }
        }
    }
}
