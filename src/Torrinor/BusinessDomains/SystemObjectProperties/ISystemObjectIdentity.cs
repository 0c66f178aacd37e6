namespace Torrinor.BusinessDomains.SystemObjectProperties
{
    /// <summary>
    /// Names a system object: its mnemonic on its system.
    /// </summary>
    public interface ISystemObjectIdentity
    {
    }
}
