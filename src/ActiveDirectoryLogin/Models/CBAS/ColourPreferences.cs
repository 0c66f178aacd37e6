using System;
using System.Globalization;
using System.Reflection;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Database_Accessors;
using Newtonsoft.Json;

namespace ActiveDirectoryLogin.Models.CBAS
{
    /// <summary>
    /// Colours are held as "#RRGGBB" strings for the editor and as integers in ProgramColour.
    /// </summary>
    public class ColourPreferences
    {
        //Static (shared) value used to identify a reference to the default program colours
        public const int DefaultColoursId = 1;

        public ColourPreferences()
        {
        }

        public ColourPreferences(ProgramColour programColour)
        {
            // X6 pads to at least six hex digits; for example 255 gives "#0000FF".
            Normal = "#" + programColour.Normal.ToString("X6");

            Comments = "#" + programColour.Comments.ToString("X6");

            Statements = "#" + programColour.Statements.ToString("X6");

            Functions = "#" + programColour.Functions.ToString("X6");

            LineNumbers = "#" + programColour.LineNumbers.ToString("X6");

            AlarmText = "#" + programColour.AlarmText.ToString("X6");

            Inputs = "#" + programColour.Inputs.ToString("X6");

            Outputs = "#" + programColour.Outputs.ToString("X6");

            ValuesAndArrays = "#" + programColour.ValuesAndArrays.ToString("X6");

            OtherObjects = "#" + programColour.OtherObjects.ToString("X6");

            Background = "#" + programColour.Background.ToString("X6");

            PresentValues = "#" + programColour.PresentValues.ToString("X6");
        }

        [JsonProperty(PropertyName = "alarmText")]
        public string AlarmText { get; set; }

        [JsonProperty(PropertyName = "background")]
        public string Background { get; set; }

        [JsonProperty(PropertyName = "comments")]
        public string Comments { get; set; }

        [JsonProperty(PropertyName = "functions")]
        public string Functions { get; set; }

        [JsonProperty(PropertyName = "inputs")]
        public string Inputs { get; set; }

        [JsonProperty(PropertyName = "lineNumbers")]
        public string LineNumbers { get; set; }

        [JsonProperty(PropertyName = "normal")]
        public string Normal { get; set; }

        [JsonProperty(PropertyName = "otherObjects")]
        public string OtherObjects { get; set; }

        [JsonProperty(PropertyName = "outputs")]
        public string Outputs { get; set; }

        [JsonProperty(PropertyName = "statements")]
        public string Statements { get; set; }

        [JsonProperty(PropertyName = "valuesAndArrays")]
        public string ValuesAndArrays { get; set; }

        [JsonProperty(PropertyName = "presentValues")]
        public string PresentValues { get; set; }

        /// <summary>
        /// Determine if the calling ColourPreferences object has the same property values as the <paramref name="colourPreferenceToCompare" />
        /// object;
        /// </summary>
        /// <param name="colourPreferenceToCompare">ColourPreferences to check for equality against</param>
        /// <returns>True if the ColourPreferences objects have the same property values</returns>
        public bool Equals(ColourPreferences colourPreferenceToCompare)
        {
            var isSameColourPreferences = true;
            //Use reflection to loop through all the properties on the ColourPreferences object
            foreach (var propertyInfo in GetType().GetProperties())
            {
                // Compares every readable public property through reflection, so any property
                // added here takes part. A null value on this object throws
                // NullReferenceException.
                if (!propertyInfo.CanRead ||
                    propertyInfo.GetValue(this, null).Equals(propertyInfo.GetValue(colourPreferenceToCompare, null)))
                    continue;
                isSameColourPreferences = false;
                break;
            }
            return isSameColourPreferences;
        }

        /// <summary>
        /// Determine if the ColourPreferences have the same rgb values as their corresponding
        /// default ColourPreferences that are stored in the database, i.e. colours haven't
        /// changed
        /// </summary>
        /// <returns>True if the calling ColourPreferences has the same colour values as the ColourPreferences stored in the database</returns>
        public bool IsDefaultColours()
        {
            // Reads the database on every call.
            var defaultColourPreferences = new ColourPreferences(GeneralDBAccessor.GetProgramColours(DefaultColoursId));
            return Equals(defaultColourPreferences);
        }

        public ProgramColour ToProgramColour()
        {
            // Each string must start with one prefix character (normally '#') followed by hex
            // digits; otherwise Substring or Parse throws.
            var programColour = new ProgramColour
            {
                Normal = Int32.Parse(Normal.Substring(1), NumberStyles.HexNumber),
                Comments = Int32.Parse(Comments.Substring(1), NumberStyles.HexNumber),
                Statements = Int32.Parse(Statements.Substring(1), NumberStyles.HexNumber),
                Functions = Int32.Parse(Functions.Substring(1), NumberStyles.HexNumber),
                LineNumbers = Int32.Parse(LineNumbers.Substring(1), NumberStyles.HexNumber),
                AlarmText = Int32.Parse(AlarmText.Substring(1), NumberStyles.HexNumber),
                Inputs = Int32.Parse(Inputs.Substring(1), NumberStyles.HexNumber),
                Outputs = Int32.Parse(Outputs.Substring(1), NumberStyles.HexNumber),
                ValuesAndArrays = Int32.Parse(ValuesAndArrays.Substring(1), NumberStyles.HexNumber),
                OtherObjects = Int32.Parse(OtherObjects.Substring(1), NumberStyles.HexNumber),
                Background = Int32.Parse(Background.Substring(1), NumberStyles.HexNumber),
                PresentValues = Int32.Parse(PresentValues.Substring(1), NumberStyles.HexNumber)
            };
            return programColour;
        }
    }
}
