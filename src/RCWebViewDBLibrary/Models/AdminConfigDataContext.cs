namespace RCWebViewDBLibrary.Models
{
    using System.Data;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Reflection;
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

        public Table<EnterpriseSchedule> EnterpriseSchedules => this.GetTable<EnterpriseSchedule>();

        public Table<ScheduleTree> ScheduleTrees => this.GetTable<ScheduleTree>();

        public Table<Block> Blocks => this.GetTable<Block>();

        public Table<HierarchicalBlockMap> HierarchicalBlockMaps => this.GetTable<HierarchicalBlockMap>();

        public Table<ScheduleBlockMap> ScheduleBlockMaps => this.GetTable<ScheduleBlockMap>();

        /// <summary>
        /// The database's function that pads every run of digits in the text to the width with
        /// the character ("AI2", 7, '0' gives "AI0000002"), so that names sort by their numbers.
        /// </summary>
        [Function(Name = "dbo.ExpandDigits", IsComposable = true)]
        public string ExpandDigits(string text, int width, char pad)
        {
            return (string)this.ExecuteMethodCall(this, (MethodInfo)MethodBase.GetCurrentMethod(), text, width, pad).ReturnValue;
        }
    }
}
