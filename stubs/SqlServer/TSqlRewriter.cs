// Stand-in for SQL Server (the System.Data.SqlClient provider), used because SQL Server is not
// available here: rewrites the T-SQL that LINQ to SQL emits (in its SQL Server 2008 mode) into SQL
// that SQLite runs. Only the constructs this program's queries emit are rewritten:
//   SELECT [DISTINCT] TOP (n) ...           -> SELECT [DISTINCT] ... LIMIT n   (also in sub-selects)
//   SELECT TOP n ...                        -> SELECT ... LIMIT n   (the archive queries of Models/RCArchive)
//   sys.tables                              -> the tables of sqlite_master
//   [dbo].name                              -> name   (the database's functions, see ExpandDigitsFunction)
//   x = 'True' | 'False'                    -> x = 1 | 0   (the text SQL Server converts to a BIT)
//   IF cond BEGIN statements END            -> split by TrySplitIf; the command runs statements if cond holds
//   a statement, a blank line, SELECT ...   -> a statement; SELECT ...   (SCOPE_IDENTITY after INSERT)
//   SCOPE_IDENTITY()                        -> last_insert_rowid()
//   CONVERT(type, x)                        -> CAST(x AS <SQLite type>); DATE to midnight text
//   N'...'                                  -> '...'
//   a + b with an operand known as a string -> a || b
//   DATEADD(ms | day, n, d)                 -> d moved by n (DateTime.AddMinutes)
//   DATEPART(HOUR | MINUTE | SECOND | MILLISECOND, d)   -> that part of d (DateTime.TimeOfDay)
//   LEN(s)                                  -> length(s)   (string.Length)
//   ... OUTER APPLY (SELECT TOP (1) c, ... FROM r) AS [t] ...   -> each [t].[c] of the statement
//                                              -> (SELECT c FROM r LIMIT 1)   (GroupBy(...).First())
// Date and time values are text in the form Mono.Data.Sqlite writes DateTime parameters in
// ("yyyy-MM-dd HH:mm:ss" with up to seven trimmed fraction digits), so text comparison orders them.

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Stubs.SqlServer
{
    /// <summary>
    /// Rewrites the T-SQL that LINQ to SQL emits into SQLite SQL.
    /// </summary>
    public static class TSqlRewriter
    {
        private enum Kind
        {
            Space,
            Word,
            Name,
            String,
            Number,
            Parameter,
            Symbol,
            Group,
            Raw,
        }

        /// <summary>
        /// Rewrites T-SQL text into SQLite SQL. The parameters decide whether a <c>+</c> with a
        /// parameter operand is a string concatenation.
        /// </summary>
        public static string Rewrite(string sql, DbParameterCollection parameters)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return sql;
            }

            int position = 0;
            List<Node> nodes = Parse(sql, ref position, 0);
            SeparateStatements(nodes);
            RewriteLevel(nodes, parameters);
            return Render(nodes);
        }

        private static List<Node> Parse(string sql, ref int position, int depth)
        {
            var nodes = new List<Node>();
            while (position < sql.Length)
            {
                char c = sql[position];
                int start = position;
                if (c == ')' && depth > 0)
                {
                    position++;
                    return nodes;
                }

                if (c == '(')
                {
                    position++;
                    nodes.Add(new Node(Kind.Group, null) { Children = Parse(sql, ref position, depth + 1) });
                }
                else if (char.IsWhiteSpace(c))
                {
                    while (position < sql.Length && char.IsWhiteSpace(sql[position]))
                    {
                        position++;
                    }

                    nodes.Add(new Node(Kind.Space, sql.Substring(start, position - start)));
                }
                else if (c == '-' && At(sql, position + 1, '-'))
                {
                    position = sql.IndexOf('\n', position);
                    position = position < 0 ? sql.Length : position;
                    nodes.Add(new Node(Kind.Space, sql.Substring(start, position - start)));
                }
                else if ((c == 'N' || c == 'n') && At(sql, position + 1, '\''))
                {
                    position++;
                    nodes.Add(new Node(Kind.String, ReadQuoted(sql, ref position, '\'')));
                }
                else if (c == '\'')
                {
                    nodes.Add(new Node(Kind.String, ReadQuoted(sql, ref position, '\'')));
                }
                else if (c == '[')
                {
                    nodes.Add(new Node(Kind.Name, ReadQuoted(sql, ref position, ']')));
                }
                else if (c == '"')
                {
                    nodes.Add(new Node(Kind.Name, ReadQuoted(sql, ref position, '"')));
                }
                else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    position++;
                    while (position < sql.Length && (char.IsLetterOrDigit(sql[position]) || "_@#$".IndexOf(sql[position]) >= 0))
                    {
                        position++;
                    }

                    nodes.Add(new Node(c == '@' ? Kind.Parameter : Kind.Word, sql.Substring(start, position - start)));
                }
                else if (char.IsDigit(c))
                {
                    while (position < sql.Length && (char.IsDigit(sql[position]) || sql[position] == '.'))
                    {
                        position++;
                    }

                    nodes.Add(new Node(Kind.Number, sql.Substring(start, position - start)));
                }
                else
                {
                    position++;
                    nodes.Add(new Node(Kind.Symbol, c.ToString()));
                }
            }

            return nodes;
        }

        private static bool At(string sql, int position, char c)
        {
            return position < sql.Length && sql[position] == c;
        }

        private static string ReadQuoted(string sql, ref int position, char close)
        {
            int start = position;
            position++;
            while (position < sql.Length)
            {
                if (sql[position] == close)
                {
                    if (At(sql, position + 1, close))
                    {
                        position += 2;
                        continue;
                    }

                    position++;
                    return sql.Substring(start, position - start);
                }

                position++;
            }

            return sql.Substring(start);
        }

        private static void SeparateStatements(List<Node> nodes)
        {
            // LINQ to SQL separates statements by a blank line only (INSERT ... VALUES (...), a
            // blank line, SELECT CONVERT(Int,SCOPE_IDENTITY())); SQLite needs a semicolon.
            for (int i = 1; i + 1 < nodes.Count; i++)
            {
                if (nodes[i].Kind == Kind.Space && nodes[i].Text.Count(c => c == '\n') >= 2
                    && IsWord(nodes[i + 1], "SELECT") && !IsSymbol(nodes[i - 1], ";"))
                {
                    nodes.Insert(i, new Node(Kind.Symbol, ";"));
                    i++;
                }
            }
        }

        private static void RewriteLevel(List<Node> nodes, DbParameterCollection parameters)
        {
            foreach (Node node in nodes.Where(n => n.Kind == Kind.Group))
            {
                RewriteLevel(node.Children, parameters);
            }

            RewriteFunctions(nodes);
            RewriteSystemTablesAndBits(nodes);
            RewriteTop(nodes);
            RewriteOuterApply(nodes);
            RewritePlus(nodes, parameters);
        }

        private static void RewriteFunctions(List<Node> nodes)
        {
            for (int i = 0; i + 1 < nodes.Count; i++)
            {
                if (nodes[i].Kind != Kind.Word || nodes[i + 1].Kind != Kind.Group)
                {
                    continue;
                }

                List<string> args = SplitArguments(nodes[i + 1].Children);
                Node replacement;
                switch (nodes[i].Text.ToUpperInvariant())
                {
                    case "SCOPE_IDENTITY":
                        replacement = new Node(Kind.Raw, "last_insert_rowid()");
                        break;
                    case "CONVERT":
                        replacement = ConvertCall(nodes[i + 1].Children, args[1]);
                        break;
                    case "DATEADD":
                        replacement = new Node(Kind.Raw, DateAdd(args[0], args[1], args[2]));
                        break;
                    case "DATEPART":
                        replacement = new Node(Kind.Raw, DatePart(args[0], args[1]));
                        break;
                    case "LEN":
                        // SQL Server's LEN does not count trailing spaces, but SQLite's length
                        // does, so for 'ab ' this gives 3 here where SQL Server gives 2.
                        replacement = new Node(Kind.Raw, "length(" + args[0] + ")");
                        break;
                    default:
                        continue;
                }

                nodes[i] = replacement;
                nodes.RemoveAt(i + 1);
            }
        }

        private static Node ConvertCall(List<Node> children, string value)
        {
            // The type is the first word: NVarChar also in NVarChar(50).
            string type = children.First(n => n.Kind == Kind.Word).Text;
            switch (type.ToUpperInvariant())
            {
                // A BIT target becomes a plain integer cast: CONVERT(BIT, 5) is 1 on SQL Server,
                // while CAST(5 AS INTEGER) keeps 5 here.
                case "BIT":
                case "INT":
                case "BIGINT":
                    return new Node(Kind.Raw, "CAST(" + value + " AS INTEGER)");
                case "FLOAT":
                    return new Node(Kind.Raw, "CAST(" + value + " AS REAL)");
                case "DECIMAL":
                    return new Node(Kind.Raw, "CAST(" + value + " AS NUMERIC)");
                // The length in NVarChar(n) is dropped, so the text is never cut to n characters
                // as it is on SQL Server.
                case "NVARCHAR":
                    return new Node(Kind.Raw, "CAST(" + value + " AS TEXT)") { IsString = true };
                // SQL Server's DATE type holds no time of day, but here the result stays text with
                // a midnight time, such as '2020-01-31 00:00:00'.
                case "DATE":
                    return new Node(Kind.Raw, "strftime('%Y-%m-%d 00:00:00', " + value + ")");
                default:
                    // Any other target type throws here, even ones SQL Server can convert to.
                    throw new NotSupportedException("CONVERT(" + type + ", ...) is not supported by the SQL Server stand-in.");
            }
        }

        private static string DateAdd(string part, string number, string date)
        {
            string modifier;
            switch (part.ToUpperInvariant())
            {
                case "MS":
                    modifier = "((" + number + ") / 1000.0) || ' seconds'";
                    break;
                case "DAY":
                    modifier = "(" + number + ") || ' days'";
                    break;
                default:
                    // Only ms and day are handled here; other date parts that SQL Server accepts,
                    // such as month or year, throw instead.
                    throw new NotSupportedException("DATEADD(" + part + ", ...) is not supported by the SQL Server stand-in.");
            }

            // strftime's %f always has three fraction digits; DateTime parameters have none when
            // the fraction is zero, so zeros (and a bare '.') are trimmed to compare equal.
            return "rtrim(rtrim(strftime('%Y-%m-%d %H:%M:%f', " + date + ", " + modifier + "), '0'), '.')";
        }

        private static string DatePart(string part, string date)
        {
            switch (part.ToUpperInvariant())
            {
                case "HOUR":
                    return "CAST(strftime('%H', " + date + ") AS INTEGER)";
                case "MINUTE":
                    return "CAST(strftime('%M', " + date + ") AS INTEGER)";
                case "SECOND":
                    return "CAST(strftime('%S', " + date + ") AS INTEGER)";
                case "MILLISECOND":
                    return "(CAST(round(strftime('%f', " + date + ") * 1000) AS INTEGER) % 1000)";
                default:
                    // Only these four parts are handled here; other parts SQL Server accepts, such
                    // as DAY or YEAR, throw instead.
                    throw new NotSupportedException("DATEPART(" + part + ", ...) is not supported by the SQL Server stand-in.");
            }
        }

        /// <summary>
        /// Splits T-SQL of the form <c>IF condition BEGIN statements END</c> into its condition and
        /// its statements, each rewritten; false for any other text.
        /// </summary>
        public static bool TrySplitIf(string sql, DbParameterCollection parameters, out string condition, out string statements)
        {
            condition = statements = null;
            int position = 0;
            List<Node> nodes = Parse(sql ?? string.Empty, ref position, 0);
            int first = NextSolid(nodes, 0);
            int begin = nodes.FindIndex(n => IsWord(n, "BEGIN"));
            int end = nodes.FindLastIndex(n => IsWord(n, "END"));
            if (first >= nodes.Count || !IsWord(nodes[first], "IF") || begin < 0 || end < begin)
            {
                return false;
            }

            condition = Rewrite(Render(nodes.GetRange(first + 1, begin - first - 1)), parameters);
            statements = Rewrite(Render(nodes.GetRange(begin + 1, end - begin - 1)), parameters);
            return true;
        }

        private static void RewriteSystemTablesAndBits(List<Node> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if ((IsWord(nodes[i], "dbo") || (nodes[i].Kind == Kind.Name && nodes[i].Text.Equals("[dbo]", StringComparison.OrdinalIgnoreCase))) && i + 1 < nodes.Count && IsSymbol(nodes[i + 1], "."))
                {
                    nodes.RemoveRange(i, 2);
                }

                if (IsWord(nodes[i], "sys") && i + 2 < nodes.Count && IsSymbol(nodes[i + 1], ".") && IsWord(nodes[i + 2], "tables"))
                {
                    // On SQL Server, sys.tables has many columns, but this subquery yields only
                    // name, so a query that reads any other sys.tables column fails here.
                    nodes[i] = new Node(Kind.Raw, "(SELECT name FROM sqlite_master WHERE type = 'table')");
                    nodes.RemoveRange(i + 1, 2);
                }
                else if (nodes[i].Kind == Kind.String && i > 0 && IsSymbol(nodes[NextSolidBefore(nodes, i - 1)], "="))
                {
                    string text = nodes[i].Text.Trim('\'');
                    if (text.Equals("True", StringComparison.OrdinalIgnoreCase) || text.Equals("False", StringComparison.OrdinalIgnoreCase))
                    {
                        nodes[i] = new Node(Kind.Raw, text.Equals("True", StringComparison.OrdinalIgnoreCase) ? "1" : "0");
                    }
                }
            }
        }

        private static int NextSolidBefore(List<Node> nodes, int index)
        {
            while (index > 0 && nodes[index].Kind == Kind.Space)
            {
                index--;
            }

            return index;
        }

        private static void RewriteTop(List<Node> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (!IsWord(nodes[i], "SELECT"))
                {
                    continue;
                }

                int top = NextSolid(nodes, i + 1);
                if (top < nodes.Count && IsWord(nodes[top], "DISTINCT"))
                {
                    top = NextSolid(nodes, top + 1);
                }

                int group = NextSolid(nodes, top + 1);
                if (top >= nodes.Count || !IsWord(nodes[top], "TOP") || group >= nodes.Count || (nodes[group].Kind != Kind.Group && nodes[group].Kind != Kind.Number))
                {
                    continue;
                }

                string limit = nodes[group].Kind == Kind.Number ? nodes[group].Text : Render(nodes[group].Children).Trim();
                nodes.RemoveRange(top, NextSolid(nodes, group + 1) - top);

                // The SELECT ends at the end of its level or at a ';'.
                int end = top;
                while (end < nodes.Count && !IsSymbol(nodes[end], ";"))
                {
                    end++;
                }

                while (end > top && nodes[end - 1].Kind == Kind.Space)
                {
                    end--;
                }

                nodes.Insert(end, new Node(Kind.Raw, " LIMIT " + limit));
            }
        }

        private static void RewriteOuterApply(List<Node> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                int apply = NextSolid(nodes, i + 1);
                int group = NextSolid(nodes, apply + 1);
                int alias = NextSolid(nodes, NextSolid(nodes, group + 1) + 1);
                if (!IsWord(nodes[i], "OUTER") || alias >= nodes.Count || !IsWord(nodes[apply], "APPLY") || nodes[group].Kind != Kind.Group)
                {
                    continue;
                }

                // The applied SELECT's columns by name (its alias, else its last name part), each
                // with its expression; the rest (FROM ... LIMIT 1) stays with every column.
                List<Node> select = nodes[group].Children;
                int from = select.FindIndex(n => IsWord(n, "FROM"));
                string rest = Render(select.GetRange(from, select.Count - from));
                var columns = new Dictionary<string, string>();
                int start = NextSolid(select, select.FindIndex(n => IsWord(n, "SELECT")) + 1);
                for (int k = start; k <= from; k++)
                {
                    if (k == from || IsSymbol(select[k], ","))
                    {
                        List<Node> item = select.GetRange(start, k - start);
                        int asWord = item.FindLastIndex(n => IsWord(n, "AS"));
                        Node name = item.Last(n => n.Kind == Kind.Name);
                        columns[name.Text] = Render(asWord < 0 ? item : item.GetRange(0, asWord)).Trim();
                        start = k + 1;
                    }
                }

                string table = nodes[alias].Text;
                nodes.RemoveRange(i, alias + 1 - i);
                ReplaceAppliedColumns(nodes, table, columns, rest);
                i--;
            }
        }

        private static void ReplaceAppliedColumns(List<Node> nodes, string table, Dictionary<string, string> columns, string rest)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Kind == Kind.Group)
                {
                    ReplaceAppliedColumns(nodes[i].Children, table, columns, rest);
                }
                else if (nodes[i].Kind == Kind.Name && nodes[i].Text == table && i + 2 < nodes.Count && IsSymbol(nodes[i + 1], ".") && columns.ContainsKey(nodes[i + 2].Text))
                {
                    nodes[i] = new Node(Kind.Raw, "(SELECT " + columns[nodes[i + 2].Text] + " " + rest + ")");
                    nodes.RemoveRange(i + 1, 2);
                }
            }
        }

        private static void RewritePlus(List<Node> nodes, DbParameterCollection parameters)
        {
            // Operands: ranges of nodes (a qualified name, a function call, a group, a literal, a
            // parameter) and single symbols between them. LINQ to SQL brackets every binary
            // expression, so the operands joined by '+' at one level belong to one operator.
            var operands = new List<int[]>();
            for (int i = NextSolid(nodes, 0); i < nodes.Count; i = NextSolid(nodes, i + 1))
            {
                int end = i;
                if (nodes[i].Kind != Kind.Symbol)
                {
                    while (end + 2 < nodes.Count && IsSymbol(nodes[end + 1], ".")
                        && (nodes[end + 2].Kind == Kind.Name || nodes[end + 2].Kind == Kind.Word))
                    {
                        end += 2;
                    }

                    if (nodes[end].Kind == Kind.Word && end + 1 < nodes.Count && nodes[end + 1].Kind == Kind.Group)
                    {
                        end++;
                    }
                }

                operands.Add(new[] { i, end });
                i = end;
            }

            for (int last = operands.Count - 1; last >= 0; last--)
            {
                int first = last;
                while (first >= 2 && nodes[operands[first][0]].Kind != Kind.Symbol
                    && IsSymbol(nodes[operands[first - 1][0]], "+") && nodes[operands[first - 2][0]].Kind != Kind.Symbol)
                {
                    first -= 2;
                }

                bool concatenation = false;
                for (int k = first; k <= last; k += 2)
                {
                    concatenation |= IsString(nodes, operands[k], parameters);
                }

                for (int k = first + 1; concatenation && k < last; k += 2)
                {
                    nodes[operands[k][0]].Text = "||";
                }

                last = first;
            }
        }

        private static bool IsString(List<Node> nodes, int[] range, DbParameterCollection parameters)
        {
            if (range[0] != range[1])
            {
                return false;
            }

            Node node = nodes[range[0]];
            switch (node.Kind)
            {
                case Kind.String:
                    return true;
                case Kind.Raw:
                    return node.IsString;
                case Kind.Parameter:
                    return IsStringParameter(node.Text, parameters);
                case Kind.Group:
                    // A concatenation rewritten already, or one operand in brackets.
                    List<Node> children = node.Children;
                    if (children.Any(n => IsSymbol(n, "||")))
                    {
                        return true;
                    }

                    int start = NextSolid(children, 0);
                    int end = children.Count - 1;
                    while (end >= 0 && children[end].Kind == Kind.Space)
                    {
                        end--;
                    }

                    return start == end && IsString(children, new[] { start, end }, parameters);
                default:
                    return false;
            }
        }

        private static bool IsStringParameter(string name, DbParameterCollection parameters)
        {
            if (parameters == null)
            {
                return false;
            }

            string bare = name.TrimStart('@');
            foreach (DbParameter parameter in parameters)
            {
                if (string.Equals(parameter.ParameterName.TrimStart('@', ':', '$'), bare, StringComparison.OrdinalIgnoreCase))
                {
                    return parameter.Value is string;
                }
            }

            return false;
        }

        private static int NextSolid(List<Node> nodes, int index)
        {
            while (index < nodes.Count && nodes[index].Kind == Kind.Space)
            {
                index++;
            }

            return index;
        }

        private static bool IsWord(Node node, string word)
        {
            return node.Kind == Kind.Word && string.Equals(node.Text, word, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSymbol(Node node, string symbol)
        {
            return node.Kind == Kind.Symbol && node.Text == symbol;
        }

        private static List<string> SplitArguments(List<Node> children)
        {
            var args = new List<string>();
            int start = 0;
            for (int i = 0; i <= children.Count; i++)
            {
                if (i == children.Count || IsSymbol(children[i], ","))
                {
                    args.Add(Render(children.GetRange(start, i - start)).Trim());
                    start = i + 1;
                }
            }

            return args;
        }

        private static string Render(List<Node> nodes)
        {
            var builder = new StringBuilder();
            foreach (Node node in nodes)
            {
                if (node.Kind == Kind.Group)
                {
                    builder.Append('(').Append(Render(node.Children)).Append(')');
                }
                else
                {
                    builder.Append(node.Text);
                }
            }

            return builder.ToString();
        }

        private sealed class Node
        {
            public Node(Kind kind, string text)
            {
                this.Kind = kind;
                this.Text = text;
            }

            public Kind Kind { get; }

            public string Text { get; set; }

            public List<Node> Children { get; set; }

            public bool IsString { get; set; }
        }
    }
}
