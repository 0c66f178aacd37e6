namespace RCWebViewDBLibrary.Models
{
    using System.Data;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// LINQ to SQL data context of the main database.
    /// </summary>
    public partial class AdminConfigDataContext : DataContext
    {
        private static readonly MappingSource MappingSource = new AttributeMappingSource();

        /// <summary>
        /// A data context over the given connection.
        /// </summary>
        public AdminConfigDataContext(IDbConnection connection)
            : base(connection, MappingSource)
        {
        }

        /// <summary>
        /// A data context over a new connection with the given connection string, made by the
        /// configured provider of the main database.
        /// </summary>
        public AdminConfigDataContext(string connection)
            : base(DatabaseConnection.CreateConnection(connection), MappingSource)
        {
        }

        public Table<Site> Sites => this.GetTable<Site>();

        public Table<Role> Roles => this.GetTable<Role>();

        public Table<AlarmHistory> AlarmHistories => this.GetTable<AlarmHistory>();

        public Table<AHACReportTemplate> AHACReportTemplates => this.GetTable<AHACReportTemplate>();

        public Table<FileStorage> FileStorages => this.GetTable<FileStorage>();

        public Table<AlarmNotificationRule> AlarmNotificationRules => this.GetTable<AlarmNotificationRule>();

        public Table<AlarmTypeRule> AlarmTypeRules => this.GetTable<AlarmTypeRule>();

        public Table<Event> Events => this.GetTable<Event>();

        public Table<EnterpriseScheduleQueue> EnterpriseScheduleQueues => this.GetTable<EnterpriseScheduleQueue>();

        /// <summary>
        /// The text with each run of digits padded with the padding to the length, so that texts
        /// with numbers sort by those numbers ("AI2" before "AI10"): the database's function.
        /// </summary>
        [Function(Name = "dbo.ExpandDigits", IsComposable = true)]
        public string ExpandDigits(string value, int length, char padding)
        {
            return (string)this.ExecuteMethodCall(this, (System.Reflection.MethodInfo)System.Reflection.MethodBase.GetCurrentMethod(), value, length, padding).ReturnValue;
        }
    }
}
