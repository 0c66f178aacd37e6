namespace RCWebViewDBLibrary.Components.Object_Selection.Views
{
    using System.IO;

    /// <summary>
    /// Tells whether an equipment view has its group file in the system's groups folder.
    /// </summary>
    public class EquipmentViewVerifier : IViewVerifier
    {
        private readonly string groupJsonDirectory;

        public EquipmentViewVerifier(string groupJsonDirectory)
        {
            this.groupJsonDirectory = groupJsonDirectory;
        }

        public bool Verify(string mnemonic)
        {
            return !string.IsNullOrEmpty(mnemonic) && File.Exists(Path.Combine(this.groupJsonDirectory, mnemonic + ".json"));
        }
    }
}
