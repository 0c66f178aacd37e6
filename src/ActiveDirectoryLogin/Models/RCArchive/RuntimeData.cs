/*
 * Builds a data-contract model of one point's runtime history from an ADODB recordset and a
 * RuntimeInfo summary. The two-argument constructor copies the summary fields, rewinds the
 * recordset, turns each row into a RuntimeEntry tagged with the point name, then reverses the
 * list. Any failure is stored in Error rather than thrown.
 */
using ADODB;
using ActiveDirectoryLogin.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;

namespace ActiveDirectoryLogin.Models.RCArchive
{
    [DataContract]
    public class RuntimeData
    {

        public RuntimeData()
        {
            // An object built this way has an empty Records list and null in every other member.
            Records = new List<RuntimeEntry>();
        }

        /// <summary>
        /// Fills the model from the point's details and every row of rs. Any exception, including a
        /// null runtimeInfo or a failed move, is caught and its message stored in Error, so a caller
        /// can tell a partly filled object apart.
        /// </summary>
        public RuntimeData(Recordset rs, RuntimeInfo runtimeInfo)
        {
            try
            {   
                this.Point = runtimeInfo.Point;
                this.Descriptors = runtimeInfo.Descriptors;
                this.Active = runtimeInfo.Active;
                this.TLName = runtimeInfo.TLName;
                this.TLMnemonic = runtimeInfo.Mne;
                this.JobID = runtimeInfo.JobID;
                this.DateFirst = runtimeInfo.DateFirst;
                this.DateLast = runtimeInfo.DateLast;
                Records = new List<RuntimeEntry>();
                rs.MoveFirst();
                int i = 0;

                while (!rs.EOF)
                {
                    // Each entry reads the recordset's current row, so MoveNext must come after
                    // construction.
                    RuntimeEntry entry = new RuntimeEntry(rs, this.Point);
                    Records.Add(entry);
                    i++;
                    rs.MoveNext();
                }
                // Rows A, B, C end as C, B, A. If a row fails, Records keeps the earlier entries
                // in recordset order, unreversed.
                Records.Reverse();
            }
            catch (Exception ex) { Error = ex.Message; }
        }

        [DataMember]
        public string Point { get; set; }
        [DataMember]
        public List<int> Units { get; set; }
        [DataMember]
        public List<string> Descriptors { get; set; }
        [DataMember]
        public string TLName { get; set; }
        [DataMember]
        public string TLMnemonic { get; set; }
        [DataMember]
        public string Active { get; set; }
        [DataMember]
        public string JobID { get; set; }
        [DataMember]
        public string DateFirst { get; set; }
        [DataMember]
        public string DateLast { get; set; }
        [DataMember]
        public List<RuntimeEntry> Records { get; set; }
        [DataMember]
        public string Error { get; set; }
    }
}
