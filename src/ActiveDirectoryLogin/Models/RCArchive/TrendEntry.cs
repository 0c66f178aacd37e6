using ADODB;
using Torrinor.WebView.Core.Legacy;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace ActiveDirectoryLogin.Models.RCArchive
{
    /// <summary>
    /// This class implements a generic trend record for all Logging Schema versions.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class allows creation of trend history records that contain
    /// varying numbers of trended values.  This class corresponds to the TrendEntry
    /// flash class.
    /// </para>
    /// </remarks>
    [DataContract]
    public class TrendEntry
    {
        #region Private Fields

        /// <summary>
        /// The point name read from the last legacy Point field.
        /// </summary>
        private string legacyPadPoint = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new TrendEntry record.
        /// </summary>
        /// <param name="rs">The Log Entry ADODB Recordset.</param>
        /// <param name="points">List of trend points to be found.</param>
        /// <param name="version">The logging schema version number.</param>
        public TrendEntry(ADODB.Recordset rs, List<string> points, double version)
            : base()
        {
            try
            {
                // Every point gets an empty slot up front, so EntryValues always has one entry per
                // requested point, in the same order, even when a point has no value in this
                // record.
                EntryValues = new List<string>(points.Count);

                for (int index = 0; index < points.Count; index++)
                {
                    EntryValues.Add(string.Empty);
                }

                for (int index = 0; index < rs.Fields.Count; index++)
                {
                    // Each field is guarded on its own, so one field that fails to decode is
                    // logged and the others are still read.
                    try
                    {
                        if (rs.Fields[index].Name.Equals("Timestamp", StringComparison.InvariantCultureIgnoreCase))
                        {
                            DateTime eventTime = (DateTime)rs.Fields[index].Value;
                            // The timestamp is formatted with the "G" pattern of the portal's
                            // culture so it appears the same way as on other pages.
                            EntryDate = eventTime.ToString("G", MyCultureInfo.Get()).Trim();
                        }
                        else
                        {
                            // Schema versions below 3 store point name and value in separate
                            // fields; later versions use one column per point, named after the
                            // point.
                            if (version < 3)
                            {
                                DecodeLegacyPoints(rs.Fields[index], points);
                            }
                            else
                            {
                                DecodePoints(rs.Fields[index], points);
                            }
                        }
                    }
                    catch (Exception e1)
                    {
                        LegacyDataAccessor.InsertException(e1);
                    }
                }
            }
            catch (Exception e)
            {
                LegacyDataAccessor.InsertException(e);
            }
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the date and time of this entry.
        /// </summary>
        [DataMember]
        public string EntryDate { get; set; }

        /// <summary>
        /// Gets or sets the collection of trended values for this entry.
        /// </summary>
        [DataMember]
        public List<string> EntryValues { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Updates the trend entry with additional point values.
        /// </summary>
        /// <param name="rs">The Log Entry ADODB Recordset.</param>
        /// <param name="points">List of trend points to be found.</param>
        public void Update(ADODB.Recordset rs, List<string> points)
        {
            try
            {
                // Unlike the constructor, an existing value is overwritten here, and the point
                // name is only local, so a Value field seen before any Point field matches only a
                // point named by the empty string.
                string padPoint = string.Empty;

                for (int index = 0; index < rs.Fields.Count; index++)
                {
                    try
                    {
                        if (rs.Fields[index].Name.Equals("Timestamp", StringComparison.InvariantCultureIgnoreCase))
                        {
                            DateTime eventTime = (DateTime)rs.Fields[index].Value;
                            EntryDate = eventTime.ToString("G", MyCultureInfo.Get()).Trim();
                        }
                        else if (rs.Fields[index].Name.Equals("Point", StringComparison.InvariantCultureIgnoreCase))
                        {
                            padPoint = rs.Fields[index].Value.ToString().Trim();
                        }
                        else if (rs.Fields[index].Name.Equals("Value", StringComparison.InvariantCultureIgnoreCase))
                        {
                            for (int i = 0; i < points.Count; i++)
                            {
                                if (points[i] == padPoint)
                                {
                                    EntryValues[i] = MyCultureInfo.ParseDecimalToString(rs.Fields[index].Value);
                                    break; // we found the point, so we are done here
                                }
                            }
                        }
                    }
                    catch (Exception e1)
                    {
                        LegacyDataAccessor.InsertException(e1);
                    }
                }
            }
            catch (Exception e)
            {
                LegacyDataAccessor.InsertException(e);
            }
        }
        #endregion

        #region Private Decoding Methods

        /// <summary>
        /// Decodes a category 2 input key byte string into a bit mask.
        /// This method is used only to handle Bitmask values with type key extensions
        /// and is not used for any other RCL v2 log entry values.
        /// </summary>
        /// <param name="value">byte array to decode</param>
        /// <param name="name">data source name with type extenson</param>
        /// <returns>The decoded bit string.</returns>
        private string DecodedBitString(byte[] value, string name)
        {
            string returnValue = string.Empty;
            string bitChar = string.Empty;
            string bitMask = string.Empty;

            string[] statuses = new string[4]
            {
                "In Alarm",
                "In Fault",
                "Overridden",
                "Out Of Service"
            };

            Regex rxType = new Regex(@".+:(\d+)$", RegexOptions.IgnoreCase);
            // value[0] counts down from 8, so a value of 5 gives typeValue 3 and decodes the first
            // three bits of value[1]; typeValue above 4 would index past the four status names.
            int typeValue = 8 - value[0];
            // With no ":number" suffix on the name, 85 is used, which never matches 111, so only
            // the T/F list is returned.
            int dataType = 85;
            Match mType = rxType.Match(name);

            if (mType.Success)
            {
                dataType = Convert.ToInt32(mType.Groups[1].Value);
            }

            byte index = 0;

            // All bits but the last get a trailing comma; the last bit is written after the loop
            // so the list ends without one. Example: value[1] = 0xA0 with typeValue 3 gives
            // "{T,F,T}".
            for (; index < typeValue - 1; index++)
            {
                // Bits are read from the most significant end, so bit 0x80 maps to the first
                // status name, 0x40 to the second, and so on.
                if ((value[1] & (byte)(0x80 >> index)) > 0)
                {
                    bitChar += "T,";
                    bitMask += statuses[index];
                }
                else
                {
                    bitChar += "F,";
                    bitMask += ",";
                }
            }

            if ((value[1] & (byte)(0x80 >> index)) > 0)
            {
                bitChar += "T";
                bitMask += statuses[index];
            }
            else
            {
                bitChar += "F";
                bitMask += ",";
            }

            returnValue = "{" + bitChar + "}";

            // Only type 111 appends the status names after the T/F list, with an empty slot
            // between commas for each clear bit.
            if (dataType == 111)
            {
                returnValue = String.Concat(returnValue, "...{", bitMask, "}");
            }

            return returnValue;
        }

        /// <summary>
        /// Decodes points and values, as well as the timestamp of the record for Logging Schema versions 0.1 and 0.2.
        /// </summary>
        /// <param name="field">Field representing a row in the dataset</param>
        /// <param name="points">List of all of the points being decoded.</param>
        private void DecodeLegacyPoints(ADODB.Field field, List<string> points)
        {
            // Legacy rows give the point name and its value as separate fields, so the name is
            // kept here until the Value field is read; this relies on Point coming before Value in
            // the field order.
            if (field.Name.Equals("Point", StringComparison.InvariantCultureIgnoreCase))
            {
                legacyPadPoint = field.Value.ToString().Trim();
            }
            else if (field.Name.Equals("Value", StringComparison.InvariantCultureIgnoreCase))
            {
                for (int index = 0; index < points.Count; index++)
                {
                    if (points[index] == legacyPadPoint)
                    {
                        // Only an empty slot is filled, so the first value seen for a point is
                        // kept and later ones for that point are ignored.
                        if (EntryValues[index] == string.Empty)
                        {
                            EntryValues[index] = MyCultureInfo.ParseDecimalToString(field.Value);
                            break; // we found the point, so we are done here
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decodes points and values, as well as the timestamp of the record for Logging Schema versions 0.3 and above.
        /// </summary>
        /// <param name="field">Field representing a row in the dataset</param>
        /// <param name="points">List of all of the points being decoded.</param>
        private void DecodePoints(ADODB.Field field, List<string> points)
        {
            for (int index = 0; index < points.Count; index++)
            {
                // Every point slot is checked against the same field, so a TimeChange or LogStatus
                // field writes its text into every point column of the row, not just one.
                if (field.Name.Equals(points[index], StringComparison.InvariantCultureIgnoreCase) && field.Value.ToString() != string.Empty)
                {
                    DecodeValue(field, index);
                }
                else if (field.Name.Equals("TimeChange", StringComparison.InvariantCultureIgnoreCase) && field.Value.ToString() != string.Empty)
                {
                    EntryValues[index] = "Time Changed";
                }
                else if (field.Name.Equals("LogStatus", StringComparison.InvariantCultureIgnoreCase) && field.Value.ToString() != string.Empty)
                {
                    // The raw status bytes become an upper-case hex string such as "0x0520" so
                    // they can be matched against the fixed cases in DecodeStatus.
                    string logStatus = string.Concat("0x", BitConverter.ToString((byte[])field.Value).Replace("-", string.Empty));
                    DecodeStatus(logStatus, index);
                }
            }
        }

        /// <summary>
        /// Maps a log status hex string to display text; any code not listed below shows as "Log
        /// Status Error".
        /// </summary>
        private void DecodeStatus(string logStatus, int entryIndex)
        {
            switch (logStatus)
            {
                case "0x0520":
                    EntryValues[entryIndex] = "Log Interrupted";
                    break;

                case "0x0540":
                case "0x05C0":
                    EntryValues[entryIndex] = "Log Deleted";
                    break;

                case "0x0580":
                    EntryValues[entryIndex] = "Log Disabled";
                    break;

                case "0x0500":
                    EntryValues[entryIndex] = "Log Enabled";
                    break;
                default:
                    EntryValues[entryIndex] = "Log Status Error";
                    break;
            }
        }
        private void DecodeValue(ADODB.Field field, int entryIndex)
        {
            decimal decodedvalue;
            // A numeric value is tried first; byte arrays are decoded as status bits only when the
            // numeric parse fails, and anything else falls back to its plain text.
            if (MyCultureInfo.ParseDecimal(field.Value, out decodedvalue))
            {
                EntryValues[entryIndex] = MyCultureInfo.DecimalToString(decodedvalue);
            }
            else if (field.Value.GetType() == typeof(byte[]))
            {
                EntryValues[entryIndex] = DecodedBitString(field.Value, field.Name);
            }
            else
            {
                EntryValues[entryIndex] = field.Value.ToString();
            }
        }
        #endregion Private Decoding Methods
    }
}
