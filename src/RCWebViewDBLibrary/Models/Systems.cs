namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;
    using RCWebViewDBLibrary.Utilities;

    /// <summary>
    /// A system (a network of panels reached through the device service) of a site.
    /// </summary>
    [Table(Name = "Systems")]
    public partial class Systems : Torrinor.BusinessDomains.AlarmHistory.IAlarmHistorySystemInfo, Torrinor.BusinessDomains.Systems.ISystemInfo
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SiteId { get; set; }

        [Column(CanBeNull = false)]
        public string SystemName { get; set; }

        [Column]
        public bool ArchiveEnabled { get; set; }

        [Column]
        public string ArchiveServerName { get; set; }

        [Column]
        public string ArchiveName { get; set; }

        /// <summary>
        /// The login name of the archive database, encrypted (see <see cref="ArchiveCredentials"/>);
        /// null when none is set.
        /// </summary>
        [Column]
        public string ArchiveUser { get; set; }

        /// <summary>
        /// The password of the archive database login, encrypted (see
        /// <see cref="ArchiveCredentials"/>); null when none is set.
        /// </summary>
        [Column]
        public string ArchiveUserPwd { get; set; }

        /// <summary>
        /// The folder of the system's images, the "pic" folder of its job.
        /// </summary>
        [Column]
        public string ImagesPath { get; set; }

        /// <summary>
        /// The login name the device service reaches the system's panels with, encrypted (see
        /// <see cref="ArchiveCredentials"/>); null when none is set.
        /// </summary>
        [Column]
        public string Login { get; set; }

        /// <summary>
        /// The password the device service reaches the system's panels with, encrypted; null when
        /// none is set.
        /// </summary>
        [Column]
        public string Password { get; set; }

        /// <summary>
        /// The name of the system for remote access; null when none is set.
        /// </summary>
        [Column]
        public string RemoteAccessSystemName { get; set; }

        /// <summary>
        /// The password of the remote access, encrypted; null when none is set.
        /// </summary>
        [Column]
        public string RemoteAccessPassword { get; set; }

        /// <summary>
        /// The advanced settings of the system, as JSON; null when none are set.
        /// </summary>
        [Column]
        public string AdvancedSettings { get; set; }

        /// <summary>
        /// The protocol of the system's panels: 1 for BACnet; null or 0 for the older RCP protocol.
        /// </summary>
        [Column]
        public int? Protocol { get; set; }

        /// <summary>
        /// The login name of the archive database in plain text; null when none is set.
        /// </summary>
        public string UnencryptedArchiveUser
        {
            get { return ArchiveCredentials.Decrypt(this.ArchiveUser); }
        }

        /// <summary>
        /// The password of the archive database login in plain text; null when none is set.
        /// </summary>
        public string UnencryptedArchiveUserPwd
        {
            get { return ArchiveCredentials.Decrypt(this.ArchiveUserPwd); }
        }
    }
}
