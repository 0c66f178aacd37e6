/*
 * Converts an ADODB recordset of trend samples into a serializable list of TrendEntry records,
 * copying header fields from a TrendInfo. The row-reading constructor groups rows into entries by
 * trend version and may reverse their order. It discards any exception, which leaves whatever
 * fields and records were filled before the failure.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ADODB;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;

namespace ActiveDirectoryLogin.Models.RCArchive
{
    [DataContract]
    public class TrendData
    {
        // Generic container class to transfer API return data
        public TrendData()
        {
            Points = new List<string>();
            Records = new List<TrendEntry>();
        }
        /// <summary>
        /// Because reverse defaults to true, Records ends up in the opposite order to the recordset
        /// unless a caller passes false.
        /// </summary>
        public TrendData(Recordset rs, TrendInfo trendInfo, bool reverse = true)
        { 
            try
            {
                // The lists are assigned by reference, so Points, Units and Descriptors are the
                // same list objects held by trendInfo.
                Points = trendInfo.Points;
                Units = trendInfo.Units;
                Descriptors = trendInfo.Descriptors;
                Active = trendInfo.Active;
                TLName = trendInfo.TLName;
                TLMnemonic = trendInfo.Mne;
                JobID = trendInfo.JobID;
                DateFirst = trendInfo.DateFirst;
                DateLast = trendInfo.DateLast;

                Records = new List<TrendEntry>();

                // Reading starts from the first row wherever the recordset cursor was left.
                rs.MoveFirst();
                int i = 0;
                TrendEntry newTE = null;
                while (!rs.EOF)
                {
                    if (trendInfo.Version < 3) // Look at version:  version 2 stores trend rows vertically
                    {
                        // Version 2 stores one row per point, with Points.Count rows for each
                        // timestamp. With 3 points, rows 0, 3 and 6 start new entries, and rows 1,
                        // 2, 4 and 5 merge into the entry just created. An empty Points list makes
                        // the modulo throw, and the catch swallows it.
                        if (i % Points.Count == 0)
                        {
                            // This is new data
                            newTE = new TrendEntry(rs, Points, trendInfo.Version);
                            Records.Add(newTE);
                        }
                        else
                        {
                            // add this data to the existing data for this time
                            newTE.Update(rs, Points);
                        }
                    }
                    else
                    {
                        // Version 3 and greater stores data by rows
                        TrendEntry te = new TrendEntry(rs, Points, trendInfo.Version);
                        Records.Add(te);
                    }
                    i++;

                    rs.MoveNext();
                }
                if (reverse)
                {
                    Records.Reverse();
                }
            }
            catch (Exception)
            {
            }
        }
        [DataMember]
        public List<string> Points { get; set; }
        [DataMember]
        public List<int> Units { get; set; }
        [DataMember]
        public List<string> Descriptors { get; set; }
        [DataMember]
        public String TLName { get; set; }
        [DataMember]
        public String TLMnemonic { get; set; }
        [DataMember]
        public String Active { get; set; }
        [DataMember]
        public String JobID { get; set; }
        [DataMember]
        public String DateFirst { get; set; }
        [DataMember]
        public String DateLast { get; set; }
        [DataMember]
        public List<TrendEntry> Records { get; set; }
        /// <summary>
        /// Neither constructor assigns it, so it is null unless set after construction.
        /// </summary>
        [DataMember]
        public String Error { get; set; }

    }
}
