/*
 * Shapes a point for a watch list into JSON: a display name, a typed value, optional unit labels,
 * and a status code with message. The two-string constructor makes a local analog entry that
 * always reports 200 "Success". The PRPoint constructor takes the descriptor of the mnemonic as
 * its name and decides the value type from the live point and the form of the mnemonic. It turns
 * binary and multi-state text into an index among the unit labels, and maps the point's load state
 * to a status code.
 */
using Newtonsoft.Json;
using RCWebViewDBLibrary.Models;
using RCWebviewServiceLib;
using PRPoint = RCWebviewServiceLib.PRPoint;
using Torrinor.WebView.Core.Legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ActiveDirectoryLogin.Models.CBAS
{
    [JsonObject(MemberSerialization.OptIn)]
    public class WatchPoint
    {
        #region States

        /// <summary>
        /// These values are matched against livePoint.State cast to int.
        /// </summary>
        protected const int StateError = 4;
        protected const int StateLoaded = 1;
        protected const int StateLoading = 0;
        protected const int StateSaved = 3;
        protected const int StateSaving = 2;

        #endregion

        public WatchPoint(string name, string value)
        {
            Mne = name;
            Name = name;
            Local = true;
            Value = new WatchValue("analog", value);
            Error = new WatchError("Success", 200);
        }

        public WatchPoint(PRPoint livePoint, int systemId)
        {
            var descriptors = new DescriptorsAccess(systemId);
            Mne = livePoint.Mne;
            Name = descriptors.GetDescriptor(Mne);
            Local = false;

            var objectType = livePoint.ObjectType;
            // Declared dynamic so it can hold either an index or whatever livePoint.Value holds.
            dynamic valueIndex = 0;
            var units = new List<String>();
            // Matches ":85" at the end of the mnemonic or just before '[', e.g. "X:85" or
            // "X:85[2]", but not "X:851".
            var pointRegex = new Regex(@":85(?:\[|$)");
            // Unit labels are collected only for mnemonics without a colon. A mnemonic with a
            // colon that is not of the :85 form is forced to analog.
            if (!Mne.Contains(":"))
            {
                var pointValues = livePoint.Values;
                // Values is read from index 1.
                for (var i = 1; i <= pointValues.Count; i++)
                {
                    units.Add(pointValues[i].Name);
                }
            }
            else if (!pointRegex.IsMatch(Mne))
            {
                objectType = "analog";
            }

            var value = livePoint.Value;
            switch (objectType)
            {
                // Finds the text value among the unit labels, e.g. units ["Off","On"] and value
                // "On" give 1. An unmatched value, or an empty unit list, gives 0.
                case "binary":
                case "multi-state":
                {
                    valueIndex = 0;
                    var x = 0;
                    while (x < units.Count)
                    {
                        if (units[x] == value)
                        {
                            valueIndex = x;
                            break;
                        }

                        x++;
                    }
                    break;
                }
                case "analog":
                {
                    try
                    {
                        // The raw value is passed through unchanged. A unit of "Time" relabels the
                        // type as "time".
                        valueIndex = value;
                        if (livePoint.Unit == "Time")
                        {
                            objectType = "time";
                        }
                    }
                    catch (Exception e)
                    {
                        valueIndex = 0;
                        LegacyDataAccessor.InsertException(e);
                    }

                    break;
                }
                // Any other type is reported as analog with its raw value.
                default:
                    objectType = "analog";
                    valueIndex = value;
                    break;
            }

            Value = new WatchValue(objectType, valueIndex);
            // Null rather than an empty array when no labels were collected.
            Units = units.Count > 0 ? units.ToArray() : null;
            string errorMessage = string.Empty;
            int status = 0;
            // A state outside the five listed values leaves status 0 with an empty message.
            switch ((int)livePoint.State)
            {
                case StateLoading:
                case StateSaving:
                    status = 510;
                    break;
                case StateLoaded:
                case StateSaved:
                    status = 200;
                    break;
                case StateError:
                    status = 508;
                    // Only the error state carries a message from the live point.
                    errorMessage = livePoint.Error;
                    break;
            }

            Error = new WatchError(errorMessage, status);
        }

        [JsonProperty(PropertyName = "error")]
        public WatchError Error { get; set; }

        [JsonProperty(PropertyName = "local")]
        public bool Local { get; set; }

        [JsonProperty(PropertyName = "mne")]
        public string Mne { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "units")]
        public string[] Units { get; set; }

        [JsonProperty(PropertyName = "value")]
        public WatchValue Value { get; set; }

        #region Nested type: WatchError

        [JsonObject(MemberSerialization.OptIn)]
        public class WatchError
        {
            public WatchError(string msg, int status)
            {
                Msg = msg;
                Code = status;
            }

            [JsonProperty(PropertyName = "code")]
            public int Code { get; set; }

            [JsonProperty(PropertyName = "msg")]
            public string Msg { get; set; }
        }

        #endregion

        #region Nested type: WatchValue

        [JsonObject(MemberSerialization.OptIn)]
        public class WatchValue
        {
            public WatchValue(string type, dynamic value)
            {
                Type = type;
                Value = value;
            }

            [JsonProperty(PropertyName = "type")]
            public string Type { get; set; }

            [JsonProperty(PropertyName = "value")]
            public dynamic Value { get; set; }
        }

        #endregion
    }
}
