namespace RCWebViewDBLibrary.Utilities.RefactorAttributes
{
    using System;

    /// <summary>
    /// Marks a member whose dependency is set by property injection instead of being passed to the
    /// constructor. The marker changes nothing at run time; it only records where the code still
    /// departs from constructor injection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ViolatesCtorInjectionAttribute : Attribute
    {
    }
}
