/*
 * A plain data holder for a named item's descriptive strings, version, point, units, descriptors
 * and first/last sample times. The constructor only creates empty Units and Descriptors lists. The
 * strings stay null and the DateTime values stay at DateTime.MinValue until they are set.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace ActiveDirectoryLogin.Models.RCArchive
{
    public class RuntimeInfo
    {
        public RuntimeInfo()
        {
            Units = new List<int>();
            Descriptors = new List<string>();
        }
        public String TLName { get; set; }
        public String Mne { get; set; }
        public String JobID { get; set; }
        public String Active { get; set; }
        public String DateFirst { get; set; }
        public String DateLast { get; set; }
        public double Version { get; set; }
        public bool IsRCP { get; set; }
        public String Point { get; set; }
        public List<int> Units { get; set; }
        public List<string> Descriptors { get; set; }
        public DateTime FirstSample { get; set; }
        public DateTime LastSample { get; set; }
    }
}
