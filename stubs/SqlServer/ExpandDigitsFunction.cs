// Part of the SQL Server stand-in (see TSqlRewriter.cs): the main database's scalar function
// dbo.ExpandDigits, which SQLite gets as a function of the connection ("[dbo].[ExpandDigits](...)"
// is rewritten to "ExpandDigits(...)").

using System;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
    /// <summary>
    /// ExpandDigits(text, length, padding): the text with each run of digits padded on the left
    /// with the padding character to the length, so that texts sort by their numbers.
    /// </summary>
    [SqliteFunction(Name = "ExpandDigits", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class ExpandDigitsFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            string text = args[0] as string;
            int length = Convert.ToInt32(args[1]);
            char padding = Convert.ToString(args[2])[0];
            return text == null ? null : Regex.Replace(text, @"\d+", digits => digits.Value.PadLeft(length, padding));
        }
    }
}
