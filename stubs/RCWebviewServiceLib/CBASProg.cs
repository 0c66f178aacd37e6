// Part of the stand-in for the device service (see Webview.cs): the COM class CBASProg, a program
// of a device as its worksheet shows it, read from and written to a simulated object
// "<device>PRG<n>": its name and description, and in its property bag "programState" (1 running),
// "manual", "exit", "rcp" (an RCP program), "timer", "time", "timeRemaining"; its size is that of
// its code (see CBASCode.cs).

namespace RCWebviewServiceLib
{
    /// <summary>
    /// A program of a device.
    /// </summary>
    public class CBASProg
    {
        public bool UseLegacyEncoding { get; set; }

        public string Mne { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Gets the size of the program's code in bytes.
        /// </summary>
        public int Size { get; internal set; }

        /// <summary>
        /// Gets or sets 1 when the program runs, 0 when it is stopped.
        /// </summary>
        public int ProgramState { get; set; }

        public bool Manual { get; set; }

        public bool Exit { get; set; }

        public bool IsRCPProgram { get; internal set; }

        public bool Timer { get; set; }

        public string Time { get; set; }

        public string TimeRemaining { get; set; }

        internal void Read(SimulatedObject item)
        {
            this.Mne = item.Mnemonic;
            this.Name = item.Name ?? string.Empty;
            this.Description = item.Description ?? string.Empty;
            this.Size = CBASCode.SizeOf(item.Get("code", new string[0]));
            this.ProgramState = item.Get("programState", 0);
            this.Manual = item.Get("manual", false);
            this.Exit = item.Get("exit", false);
            this.IsRCPProgram = item.Get("rcp", false);
            this.Timer = item.Get("timer", false);
            this.Time = item.Get<string>("time");
            this.TimeRemaining = item.Get<string>("timeRemaining");
        }

        internal void Write(SimulatedObject item)
        {
            item.Name = this.Name;
            item.Description = this.Description;
            item.Set("programState", this.ProgramState);
            item.Set("manual", this.Manual);
            item.Set("timer", this.Timer);
            item.Set("time", this.Time);
            item.Set("timeRemaining", this.TimeRemaining);
        }
    }
}
