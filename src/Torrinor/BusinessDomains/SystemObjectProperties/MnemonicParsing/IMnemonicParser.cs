namespace Torrinor.BusinessDomains.SystemObjectProperties.MnemonicParsing
{
    /// <summary>
    /// Parses the mnemonics of system objects.
    /// </summary>
    public interface IMnemonicParser
    {
    }
}
