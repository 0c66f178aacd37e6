namespace RCWebViewDBLibrary.Utilities.RefactorAttributes
{
    using System;

    /// <summary>
    /// Marks a member that is due to be reworked. The marker changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NeedsRefactorAttribute : Attribute
    {
    }
}
