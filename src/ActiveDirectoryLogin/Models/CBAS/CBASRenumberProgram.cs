using Newtonsoft.Json;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Components.SecurityCertificates;
using RCWebViewDBLibrary.Components.WindowsCertificates;
using RCWebViewDBLibrary.Models;
using RCWebviewServiceLib;
using Torrinor.CrossCuttingUtilities.Extensions;
using System;
namespace ActiveDirectoryLogin.Models.CBAS
{
    /// <summary>
    /// Represents a CBAS Renumber Program result.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CBASRenumberProgram
    {
        /// <summary>
        /// When useLegacyEncoding is true, lines pass through unconverted.
        /// </summary>
        public CBASRenumberProgram(string[] programLines, bool useLegacyEncoding)
        {
            var renumberedProgramLines = new CBASProgramLines();

            foreach (var line in programLines)
            {
                var convertedLine = line;
                if (!useLegacyEncoding)
                {
                    convertedLine = convertedLine.UnicodeToUTF8();
                }
                renumberedProgramLines.Add(convertedLine);

            }

            var code = new CBASCode();
            var renumberedLines = code.RenumberLines(renumberedProgramLines);

            ProgramLines = new string[renumberedLines.Count];
            // The renumbered collection is read from index 1, so item x goes to slot x - 1; three
            // lines fill slots 0 to 2.
            for (var x = 1; x <= renumberedLines.Count; x++)
            {
                ProgramLines[x - 1] = renumberedLines[x];
            }

            // ProgramLines is filled even when the renumber fails.
            if (!code.CompileDecompileError)
            {
                ErrorStatus = 200;
                ErrorMessage = "Success";
                return;
            }

            ErrorStatus = 515;
            ErrorMessage = "Renumber error.";

            var compilerMsgs = code.Messages;
            // With no messages, CompilerMsgs stays null.
            if (compilerMsgs.Count <= 0) return;
            CompilerMsgs = new string[compilerMsgs.Count];
            // Same 1-based to 0-based copy as for the program lines.
            for (var x = 1; x <= compilerMsgs.Count; x++)
            {
                CompilerMsgs[x - 1] = compilerMsgs[x];
            }
        }

        [JsonProperty(PropertyName = "programLines")]
        public string[] ProgramLines { get; set; }

        [JsonProperty(PropertyName = "compilerMsgs")]
        public string[] CompilerMsgs { get; set; }

        [JsonProperty(PropertyName = "errMSG")]
        public string ErrorMessage { get; set; }

        [JsonProperty(PropertyName = "errStatus")]
        public int ErrorStatus { get; set; }
    }
}
