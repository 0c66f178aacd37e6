/*
 * Carries a user's editor preferences between the JSON client and the database: font size, a style
 * bit mask exposed as four booleans, autocomplete and highlighting flags, and a colour scheme. The
 * ProgramPreference constructor loads the stored colours and falls back to the shared default
 * scheme. SetProgramPreferences inserts or updates the user's record. Colours matching the default
 * scheme point at DefaultColoursId instead of getting their own row. A customised scheme is
 * inserted with id -1 or overwritten in place. Outcomes come back through errorCode and
 * errorMessage.
 */
using System;
using Newtonsoft.Json;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Models.CBAS
{
    /// <summary>
    /// Serialization entity defining User preferences
    /// </summary>
    public class UserProgramPreferences
    {
        /// <summary>
        /// Bits within fontStyleMask. Underline is 4 and strike is 8, so bold plus underline is 5.
        /// </summary>
        private const byte BoldMask = 1;
        private const byte ItalicMask = 2;
        private const byte StrikeMask = 8;
        private const byte UnderlineMask = 4;

        /// <summary>
        /// Backing store shared by FontStyleMask and the four style booleans. Only the booleans are
        /// serialized.
        /// </summary>
        private int fontStyleMask;

        public UserProgramPreferences()
        {
        }

        public UserProgramPreferences(ProgramPreference programPreference)
        {
            FontSize = programPreference.FontSize;
            FontStyleMask = programPreference.FontStyleMask;
            var colourPreferences = GeneralDBAccessor.GetProgramColours(programPreference.ColourPreferenceId);
            // A null result for the stored colour id falls back to the default scheme, so Colours
            // is not left unset.
            if (colourPreferences == null)
            {
                colourPreferences = GeneralDBAccessor.GetProgramColours(ColourPreferences.DefaultColoursId);
            }
            Colours = new ColourPreferences(colourPreferences);
            AutoComplete = programPreference.AutoComplete;
            SyntaxHighlighting = programPreference.SyntaxHighlighting;
        }

        [JsonProperty(PropertyName = "autoComplete")]
        public bool AutoComplete { get; set; }

        [JsonProperty(PropertyName = "syntaxHighlighting")]
        public bool SyntaxHighlighting { get; set; }

        [JsonProperty(PropertyName = "bold")]
        public bool Bold
        {
            get
            {
                // Tests only bit 1. For mask 5 this is true, and so is Underscore.
                return (fontStyleMask & BoldMask) == BoldMask;
            }
            set
            {
                if (value)
                {
                    fontStyleMask |= BoldMask;
                }
                else
                {
                    // Clears only this bit, e.g. mask 5 becomes 4.
                    fontStyleMask &= ~BoldMask;
                }
            }
        }

        [JsonProperty(PropertyName = "colours")]
        public ColourPreferences Colours { get; set; }

        [JsonProperty(PropertyName = "fontSize")]
        public int FontSize { get; set; }

        /// <summary>
        /// Hidden from JSON. The client's four booleans rebuild the mask bit by bit through their
        /// setters.
        /// </summary>
        [JsonIgnore]
        public int FontStyleMask
        {
            get
            {
                return fontStyleMask;
            }
            set
            {
                fontStyleMask = value;
            }
        }

        [JsonProperty(PropertyName = "italicize")]
        public bool Italicize
        {
            get
            {
                return (fontStyleMask & ItalicMask) == ItalicMask;
            }
            set
            {
                if (value)
                {
                    fontStyleMask |= ItalicMask;
                }
                else
                {
                    fontStyleMask &= ~ItalicMask;
                }
            }
        }

        [JsonProperty(PropertyName = "strikethrough")]
        public bool Strikethrough
        {
            get
            {
                return (fontStyleMask & StrikeMask) == StrikeMask;
            }
            set
            {
                if (value)
                {
                    fontStyleMask |= StrikeMask;
                }
                else
                {
                    fontStyleMask &= ~StrikeMask;
                }
            }
        }

        [JsonProperty(PropertyName = "underscore")]
        public bool Underscore
        {
            get
            {
                return (fontStyleMask & UnderlineMask) == UnderlineMask;
            }
            set
            {
                if (value)
                {
                    fontStyleMask |= UnderlineMask;
                }
                else
                {
                    fontStyleMask &= ~UnderlineMask;
                }
            }
        }

        /// <summary>
        /// Mask 0 means no style bits. The colours are read fresh from the DefaultColoursId row on
        /// each call.
        /// </summary>
        public static UserProgramPreferences GetDefaultPreferences()
        {
            return new UserProgramPreferences
            {
                FontSize = 12,
                FontStyleMask = 0,
                AutoComplete = true,
                SyntaxHighlighting = true,
                Colours = new ColourPreferences(GeneralDBAccessor.GetProgramColours(ColourPreferences.DefaultColoursId))
            };
        }

        /// <summary>
        /// Insert or update is decided by whether the user already has a stored preference row.
        /// </summary>
        public void SetProgramPreferences(int userId, out int errorCode, out String errorMessage)
        {
            var originalProgramPreference = GeneralDBAccessor.GetUserProgramPreferences(userId);
            if (originalProgramPreference == null)
            {
                CreateNewPreference(userId, out errorCode, out errorMessage);
            }
            else
            {
                UpdateExistingPreferences(originalProgramPreference, out errorCode, out errorMessage);
            }
        }

        /// <summary>
        /// ColourPreferenceId is left unset here. Callers assign it before saving.
        /// </summary>
        public ProgramPreference ToProgramPreference()
        {
            var programPreference = new ProgramPreference
            {
                FontSize = FontSize,
                FontStyleMask = FontStyleMask,
                AutoComplete = AutoComplete,
                SyntaxHighlighting = SyntaxHighlighting
            };
            return programPreference;
        }

        private void CreateNewPreference(int userId, out int errorCode, out String errorMessage)
        {
            var colourPreferenceId = ColourPreferences.DefaultColoursId;
            // Colours equal to the stored defaults reuse the shared id. Otherwise a new colour row
            // is written with id -1, and its returned id is used.
            if (!Colours.IsDefaultColours())
            {
                colourPreferenceId = GeneralDBAccessor.UpdateProgramColours(Colours.ToProgramColour(), -1, out errorCode,
                    out errorMessage);
            }

            // A non-positive id is treated as failure and reported as 518, replacing whatever code
            // the colour save returned.
            if (colourPreferenceId > 0)
            {
                var programPreferences = ToProgramPreference();
                programPreferences.ColourPreferenceId = colourPreferenceId;
                GeneralDBAccessor.UpdateProgramPreferences(userId, programPreferences, out errorCode, out errorMessage);
            }
            else
            {
                errorCode = 518;
                errorMessage = "Could not create colour preferences";
            }
        }

        private void UpdateExistingPreferences(ProgramPreference originalProgramPreference, out int errorCode, out String errorMessage)
        {
            var colourPreferenceId = originalProgramPreference.ColourPreferenceId;
            // A user already on a custom scheme has that row overwritten, even if the new colours
            // equal the defaults.
            if (originalProgramPreference.ColourPreferenceId != ColourPreferences.DefaultColoursId)
            {
                //This is a modified colour scheme.  Update it in the database.
                colourPreferenceId = GeneralDBAccessor.UpdateProgramColours(Colours.ToProgramColour(),
                    originalProgramPreference.ColourPreferenceId, out errorCode, out errorMessage);
            }
            else if (!Colours.IsDefaultColours())
            {
                //Was using a default colour scheme but the user has customized it.  Insert a new id in the database.
                colourPreferenceId = GeneralDBAccessor.UpdateProgramColours(Colours.ToProgramColour(), -1, out errorCode,
                    out errorMessage);
            }

            // Same failure rule as in CreateNewPreference. The default id of 1 always passes this
            // check.
            if (colourPreferenceId > 0)
            {
                originalProgramPreference.FontSize = FontSize;
                originalProgramPreference.FontStyleMask = FontStyleMask;
                originalProgramPreference.ColourPreferenceId = colourPreferenceId;
                originalProgramPreference.AutoComplete = AutoComplete;
                originalProgramPreference.SyntaxHighlighting = SyntaxHighlighting;
                // The loaded record is updated in place and saved under its own UserId.
                GeneralDBAccessor.UpdateProgramPreferences(originalProgramPreference.UserId, originalProgramPreference,
                    out errorCode, out errorMessage);
            }
            else
            {
                errorCode = 518;
                errorMessage = "Could not create colour preferences";
            }
        }
    }
}
