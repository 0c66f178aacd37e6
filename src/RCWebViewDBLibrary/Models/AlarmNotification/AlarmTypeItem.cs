namespace RCWebViewDBLibrary.Models.AlarmNotification
{
    /// <summary>
    /// An alarm type: its number and, where the site's alarm configuration names it, its name.
    /// </summary>
    public class AlarmTypeItem
    {
        public AlarmTypeItem()
        {
        }

        /// <summary>
        /// An alarm type of the site's alarm configuration.
        /// </summary>
        public AlarmTypeItem(AlarmConfigType alarmConfigType)
        {
            this.Type = alarmConfigType.TypeNumber ?? 0;
            this.Name = alarmConfigType.Name;
        }

        public int Type { get; set; }

        public string Name { get; set; }
    }
}
