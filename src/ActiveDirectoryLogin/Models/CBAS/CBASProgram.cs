/*
 * Builds a JSON-serialisable snapshot of a program from a CBASCode object: a status code and
 * message, the source lines, and either compiler messages or per-line trace flags, plus watch
 * values. The constructor fills most fields only when cbas.IsGood and cbas.FirstLoad are both
 * true; if IsGood is false it records only an error. CreateWatchList and CreateInlineWatch then
 * each call Webview.GetPointsReport, which fills a PRPointCollection passed by ref. The cbas
 * collections are indexed from 1 and are copied into 0-based arrays.
 */
using Newtonsoft.Json;
using RCWebviewServiceLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;

namespace ActiveDirectoryLogin.Models.CBAS
{
    /// <summary>
    /// OptOut serialises every public property unless it is marked to be ignored, so unset arrays
    /// and lists go out as null.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CBASProgram
    {
        /// <summary>
        /// Leaves every property at its default, so ErrorStatus is 0 and all collections are null.
        /// </summary>
        public CBASProgram()
        { }

        public CBASProgram(CBASCode cbas, bool descriptors, int systemId,
            List<string> watchPoints, string watchMne, bool inlineValues)
        {
            // If IsGood is false, only ErrorStatus 508 and cbas.ErrorCodes as the message are set;
            // everything else keeps its default.
            if (cbas.IsGood == true)
            {
                ErrorStatus = 200;
                ErrorMessage = @"Success";
                FirstLoad = cbas.FirstLoad;
                ProgramState = (int)cbas.State;

                // When FirstLoad is false, only the status, FirstLoad and ProgramState are set;
                // ProgramLines, Traces, Watches and InlineValues stay null.
                if (cbas.FirstLoad == true)
                {
                    // Both flags are assigned on cbas before ProgramCode and the watch data are
                    // read from it.
                    cbas.useDescriptors = descriptors;
                    cbas.InlineValues = inlineValues;
                    CBASProgramLines lines = cbas.ProgramCode;
                    int lineCount = lines.Count;

                    if (lineCount > 0)
                    {
                        ProgramLines = new string[lineCount];
                        // Shifts each line down one index, so a three-line program copies
                        // lines[1..3] into ProgramLines[0..2]. With zero lines, ProgramLines stays
                        // null.
                        for (int nx = 1; nx <= lineCount; ++nx)
                        {
                            ProgramLines[nx - 1] = lines[nx];
                        }
                    }

                    Mnemonic = cbas.Mne;

                    if (cbas.CompileDecompileError == true)
                    {

                        ErrorStatus = 515;
                        ErrorMessage = @"Decompile error.";

                        CBASCodeMessages messages = cbas.Messages;
                        int messageCount = messages.Count;
                        if (messageCount > 0)
                        {
                            CompilerMsgs = new string[messageCount];
                            for (int nx = 1; nx <= messageCount; ++nx)
                            {
                                CompilerMsgs[nx - 1] = messages[nx];
                            }
                        }
                    }
                    else
                    {

                        CBASCodeTraceFlags traces = cbas.TraceFlags;
                        if (traces.Count > 0)
                        {
                            // Caps the trace array at the line count, so 12 flags for 10 lines
                            // give a 10-entry array and the last two flags are dropped.
                            int maxTraceCount = Math.Min(traces.Count, lineCount);
                            Traces = new int[maxTraceCount];
                            for (int nx = 1; nx <= maxTraceCount; ++nx)
                            {
                                if (traces[nx] == true)
                                {
                                    Traces[nx - 1] = 1;
                                }
                                else
                                {
                                    Traces[nx - 1] = 0;
                                }
                            }
                        }
                    }
                    
                    CreateWatchList(cbas, systemId, watchPoints, watchMne);
                    CreateInlineWatch(cbas, systemId, inlineValues);
                }
            }
            else
            {
                ErrorStatus = 508;
                ErrorMessage = cbas.ErrorCodes;
            }
        }

        [JsonProperty(@"autoManual")]
        public int AutoManual { get; set; }

        [JsonProperty(@"compilerMsgs")]
        public string[] CompilerMsgs { get; set; }  //collection.

        [JsonProperty(@"description")]
        public string Description { get; set; }

        [JsonProperty(@"errMSG")]
        public string ErrorMessage { get; set; }

        [JsonProperty(@"errStatus")]
        public int ErrorStatus { get; set; }

        [JsonProperty(@"exit")]
        public bool Exit { get; set; }

        [JsonProperty(@"initialLoad")]
        public bool FirstLoad { get; set; }

        [JsonProperty(@"instance")]
        public int Instance { get; set; }

        [JsonProperty(@"mne")]
        public string Mnemonic { get; set; }

        [JsonProperty(@"name")]
        public string Name { get; set; }

        [JsonProperty(@"programLines")]
        public string[] ProgramLines { get; set; }  //Collection.

        [JsonProperty(@"programState")]
        public int ProgramState { get; set; }

        [JsonProperty(@"programPointsCount")]
        public int ProgramPointsCount { get; set; }

        [JsonProperty(@"run")]
        public bool Run { get; set; }

        [JsonProperty(@"size")]
        public int Size { get; set; }

        [JsonProperty(@"time")]
        public string Time { get; set; }

        [JsonProperty(@"timer")]
        public bool Timer { get; set; }

        [JsonProperty(@"timeRemaining")]
        public string TimeRemaining { get; set; }

        /// <summary>
        /// One entry per program line: 1 where the trace flag is true and 0 where it is false.
        /// </summary>
        [JsonProperty(@"traces")]
        public int[] Traces { get; set; }

        [JsonProperty(@"watches")]
        public List<WatchPoint> Watches { get; set; }

        [JsonProperty(@"inlineValues")]
        public Dictionary<string, WatchPoint> InlineValues { get; set; }

        //////////////////////////////////////

        public string GetCode()
        {
            // Needs ProgramLines to be set; the lines are joined with CRLF.
            return String.Join("\r\n", ProgramLines);
        }        

        /// <summary>
        /// Lists local variables first, using their own names and values, and then the named points
        /// returned by a single report call. watchPoints must not be null, because it is enumerated
        /// directly.
        /// </summary>
        protected void CreateWatchList(CBASCode cbas, int systemId, List<string> watchPoints, string watchMne)
        {
            Watches = new List<WatchPoint>();

            CBASLocalPointList localVars = cbas.LocalVariables;
            for (int nx = 1; nx <= localVars.Count; ++nx)
            {
                var watchPointLocal = localVars[nx];
                Watches.Add(new WatchPoint(watchPointLocal.Name, watchPointLocal.Value));
            }

            PRPointCollection points = new PRPointCollection();
            foreach (string name in watchPoints)
            {
                PRPoint point = new PRPoint();
                point.Mne = name;
                points.Add(point);
            }

            Webview service = new Webview();
            // The loop below reads points as it stands after this ref call, so its count can
            // differ from the number of names passed in.
            service.GetPointsReport(systemId, watchMne, ref points);

            for (int nx = 1; nx <= points.Count; ++nx)
            {
                var watchPoint = points[nx];
                Watches.Add(new WatchPoint(watchPoint, systemId));
            }
        }

        /// <summary>
        /// Fills InlineValues, keyed by mnemonic, with the report values for every point in the
        /// code, and then, if inlineValues is true, adds the locals and time variables.
        /// </summary>
        protected void CreateInlineWatch(CBASCode cbas, int systemId, bool inlineValues)
        {
            Webview service = new Webview();

            CBASLocalPointList localVars = cbas.PointsInCode;
            PRPointCollection localPoints = new PRPointCollection();
            for (int nx = 1; nx <= localVars.Count; ++nx)
            {
                var watchPointLocal = localVars[nx];
                PRPoint point = new PRPoint();
                point.Mne = watchPointLocal.Name;
                localPoints.Add(point);
            }

            string systemIdMne = cbas.Mne;
            // Joins the system id and the mnemonic with an underscore, so systemId 7 with mnemonic
            // "ABC" gives "7_ABC".
            string value = $"{systemId}_{systemIdMne}";
            service.GetPointsReport(systemId, value, ref localPoints);

            // The initial capacity is large enough for both the report points and the locals, even
            // when the locals are not added.
            InlineValues = new Dictionary<string, WatchPoint>(localPoints.Count + cbas.LocalsAndTimeVariables.Count);
            // Counts only the points returned by the report, not the locals added below.
            ProgramPointsCount = localPoints.Count;
            for (int nx = 1; nx <= localPoints.Count; ++nx)
            {
                var watchPoint = localPoints[nx];
                // Add throws an ArgumentException if two report points share a mnemonic.
                InlineValues.Add(watchPoint.Mne, new WatchPoint(watchPoint, systemId));
            }

            if (inlineValues == true)
            {
                CBASLocalPointList vars = cbas.LocalsAndTimeVariables;
                for (int nx = 1; nx <= vars.Count; ++nx)
                {
                    var watchPoint = vars[nx];
                    // The indexer overwrites any report entry with the same name rather than
                    // throwing, and trailing whitespace is trimmed from the value.
                    InlineValues[watchPoint.Name] = new WatchPoint(watchPoint.Name, watchPoint.Value.TrimEnd());
                }
            }
        }
    }
}
