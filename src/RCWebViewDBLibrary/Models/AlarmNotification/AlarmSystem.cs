namespace RCWebViewDBLibrary.Models.AlarmNotification
{
    /// <summary>
    /// A system that alarm notification rules name.
    /// </summary>
    public class AlarmSystem
    {
        public AlarmSystem(Systems system)
        {
            this.Id = system.Id;
            this.Name = system.SystemName;
        }

        public int Id { get; }

        public string Name { get; }
    }
}
