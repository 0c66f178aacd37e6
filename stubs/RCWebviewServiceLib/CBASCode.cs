// Part of the stand-in for the device service (see Webview.cs): the COM class CBASCode, the code of
// a program of a device, read from and written to a simulated object "<device>PRG<n>": in its
// property bag "code" (the lines), "traces" (a flag a line, set while the line is traced) and
// "locals" (the program's local variables and their values, by name). Setting ProgramCode compiles
// the lines as the stand-in's compiler understands them: each line a line number and a statement,
// the numbers rising, and every GOTO, GOSUB and THEN naming a line that exists; the points the code
// names are the words that read as object mnemonics ("12AI1").

using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// The code of a program.
    /// </summary>
    public class CBASCode
    {
        private static readonly Regex Jump = new Regex(@"\b(GOTO|GOSUB|THEN)(\s+)(\d+)", RegexOptions.IgnoreCase);

        private CBASProgramLines programCode = new CBASProgramLines();

        public bool IsGood { get; internal set; } = true;

        /// <summary>
        /// Gets a value indicating whether the code has been loaded from the device.
        /// </summary>
        public bool FirstLoad { get; internal set; }

        public PointWSState State { get; internal set; } = PointWSState.PointWSState_Idle;

        public string Mne { get; internal set; }

        /// <summary>
        /// Gets the size of the code in bytes (each line with its line end).
        /// </summary>
        public int Size { get; internal set; }

        /// <summary>
        /// Gets the size of the code last written to the device.
        /// </summary>
        public int WriteSize { get; internal set; }

        public bool CompileDecompileError { get; internal set; }

        public string ErrorCodes { get; internal set; } = string.Empty;

        /// <summary>
        /// Gets or sets the id of the operation that writes the code.
        /// </summary>
        public string Guid { get; set; }

        public bool useDescriptors { get; set; }

        public bool InlineValues { get; set; }

        public CBASCodeMessages Messages { get; private set; } = new CBASCodeMessages();

        public CBASCodeTraceFlags TraceFlags { get; private set; } = new CBASCodeTraceFlags();

        public CBASLocalPointList LocalVariables { get; private set; } = new CBASLocalPointList();

        public CBASLocalPointList PointsInCode { get; private set; } = new CBASLocalPointList();

        public CBASLocalPointList LocalsAndTimeVariables
        {
            get
            {
                return this.LocalVariables;
            }
        }

        /// <summary>
        /// Gets or sets the lines of the code; setting them compiles them.
        /// </summary>
        public CBASProgramLines ProgramCode
        {
            get
            {
                return this.programCode;
            }

            set
            {
                this.programCode = value;
                this.Compile();
            }
        }

        /// <summary>
        /// The lines numbered 10, 20, 30, ... with their GOTO, GOSUB and THEN targets following;
        /// the renumbered code is compiled (see Messages).
        /// </summary>
        public CBASProgramLines RenumberLines(CBASProgramLines lines)
        {
            var numbers = new Dictionary<string, string>();
            foreach (Match number in lines.Items.Select(line => Regex.Match(line ?? string.Empty, @"^\s*(\d+)")).Where(number => number.Success))
            {
                numbers[number.Groups[1].Value] = ((numbers.Count + 1) * 10).ToString();
            }

            var renumbered = new CBASProgramLines();
            foreach (string line in lines.Items)
            {
                Match number = Regex.Match(line ?? string.Empty, @"^(\s*)(\d+)");
                string text = number.Success ? number.Groups[1].Value + numbers[number.Groups[2].Value] + line.Substring(number.Length) : line;
                renumbered.Add(CBASCode.Jump.Replace(text, jump => numbers.TryGetValue(jump.Groups[3].Value, out string target) ? jump.Groups[1].Value + jump.Groups[2].Value + target : jump.Value));
            }

            this.ProgramCode = renumbered;
            return renumbered;
        }

        internal static int SizeOf(IEnumerable<string> lines)
        {
            return lines.Sum(line => (line ?? string.Empty).Length + 2);
        }

        internal void Read(SimulatedObject item)
        {
            this.Mne = item.Mnemonic;
            this.IsGood = this.FirstLoad = true;
            this.programCode = new CBASProgramLines();
            foreach (string line in item.Get("code", new string[0]))
            {
                this.programCode.Add(line);
            }

            this.Compile();
            this.WriteSize = this.Size;
            bool[] traces = item.Get("traces", new bool[0]);
            this.TraceFlags = new CBASCodeTraceFlags();
            for (int line = 0; line < this.programCode.Count; line++)
            {
                this.TraceFlags.Add(line < traces.Length && traces[line]);
            }

            this.LocalVariables = new CBASLocalPointList();
            foreach (var local in item.Get("locals", new JObject()).Properties())
            {
                this.LocalVariables.Add(new CBASLocalPoint { Name = local.Name, Value = (string)local.Value });
            }
        }

        /// <summary>
        /// Writes the code to the object; its lines are no longer traced.
        /// </summary>
        internal void Write(SimulatedObject item)
        {
            item.Set("code", this.programCode.Items);
            item.Set("traces", new bool[this.programCode.Count]);
            this.WriteSize = this.Size;
        }

        private void Compile()
        {
            var messages = new CBASCodeMessages();
            var numbers = new List<int>();
            List<string> lines = this.programCode.Items;
            for (int index = 0; index < lines.Count; index++)
            {
                Match line = Regex.Match(lines[index] ?? string.Empty, @"^\s*(\d+)\s+\S");
                if (!string.IsNullOrWhiteSpace(lines[index]) && !line.Success)
                {
                    messages.Add("Line " + (index + 1) + ": a line number and a statement are expected.");
                }
                else if (line.Success && numbers.Count > 0 && int.Parse(line.Groups[1].Value) <= numbers.Last())
                {
                    messages.Add("Line " + (index + 1) + ": line number " + line.Groups[1].Value + " does not follow " + numbers.Last() + ".");
                }

                if (line.Success)
                {
                    numbers.Add(int.Parse(line.Groups[1].Value));
                }
            }

            for (int index = 0; index < lines.Count; index++)
            {
                foreach (Match jump in CBASCode.Jump.Matches(lines[index] ?? string.Empty).Cast<Match>().Where(jump => !numbers.Contains(int.Parse(jump.Groups[3].Value))))
                {
                    messages.Add("Line " + (index + 1) + ": there is no line " + jump.Groups[3].Value + " to go to.");
                }
            }

            this.Messages = messages;
            this.CompileDecompileError = messages.Count > 0;
            this.Size = CBASCode.SizeOf(lines);
            this.PointsInCode = new CBASLocalPointList();
            foreach (string point in lines.SelectMany(text => Regex.Matches(text ?? string.Empty, @"\b\d+[A-Za-z]+\d+\b").Cast<Match>()).Select(point => point.Value).Distinct())
            {
                this.PointsInCode.Add(new CBASLocalPoint { Name = point });
            }
        }
    }
}
