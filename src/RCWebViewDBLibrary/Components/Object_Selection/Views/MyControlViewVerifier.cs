namespace RCWebViewDBLibrary.Components.Object_Selection.Views
{
    using System.IO;

    /// <summary>
    /// Tells whether a view has its myControl (mobile app) group file, in the "myControl" folder
    /// of the system's groups folder.
    /// </summary>
    public class MyControlViewVerifier : EquipmentViewVerifier
    {
        public MyControlViewVerifier(string groupJsonDirectory)
            : base(Path.Combine(groupJsonDirectory, "myControl"))
        {
        }
    }
}
