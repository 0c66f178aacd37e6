namespace Torrinor.CrossCuttingServices.HexColours
{
    /// <summary>
    /// Formats colours as hexadecimal strings.
    /// </summary>
    public class HexColourFormatter
    {
    }
}
