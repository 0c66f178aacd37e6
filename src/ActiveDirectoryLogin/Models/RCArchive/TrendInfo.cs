/*
 * Holds the description of a trend log: its names, job, dates and version, plus its point, unit
 * and descriptor lists.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace ActiveDirectoryLogin.Models.RCArchive
{
    public class TrendInfo
    {
        /// <summary>
        /// The lists start empty so callers can add to them at once, and Exists stays false until
        /// it is set.
        /// </summary>
        public TrendInfo()
        {
            this.Points = new List<string>();
            this.Units = new List<int>();
            this.Descriptors = new List<string>();
            this.Exists = false;
        }

        public bool Exists { get; set; }
        public string TLName { get; set; }
        public string Mne { get; set; }
        public string JobID { get; set; }
        public string Active { get; set; }
        public string DateFirst { get; set; }
        public string DateLast { get; set; }
        public double Version { get; set; }

        public bool IsRCP { get; set; }

        public List<string> Points { get; set; }
        public List<int> Units { get; set; }
        public List<string> Descriptors { get; set; }
        public DateTime FirstSample { get; set; }
        public DateTime LastSample { get; set; }
    }
}
