/*
 * Maps the AuditLogEvent table and its LINQ to SQL links: two references to AuditLogUser (the
 * actor and the approver), one each to AuditLogMnemonic and AuditLogDetail, and a set of
 * AuditLogSignature children. Each reference setter writes the linked row's Id into the matching
 * key column, so the columns and the objects agree when the event is submitted. The signature set
 * calls back into this class on add and remove so each signature points at its event.
 */
namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// One entry of the audit log: when, from where and by whom an action was taken, on which
    /// object, with which details.
    /// </summary>
    [Table(Name = "AuditLogEvent")]
    public partial class AuditLogEvent
    {
        /// <summary>
        /// The user who acted, tied to UserId.
        /// </summary>
        private EntityRef<AuditLogUser> _AuditLogUser;

        /// <summary>
        /// A second AuditLogUser reference, tied to ApprovalUser instead; the association names
        /// below keep the two apart.
        /// </summary>
        private EntityRef<AuditLogUser> _AuditLogApprovalUser;

        private EntityRef<AuditLogMnemonic> _AuditLogMnemonic;

        private EntityRef<AuditLogDetail> _AuditLogDetail;

        /// <summary>
        /// Children keyed by AuditLogSignature.AuditLogEventId; the attach and detach callbacks
        /// keep each signature's back reference in step.
        /// </summary>
        private EntitySet<AuditLogSignature> _AuditLogSignatures;

        public AuditLogEvent()
        {
            this._AuditLogUser = default(EntityRef<AuditLogUser>);
            this._AuditLogApprovalUser = default(EntityRef<AuditLogUser>);
            this._AuditLogMnemonic = default(EntityRef<AuditLogMnemonic>);
            this._AuditLogDetail = default(EntityRef<AuditLogDetail>);
            // The set must exist before any signature is added, since adding runs
            // attach_AuditLogSignatures.
            this._AuditLogSignatures = new EntitySet<AuditLogSignature>(this.attach_AuditLogSignatures, this.detach_AuditLogSignatures);
        }

        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// The time of the action, in UTC.
        /// </summary>
        [Column]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// The address the request came from.
        /// </summary>
        [Column]
        public string IPAddress { get; set; }

        /// <summary>
        /// The user who took the action (AuditLogUser.Id); null when none is known.
        /// </summary>
        [Column]
        public int? UserId { get; set; }

        /// <summary>
        /// The user who approved the change (AuditLogUser.Id); null without change approval.
        /// </summary>
        [Column]
        public int? ApprovalUser { get; set; }

        /// <summary>
        /// The reason given for the change.
        /// </summary>
        [Column]
        public string Reason { get; set; }

        /// <summary>
        /// The ActionReference of the action.
        /// </summary>
        [Column]
        public int ActionReference { get; set; }

        /// <summary>
        /// Key of the AuditLogMnemonic row; set by the AuditLogMnemonic setter.
        /// </summary>
        [Column]
        public int MnemonicId { get; set; }

        /// <summary>
        /// Key of the AuditLogDetail row; set by the AuditLogDetail setter.
        /// </summary>
        [Column]
        public int DetailsId { get; set; }

        [Association(Name = "AuditLogUser_AuditLogEvent", Storage = "_AuditLogUser", ThisKey = "UserId", OtherKey = "Id", IsForeignKey = true)]
        public AuditLogUser AuditLogUser
        {
            get
            {
                return this._AuditLogUser.Entity;
            }

            set
            {
                AuditLogUser previousValue = this._AuditLogUser.Entity;
                // The HasLoadedOrAssignedValue test lets the first assignment through even when it
                // equals the current value; for example, assigning null to a never-loaded
                // reference still sets UserId to null.
                if (previousValue != value || this._AuditLogUser.HasLoadedOrAssignedValue == false)
                {
                    this._AuditLogUser.Entity = value;
                    if (value != null)
                    {
                        // Copies the user's Id so the UserId column matches the object on submit.
                        this.UserId = value.Id;
                    }
                    else
                    {
                        this.UserId = default(int?);
                    }
                }
            }
        }

        /// <summary>
        /// Same AuditLogUser table, joined on ApprovalUser; the trailing 1 in the name separates it
        /// from the actor association.
        /// </summary>
        [Association(Name = "AuditLogUser_AuditLogEvent1", Storage = "_AuditLogApprovalUser", ThisKey = "ApprovalUser", OtherKey = "Id", IsForeignKey = true)]
        public AuditLogUser AuditLogApprovalUser
        {
            get
            {
                return this._AuditLogApprovalUser.Entity;
            }

            set
            {
                AuditLogUser previousValue = this._AuditLogApprovalUser.Entity;
                if (previousValue != value || this._AuditLogApprovalUser.HasLoadedOrAssignedValue == false)
                {
                    this._AuditLogApprovalUser.Entity = value;
                    if (value != null)
                    {
                        this.ApprovalUser = value.Id;
                    }
                    else
                    {
                        // Clearing the approver nulls ApprovalUser, the value kept for events
                        // without change approval.
                        this.ApprovalUser = default(int?);
                    }
                }
            }
        }

        [Association(Name = "AuditLogMnemonic_AuditLogEvent", Storage = "_AuditLogMnemonic", ThisKey = "MnemonicId", OtherKey = "Id", IsForeignKey = true)]
        public AuditLogMnemonic AuditLogMnemonic
        {
            get
            {
                return this._AuditLogMnemonic.Entity;
            }

            set
            {
                AuditLogMnemonic previousValue = this._AuditLogMnemonic.Entity;
                if (previousValue != value || this._AuditLogMnemonic.HasLoadedOrAssignedValue == false)
                {
                    this._AuditLogMnemonic.Entity = value;
                    if (value != null)
                    {
                        this.MnemonicId = value.Id;
                    }
                    else
                    {
                        // MnemonicId is not nullable, so removing the mnemonic leaves it at 0.
                        this.MnemonicId = default(int);
                    }
                }
            }
        }

        [Association(Name = "AuditLogDetail_AuditLogEvent", Storage = "_AuditLogDetail", ThisKey = "DetailsId", OtherKey = "Id", IsForeignKey = true)]
        public AuditLogDetail AuditLogDetail
        {
            get
            {
                return this._AuditLogDetail.Entity;
            }

            set
            {
                AuditLogDetail previousValue = this._AuditLogDetail.Entity;
                if (previousValue != value || this._AuditLogDetail.HasLoadedOrAssignedValue == false)
                {
                    this._AuditLogDetail.Entity = value;
                    if (value != null)
                    {
                        this.DetailsId = value.Id;
                    }
                    else
                    {
                        this.DetailsId = default(int);
                    }
                }
            }
        }

        /// <summary>
        /// No IsForeignKey here: this event is the parent, and the key lives on each signature.
        /// </summary>
        [Association(Name = "AuditLogEvent_AuditLogSignature", Storage = "_AuditLogSignatures", ThisKey = "Id", OtherKey = "AuditLogEventId")]
        public EntitySet<AuditLogSignature> AuditLogSignatures
        {
            get
            {
                return this._AuditLogSignatures;
            }

            set
            {
                // Assign fills the existing set with the given signatures instead of replacing the
                // set object, so the callbacks stay attached.
                this._AuditLogSignatures.Assign(value);
            }
        }

        private void attach_AuditLogSignatures(AuditLogSignature entity)
        {
            // Through the signature's setter this also copies this event's Id into its
            // AuditLogEventId.
            entity.AuditLogEvent = this;
        }

        private void detach_AuditLogSignatures(AuditLogSignature entity)
        {
            // The signature's setter then resets its AuditLogEventId to 0.
            entity.AuditLogEvent = null;
        }
    }
}
