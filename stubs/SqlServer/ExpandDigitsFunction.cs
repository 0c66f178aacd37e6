// Stand-in for SQL Server (see SqlServerStandInConnection.cs): the main database's scalar function
// dbo.ExpandDigits(text, width, pad), which pads every run of digits in the text to the width with
// the pad character ("AI2", 7, '0' gives "AI0000002") so that names sort by their numbers; given
// to SQLite as ExpandDigits (TSqlRewriter drops the "dbo." of the call).

using System;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
    /// <summary>
    /// The function ExpandDigits of the main database.
    /// </summary>
    [SqliteFunction(Name = "ExpandDigits", Arguments = 3, FuncType = FunctionType.Scalar)]
    public sealed class ExpandDigitsFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || args[0] is DBNull)
            {
                return args[0];
            }

            int width = Convert.ToInt32(args[1]);
            string pad = Convert.ToString(args[2]);
            char padding = args[2] is string && pad.Length > 0 ? pad[0] : Convert.ToChar(Convert.ToInt32(args[2]));
            return Regex.Replace(Convert.ToString(args[0]), @"\d+", digits => digits.Value.PadLeft(width, padding));
        }
    }
}
