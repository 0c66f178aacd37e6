/*
 * Reads trend and runtime history from an archive database over ADODB, returning configuration,
 * paged samples, record counts and first/last sample times for a named history table. Each method
 * that runs SQL opens its own ArchiveADODBConnection from the stored logger and site/system ids,
 * builds a SQL string, and closes the connection in a finally block. Config lookups go either to
 * Config_RCP or to BACnet_Config joined with BACnet_DOPR, depending on the shape of the name.
 * GetTrendInfo and GetRuntimeInfo fold those rows into info objects, which the paged readers pass
 * with the raw recordset to TrendData or RuntimeData. Query failures are caught inside the methods
 * that run them, so callers get null, -1, "0" or a partly filled object rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using ADODB;
using DataType = ADODB.DataTypeEnum;
using RCWebViewDBLibrary.Components.Logger;
using RCWebViewDBLibrary.Database_Accessors;


namespace ActiveDirectoryLogin.Models.RCArchive {
    /// <summary>
    /// Holds no open connection between calls; it keeps only the values each query method needs to
    /// build a fresh connection.
    /// </summary>
    public class RCArchiveAJAX {

        #region Objects and Properties
        /// <summary>
        /// Passed to every ArchiveADODBConnection; the first/last helpers log their own failures
        /// through GeneralDBAccessor.InsertException instead of this field.
        /// </summary>
        private readonly IExceptionLogger exceptionLogger;
        /// <summary>
        /// Together with systemId, only passed to each connection constructor; the class reads
        /// neither for anything else.
        /// </summary>
        private int siteId;
        private int systemId;
        #endregion

        #region constructor
        /// <summary>
        /// Nothing is validated here; the values take effect only when a method opens a connection.
        /// </summary>
        public RCArchiveAJAX(IExceptionLogger exceptionLogger,int siteId, int systemId) {
            this.exceptionLogger = exceptionLogger;
            this.siteId = siteId;
            this.systemId = systemId;
        }

        #endregion constructor

        #region Recordset Getters
        /// <summary>
        /// This function queries the Config_RCP table and returns the complete config_RRCP record for a specific history file
        /// </summary>
        /// <param name="mne">the mnemonic for the desired record</param>
        /// <param name="active">indicates which config revision is desired.  True if current revision for that point.</param>
        /// <returns></returns>
        public Recordset GetRCPConfig(string mne, string active) {
            Recordset rs = null;
            Recordset tempRS = new Recordset();
            string panelID = string.Empty;
            string objectID = string.Empty;
            // Splits a name that starts with digits into a panel part and an object part. The
            // leading digits, an optional A or B (either case, since the regex ignores case) and
            // any further digits form the panel ID, and the rest is the object ID. Example:
            // "12A34XYZ" gives panelID "12A34" and objectID "XYZ"; "7" gives panelID "7" and an
            // empty objectID.
            string pattern = @"^\d+[AB]?\d*";
            bool isJobID = true;

            Regex rgx = new Regex(pattern, RegexOptions.IgnoreCase);
            Match match = rgx.Match(mne);
            // A name that does not begin with a digit, such as "MTL1", fails the match and is
            // looked up by JobID instead.
            if (match.Success) {
                panelID = match.Value.ToString();
                objectID = mne.Substring(panelID.Length);
                isJobID = false;
            }

            // The connection is opened inside the try, and finally calls CloseConnection whether
            // or not OpenConnection succeeded.
            ArchiveADODBConnection conn = new ArchiveADODBConnection(exceptionLogger, siteId, systemId);
            try {
                if (conn.OpenConnection()) {
                    // The CROSS JOIN adds the Timestamp of the TOP (1) row of the table named by
                    // mne, as FirstRecordTime, to every config row. Version is compared against
                    // the string '4'. If that table does not exist, Open throws and rs is still
                    // null when the method returns.
                    string sqlString = "SELECT a.*, b.FirstRecordTime FROM Config_RCP AS a CROSS JOIN (SELECT TOP (1) Timestamp AS FirstRecordTime FROM [" + EscapeIdentifier(mne) + "]) AS b WHERE Version<'4' AND ";
                    if (!isJobID) {
                        // Panel/object lookups also filter on the active value exactly as given,
                        // e.g. "True" when reached from GetPagedTLData through GetTrendInfo.
                        sqlString += "PanelID='" + EscapeLiteral(panelID) + "' AND ObjectID='" + EscapeLiteral(objectID) + "' AND Active='" + EscapeLiteral(active) + "'";
                    }
                    else {
                        // JobID lookups ignore the active argument entirely.
                        sqlString += "JobID='" + EscapeLiteral(mne) + "'";
                    }

                    tempRS.Open(sqlString, conn.ADODBConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockUnspecified);
                    rs = new Recordset();
                    // Saving the static recordset as XML to an ADODB Stream and reopening it from
                    // the stream gives a recordset not bound to conn. It therefore still holds its
                    // rows after CloseConnection runs in finally.
                    Stream stream = new Stream();
                    tempRS.Save(stream, PersistFormatEnum.adPersistXML);
                    stream.Position = 0;
                    rs.Open(stream, Type.Missing, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, -1);
                    stream.Close();

                    // MoveFirst is only called when there is at least one row; callers test EOF to
                    // detect an empty result.
                    if (rs.RecordCount > 0) {
                        rs.MoveFirst();
                    }
                    tempRS.Close();
                }
            }
            catch (System.Exception ex) {
            }
            finally {
                conn.CloseConnection();
            }
            // null when the connection cannot be opened or the query throws before the copy is
            // made; otherwise a recordset that may hold no rows.
            return rs;
        }

        /// <summary>
        /// This function queries the BACnet_Config table and returns the complete BACnet_Config record for a specific history file
        /// </summary>
        /// <param name="jobID">the mnemonic for the desired record</param>
        /// <returns></returns>
        public Recordset GetBACnetConfig(string jobID) {
            Recordset tempRS = new Recordset();
            Recordset rs = null;
            ArchiveADODBConnection conn = new ArchiveADODBConnection(exceptionLogger, siteId, systemId);
            try {
                if (conn.OpenConnection()) {
                    // Returns one row per BACnet_DOPR point joined on BACnetConfigID, each
                    // carrying the config columns plus that point's Mnemonic, descriptor and
                    // Units. FirstTime is the TOP (1) Timestamp of the data table, and LastTime is
                    // the Timestamp of its highest ID.
                    string sqlString = "SELECT  a.DataTable, a.Version, a.ID, a.Active, a.DeviceID, a.NumPoints, a.ObjectID, a.ObjectName, a.Active, a.NumPoints, b.Mnemonic, b.ObjectName AS PointDescriptor, b.Units, c.FirstTime, d.LastTime ";
                    sqlString += " FROM  BACnet_Config AS a CROSS JOIN (SELECT TOP (1) Timestamp AS FirstTime FROM [" + EscapeIdentifier(jobID) + "]) AS c CROSS JOIN (SELECT TOP (1) Timestamp AS LastTime FROM [" + EscapeIdentifier(jobID) + "] ORDER BY ID DESC) AS d INNER JOIN BACnet_DOPR AS b ON a.ID = b.BACnetConfigID ";
                    // jobID serves both as the data table name and as the DataTable value matched
                    // in BACnet_Config.
                    sqlString += "WHERE        a.DataTable='" + EscapeLiteral(jobID) + "'";

                    // Uses the same XML stream copy as GetRCPConfig, so the returned rows survive
                    // the connection being closed.
                    tempRS.Open(sqlString, conn.ADODBConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockUnspecified);
                    rs = new Recordset();
                    Stream stream = new Stream();
                    tempRS.Save(stream, PersistFormatEnum.adPersistXML);
                    stream.Position = 0;
                    rs.Open(stream, Type.Missing, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, -1);
                    stream.Close();
                    tempRS.Close();
                }
            }
            catch (Exception ex) {
            }
            finally {
                // Closing the connection here does not affect the stream-backed copy held in rs.
                conn.CloseConnection();
            }
            // null if the connection fails or the query throws, for example when the data table is
            // missing.
            return rs;
        }

        /// <summary>
        /// Returns the earliest and latest dates of a given job
        /// </summary>
        /// <param name="jobId">The job we are getting the dates of</param>
        /// <returns>A dictionary with "first" = oldest date, "last" = recent date</returns>
        public Dictionary<string, DateTime> GetFirstAndLastSampleTime(string jobId) {
            Dictionary<string, DateTime> dict = null;

            // See if job is an RC2 color trend or wide trend
            string pattern = "(MTL)|(STL)";
            // Names containing MTL or STL anywhere, in any case, are read through
            // GetBACnetFirstLast; all others through GetRCPFirstLast. For example, "ahu_stl2"
            // becomes "AHU_STL2" and takes the BACnet path. jobId must not be null because ToUpper
            // is called on it.
            if (!Regex.IsMatch(jobId.ToUpper(), pattern)) {
                dict = GetRCPFirstLast(jobId);
            }
            else {
                dict = GetBACnetFirstLast(jobId);
            }
            // May be null, or may lack "first" or "last" if that column was absent or reading it
            // failed.
            return dict;
        }

        /// <summary>
        /// If the web service  database connection could be made, it will return a "1".  Otherwise it will return a "0";
        /// </summary>
        /// <returns>A "1" if the web service can be connected to, and a "0" if not.</returns>
        public string CheckForWebService() {
            Recordset tempRS = new Recordset();

            ArchiveADODBConnection conn = new ArchiveADODBConnection(exceptionLogger, siteId, systemId);
            // Starts as "0", so both a failed open and an exception from OpenConnection report no
            // connection.
            string response = "0";
            try {
                if (conn.OpenConnection()) {
                    // Only the ability to open is tested; no query runs.
                    response = "1";

                }
            } catch (Exception ex) {
                 
            } finally {
                conn.CloseConnection();
            }

            return response;
        }

        #endregion

        #region Paging Information



        public int GetTotalRecords(string mne) {

            int totalRecords = 0;
            Recordset tempRS = new Recordset();

            ArchiveADODBConnection conn = new ArchiveADODBConnection(exceptionLogger, siteId, systemId);
            try {
                if (conn.OpenConnection())
                {
                    // mne is used as a bracketed table name with any ']' doubled.
                    string sqlString = "SELECT COUNT(*) AS total_records FROM [" + EscapeIdentifier(mne) + "]";
                    try {
                        // The count query has its own try, so its failure can be told apart from a
                        // failure to connect.
                        tempRS.Open(sqlString, conn.ADODBConnection, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockUnspecified);
                        totalRecords = tempRS.Fields[0].Value;
                    }
                    catch(Exception ship) { // table does not exsit
                        // Any failure of the count query, such as a missing table, gives -1; a
                        // table that exists but is empty gives 0.
                        totalRecords = -1;
                    }

                } else { // can not open DB
                    // -1 also when OpenConnection returns false.
                    totalRecords = -1;
                }
            }
            catch (Exception ex) {
            }
            finally {
                conn.CloseConnection();
            }
            // An exception thrown by OpenConnection itself lands in the outer catch and leaves the
            // initial 0.
            return totalRecords;
        }

        /// <summary>
        /// This function queries a table and returns 
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public TrendData GetPagedTLData(string mne, string start, string end, int samples) {
            TrendData data = null;
            bool timeRange = false;
            Recordset tempRS = new Recordset();
            string sqlString;
            // Asks for the active config revision when GetTrendInfo reaches Config_RCP by panel
            // and object ID.
            string active = "True";

            // Get Trend Information from trend config table
            TrendInfo info = GetTrendInfo(mne, active);
            // GetTrendInfo has already opened and closed its own connections before this one is
            // opened, so connections are never nested.
            ArchiveADODBConnection conn = new ArchiveADODBConnection(exceptionLogger, siteId, systemId);
            try {
                if (conn.OpenConnection())
                {
                    // For configs with Version below 3, the requested count is multiplied by the
                    // number of points. For example, 100 samples with 4 points gives TOP 400, and
                    // a config with no points makes the limit 0.
                    if (info.Version < 3)
                    {
                        samples = samples * info.Points.Count;
                    }
                    // set up the first part of the string
                    sqlString = "SELECT TOP " + samples.ToString() + " * FROM [" + EscapeIdentifier(mne) + "] ";

                    // Start a query to the database
                    if (end.Length > 0) {
                        // With an end time, rows at or before end come newest first, optionally
                        // bounded below by start; timeRange is true only in this descending case
                        // and is passed to TrendData.
                        timeRange = true;
                        sqlString += "WHERE  (Timestamp <= '" + EscapeLiteral(end) + "'";
                        if (start.Length > 0) {
                            sqlString += " AND Timestamp >= '" + EscapeLiteral(start) + "' ";
                        }
                        sqlString += ") ORDER BY Timestamp DESC";
                    }
                    else {
                        // Without an end time, rows from start onward come in ascending order;
                        // start is inserted into the SQL even when it is empty.
                        sqlString += "WHERE  (Timestamp >= '" + EscapeLiteral(start) + "') ORDER BY Timestamp";
                    }
                    tempRS.Open(sqlString, conn.ADODBConnection, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockUnspecified);
                    // TrendData is built before finally closes the connection, so the forward-only
                    // recordset is still readable during construction.
                    data = new TrendData(tempRS, info, timeRange);
                }
            }
            catch (Exception ex) {
            }
            finally {
                conn.CloseConnection();
            }
            // null if the connection fails or the query or TrendData construction throws.
            return data;
        }

        /// <summary>
        /// This function queries a table and returns 
        /// </summary>
        /// <param name="mne"></param>
        /// <param name="dateStart"></param>
        /// <param name="dateEnd"></param>
        /// <param name="sampleSize"></param>
        /// <returns></returns>
        public RuntimeData GetPagedRuntimeData(string mne, string dateStart, string dateEnd, int sampleSize) {
            RuntimeData data = null;
            Recordset tempRS = new Recordset();
            string sqlString;
            // Passed to GetRuntimeInfo, which forwards it to GetRCPConfig only for names
            // containing RT.
            const string active = "True";
            // Get Trend Information from trend config table
            RuntimeInfo info = GetRuntimeInfo(mne, active);
            // Connections opened inside GetRuntimeInfo are already closed before this one opens.
            ArchiveADODBConnection conn = new ArchiveADODBConnection(exceptionLogger, siteId, systemId);
            try {
                if (conn.OpenConnection()) {
                    // set up the first part of the string
                    sqlString = "SELECT TOP " + sampleSize.ToString() + " * FROM [" + EscapeIdentifier(mne) + "] WHERE  (Timestamp <= '" + EscapeLiteral(dateEnd) + "'";
                    // dateEnd is always an upper bound, and dateStart adds a lower bound only when
                    // non-empty. Because rows come newest first, TOP keeps the latest sampleSize
                    // rows in the range.
                    if (dateStart.Length > 0) {
                        sqlString += " AND Timestamp >= '" + EscapeLiteral(dateStart) + "' ";
                    }
                    sqlString += ") ORDER BY Timestamp DESC";

                    tempRS.Open(sqlString, conn.ADODBConnection, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockUnspecified);
                    // Unlike GetPagedTLData, sampleSize is not scaled by point count, and no
                    // direction flag is passed.
                    data = new RuntimeData(tempRS, info);
                }
            }
            catch (Exception ex) {

            }
            finally {
                conn.CloseConnection();
            }
            // null on connection failure or when the query or RuntimeData construction throws.
            return data;
        }
        #endregion

        #region trend info

        /// <summary>
        /// Gets general information about the job i.e. revision points names etc.
        /// </summary>
        /// <param name="mne">the mnemonic for the trend</param>
        /// <param name="active">there are multiple snapshots of the trend over time, this variable is 1  for active trends and is zero for previous revisions</param>
        public TrendInfo GetTrendInfo(string mne, string active) {
            // Mne starts as the requested name, but the BACnet branch overwrites it with point
            // mnemonics.
            TrendInfo info = new TrendInfo() { Mne = mne };
            Recordset rs = null;

            // MTL/STL names skip Config_RCP. Any other name with no Config_RCP row also falls
            // through to the BACnet lookup below.
            string pattern = "(MTL)|(STL)";
            if (!Regex.IsMatch(mne.ToUpper(), pattern)) {
                rs = GetRCPConfig(mne, active);
            }

            // Only the current (first) row of the RCP config is read; the loop walks its columns.
            if (rs != null && !rs.EOF) {
                info.IsRCP = true;
                info.Exists = true;
                for (int index = 0; index < rs.Fields.Count; index++) {
                    // Each field is read in its own try, so one unconvertible value, for example a
                    // null in Version or Units, is skipped without stopping the rest.
                    try {
                        // JobID is matched exactly and the rest by name prefix, in this order.
                        // Columns such as Point1 and Point2 all land in Points in column order,
                        // and a column starting with Point counts as a point even if it also
                        // contains Descriptor.
                        if (rs.Fields[index].Name.Equals("JobID", StringComparison.InvariantCultureIgnoreCase)) {
                            info.JobID = rs.Fields[index].Value.ToString().Trim();
                        }
                        else if (rs.Fields[index].Name.IndexOf("TLName", StringComparison.InvariantCultureIgnoreCase) == 0) {
                            info.TLName = rs.Fields[index].Value.ToString().Trim();
                        }
                        else if (rs.Fields[index].Name.IndexOf("Active", StringComparison.InvariantCultureIgnoreCase) == 0) {
                            info.Active = rs.Fields[index].Value.ToString().Trim();
                        }
                        else if (rs.Fields[index].Name.IndexOf("FirstRecordTime", StringComparison.InvariantCultureIgnoreCase) == 0) {
                            // Assigning the field to a DateTime needs a date value; a null throws
                            // and the catch skips it.
                            DateTime dt = rs.Fields[index].Value;
                            // DateFirst keeps a text form in the general "G" pattern of the
                            // culture returned by MyCultureInfo.Get, while FirstSample keeps the
                            // DateTime itself.
                            info.DateFirst = dt.ToString("G", MyCultureInfo.Get()).Trim();
                            info.FirstSample = dt;
                        }
                        else if (rs.Fields[index].Name.IndexOf("LastUpdate", StringComparison.InvariantCultureIgnoreCase) == 0) {
                            DateTime dt = rs.Fields[index].Value;
                            info.DateLast = dt.ToString("G", MyCultureInfo.Get()).Trim();
                            info.LastSample = dt;
                        }
                        else if (rs.Fields[index].Name.IndexOf("Version", StringComparison.InvariantCultureIgnoreCase) == 0) {
                            info.Version = Convert.ToDouble(rs.Fields[index].Value);
                        }
                        else if (rs.Fields[index].Name.IndexOf("Point", StringComparison.InvariantCultureIgnoreCase) == 0) {
                            // Blank point columns are dropped, so Points can be shorter than
                            // Descriptors, which keeps blanks.
                            if (Convert.ToString(rs.Fields[index].Value.ToString().Trim()).Length > 0) {
                                info.Points.Add(rs.Fields[index].Value.ToString().Trim());
                            }
                        }
                        else if (rs.Fields[index].Name.IndexOf("Descriptor", StringComparison.InvariantCultureIgnoreCase) == 0) {
                            info.Descriptors.Add(rs.Fields[index].Value.ToString().Trim());
                        }
                        else if (rs.Fields[index].Name.IndexOf("Units", StringComparison.InvariantCultureIgnoreCase) == 0) {
                            // There is no blank check here, so a blank or null unit throws in
                            // Convert.ToInt32 and is skipped.
                            info.Units.Add(Convert.ToInt32(rs.Fields[index].Value));
                        }
                    }
                    catch (Exception ex) {

                    }
                }
            }
            else {
                // Reached when the name contains MTL/STL or when no Config_RCP row was found.
                rs = GetBACnetConfig(mne);
                if (rs != null && !rs.EOF) {
                    info.IsRCP = false;
                    info.Exists = true;
                    // Walks every joined row. The config columns repeat on each row and are
                    // overwritten with the same values, while Mnemonic, PointDescriptor and Units
                    // append one entry per point.
                    while (!rs.EOF) {
                        for (int i = 0; i < rs.Fields.Count; i++) {
                            try {
                                if (rs.Fields[i].Name.Equals("DataTable", StringComparison.InvariantCultureIgnoreCase)) {
                                    info.JobID = rs.Fields[i].Value.ToString().Trim();
                                }
                                else if (rs.Fields[i].Name.IndexOf("Version", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    info.Version = Convert.ToDouble(rs.Fields[i].Value);
                                }
                                else if (rs.Fields[i].Name.IndexOf("Active", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    info.Active = rs.Fields[i].Value.ToString().Trim();
                                }
                                else if (rs.Fields[i].Name.IndexOf("FirstTime", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    DateTime dt = rs.Fields[i].Value;
                                    info.DateFirst = dt.ToString("G", MyCultureInfo.Get()).Trim();
                                    info.FirstSample = dt;
                                }
                                else if (rs.Fields[i].Name.IndexOf("LastTime", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    DateTime dt = rs.Fields[i].Value;
                                    info.DateLast = dt.ToString("G", MyCultureInfo.Get()).Trim();
                                    info.LastSample = dt;
                                }
                                else if (rs.Fields[i].Name.IndexOf("ObjectName", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    info.TLName = rs.Fields[i].Value.ToString().Trim();
                                }
                                else if (rs.Fields[i].Name.IndexOf("Mnemonic", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    // Mne is replaced on every row, so after the loop it holds the
                                    // last row's point mnemonic rather than the requested table
                                    // name.
                                    info.Mne = rs.Fields[i].Value.ToString().Trim();
                                    info.Points.Add(rs.Fields[i].Value.ToString().Trim());
                                }
                                else if (rs.Fields[i].Name.IndexOf("PointDescriptor", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    info.Descriptors.Add(rs.Fields[i].Value.ToString().Trim());
                                }
                                else if (rs.Fields[i].Name.IndexOf("Units", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    // Blank units are skipped here, so Units may have fewer
                                    // entries than Points.
                                    if (!string.IsNullOrEmpty(rs.Fields[i].Value.ToString().Trim())) {
                                        info.Units.Add(Convert.ToInt32(rs.Fields[i].Value));
                                    }
                                }

                            }
                            catch (System.Exception ex) {

                            }
                        }
                        // Advances to the next point row; without it the while loop would not end.
                        rs.MoveNext();
                    }
                }
            }
            // When neither lookup yields a row, Exists and IsRCP are left untouched and only Mne
            // is filled.
            return info;
        }

        #endregion

        #region helper methods
        /// <summary>
        /// Escapes a table name for use between square brackets.
        /// </summary>
        private static string EscapeIdentifier(string value) {
            // Doubles each closing bracket so the name stays one bracketed identifier, e.g. "a]b"
            // becomes "a]]b". Null passes through, and concatenating null adds nothing to the SQL
            // text.
            return value == null ? value : value.Replace("]", "]]");
        }

        /// <summary>
        /// Escapes a value for use inside a quoted SQL string literal.
        /// </summary>
        private static string EscapeLiteral(string value) {
            // Doubles single quotes so the value stays one literal, e.g. "it's" becomes "it''s".
            // Null passes through unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Queries the BACnet_Config, BACnet_Config BACets tables to get the first and last times the job was run.
        /// </summary>
        /// <param name="mnemonic"> The name of the table you are getting the first and last values for</param>
        /// <returns>Returns a Dictionary[string, DateTime] object.  The first index of the dictioanry contains the oldest date, and the latest the second</returns>
        private Dictionary<string, DateTime> GetBACnetFirstLast(string mnemonic) {
            Dictionary<string, DateTime> retval = null;
            ArchiveADODBConnection conn = new ArchiveADODBConnection(exceptionLogger, siteId, systemId);
            try {
                if (conn.OpenConnection())
                {
                    // The IF EXISTS test on sys.tables keeps the batch from selecting from a
                    // missing table. In that case no result set comes back, rs is not open, and
                    // the method returns null.
                    string sqlString = "IF EXISTS (SELECT * FROM sys.tables WHERE name = '" + EscapeLiteral(mnemonic) + "')\n" +
                    "BEGIN\nSELECT TOP(1) c.FirstTime, d.LastTime  FROM  BACnet_Config AS a CROSS JOIN (SELECT TOP (1) Timestamp AS FirstTime FROM [" + EscapeIdentifier(mnemonic) + "]) AS c CROSS JOIN (SELECT TOP (1) Timestamp AS LastTime FROM [" + EscapeIdentifier(mnemonic) + "] ORDER BY ID DESC) AS d INNER JOIN BACnet_DOPR AS b ON a.ID = b.BACnetConfigID ";
                    sqlString += "WHERE a.DataTable='" + EscapeLiteral(mnemonic) + "'\nEND";


                    Recordset rs = new Recordset();
                    try {
                        rs.Open(sqlString, conn.ADODBConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);
                        // The state test separates a missing table (closed, null result) from a
                        // query that ran (open, dictionary created even if no field is read).
                        if (rs != null && rs.State == (int)ObjectStateEnum.adStateOpen) {

                            retval = new Dictionary<string, DateTime>();
                            for (int i = 0; i < rs.Fields.Count; i++) {
                                // This prefix match is case-sensitive, unlike GetTrendInfo. With
                                // zero rows, reading a value fails, the catch logs it, and the
                                // empty dictionary is returned.
                                if (rs.Fields[i].Name.IndexOf("FirstTime") == 0) {
                                    DateTime temp = rs.Fields[i].Value;
                                    retval["first"] = temp;
                                }
                                else if (rs.Fields[i].Name.IndexOf("LastTime") == 0) {
                                    DateTime temp = rs.Fields[i].Value;
                                    retval["last"] = temp;
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        // Failures are logged through GeneralDBAccessor.InsertException, not the
                        // exceptionLogger field.
                        GeneralDBAccessor.InsertException(ex);
                    }
                    finally {
                        // Only an open recordset is closed, because ADO raises an error when
                        // closing one that is already closed.
                        if (rs.State == (int)ObjectStateEnum.adStateOpen)
                            rs.Close();

                    }

                }
            }
            catch (Exception ex) {
                GeneralDBAccessor.InsertException(ex);
            }
            finally {
                conn.CloseConnection();
            }
            // null when the connection fails, the table is missing, or Open throws before the
            // dictionary is created.
            return retval;
        }

        /// <summary>
        /// Queries the Config_RCP table and the job's table to get the first and last times the job was run.
        /// </summary>
        /// <param name="mnemonic"> The name of the table you are getting the first and last values for</param>
        /// <returns>Returns a Dictionary[string, DateTime] object.  The first index of the dictioanry contains the oldest date, and the latest the second</returns>
        private Dictionary<string, DateTime> GetRCPFirstLast(string mnemonic) {
            Dictionary<string, DateTime> retval = null;
            Recordset rs = new Recordset();
            string panelID = string.Empty;
            string objectID = string.Empty;
            // Same panel/object split as GetRCPConfig, e.g. "12A34XYZ" becomes panel "12A34" and
            // object "XYZ".
            string pattern = @"^\d+[AB]?\d*";
            bool isJobID = true;

            Regex rgx = new Regex(pattern, RegexOptions.IgnoreCase);
            Match match = rgx.Match(mnemonic);
            if (match.Success) {
                panelID = match.Value.ToString();
                objectID = mnemonic.Substring(panelID.Length);
                isJobID = false;
            }

            ArchiveADODBConnection conn = new ArchiveADODBConnection(exceptionLogger, siteId, systemId);
            try {
                if (conn.OpenConnection()) {
                    // "last" comes from the config's LastUpdate column, while "first" is the first
                    // row's Timestamp in the data table. TOP(1) keeps a single config row.
                    string sqlString = "SELECT TOP(1) a.LastUpdate, b.FirstRecordTime ";
                    sqlString += "FROM Config_RCP AS a CROSS JOIN (SELECT TOP (1) Timestamp AS FirstRecordTime FROM [" + EscapeIdentifier(mnemonic) + "]) AS b WHERE Version<'4' AND ";
                    if (!isJobID) {
                        // Only config rows with Active='1' are used here; there is no active
                        // parameter.
                        sqlString += "PanelID='" + EscapeLiteral(panelID) + "' AND ObjectID='" + EscapeLiteral(objectID) + "' AND Active='1'";
                    } else {
                        sqlString += "JobID='" + EscapeLiteral(mnemonic) + "'";
                    }

                    try {
                        rs.Open(sqlString, conn.ADODBConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockUnspecified);

                        // There is no IF EXISTS guard on this query, so a missing data table makes
                        // Open throw; the error is logged and retval stays null.
                        if (rs != null && rs.State == (int)ObjectStateEnum.adStateOpen) {
                            retval = new Dictionary<string, DateTime>();
                            for (int i = 0; i < rs.Fields.Count; i++) {
                                if (rs.Fields[i].Name.IndexOf("FirstRecordTime") == 0) {
                                    DateTime temp = rs.Fields[i].Value;
                                    retval["first"] = temp;
                                }
                                else if (rs.Fields[i].Name.IndexOf("LastUpdate") == 0) {
                                    // Later matches overwrite earlier ones, so each key holds the
                                    // value of the last matching column.
                                    DateTime temp = rs.Fields[i].Value;
                                    retval["last"] = temp;
                                }
                            }
                        }
                    }
                    catch (System.Exception ex) {
                        GeneralDBAccessor.InsertException(ex);
                    }
                    finally {
                        if (rs.State == (int)ObjectStateEnum.adStateOpen)
                            rs.Close();

                    }
                }
            }
            catch (Exception ex) {
                GeneralDBAccessor.InsertException(ex);
            }
            finally {
                conn.CloseConnection();
            }
            // Same contract as GetBACnetFirstLast: null, or a dictionary that may lack either key.
            return retval;
        }


        /// <summary>
        /// This method returns valid runtime information about the trend.
        /// </summary>
        /// <param name="mne">the mnemonic for the runtime history file</param>
        /// <param name="active">true if the runtime is active - of course it will always be since runtime are not dynamically resized</param>
        /// <returns></returns>
        private RuntimeInfo GetRuntimeInfo(string mne, string active) {
            // Unlike TrendInfo, this result holds a single Point rather than a list of points.
            RuntimeInfo info = new RuntimeInfo() { Mne = mne };

            // Picks the source by whether the upper-cased name contains RT, not by MTL/STL, and
            // does not fall back to BACnet when Config_RCP has no row. For example, "rt12" goes to
            // Config_RCP and "MTL5" to BACnet_Config.
            if (mne.ToUpper().IndexOf("RT") != -1) {
                //Color Trend
                Recordset rs = GetRCPConfig(mne, active);
                // Only the first row is read; with several non-blank Point columns, the last one
                // wins.
                if (rs != null && !rs.EOF) {
                    info.IsRCP = true;
                    for (int index = 0; index < rs.Fields.Count; index++) {
                        try {
                            if (rs.Fields[index].Name.Equals("JobID", StringComparison.InvariantCultureIgnoreCase)) {
                                info.JobID = rs.Fields[index].Value.ToString().Trim();
                            }
                            else if (rs.Fields[index].Name.IndexOf("TLName", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                info.TLName = rs.Fields[index].Value.ToString().Trim();
                            }
                            else if (rs.Fields[index].Name.IndexOf("Active", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                info.Active = rs.Fields[index].Value.ToString().Trim();
                            }
                            else if (rs.Fields[index].Name.IndexOf("FirstRecordTime", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                DateTime dt = rs.Fields[index].Value;
                                info.DateFirst = dt.ToString("G", MyCultureInfo.Get()).Trim();
                                info.FirstSample = dt;
                            }
                            else if (rs.Fields[index].Name.IndexOf("LastUpdate", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                DateTime dt = rs.Fields[index].Value;
                                info.DateLast = dt.ToString("G", MyCultureInfo.Get()).Trim();
                                info.LastSample = dt;
                            }
                            else if (rs.Fields[index].Name.IndexOf("Version", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                info.Version = Convert.ToDouble(rs.Fields[index].Value);
                            }
                            else if (rs.Fields[index].Name.IndexOf("Point", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                if (Convert.ToString(rs.Fields[index].Value.ToString().Trim()).Length > 0) {
                                    info.Point = rs.Fields[index].Value.ToString().Trim();
                                }
                            }
                            else if (rs.Fields[index].Name.IndexOf("Descriptor", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                info.Descriptors.Add(rs.Fields[index].Value.ToString().Trim());
                            }
                            else if (rs.Fields[index].Name.IndexOf("Units", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                info.Units.Add(Convert.ToInt32(rs.Fields[index].Value));
                            }
                        }
                        catch (Exception ex) {

                        }
                    }
                    // Closes the stream-backed copy from GetRCPConfig once its values have been
                    // copied.
                    rs.Close();
                }
            }
            else {
                //Wide Trend
                Recordset rs = GetBACnetConfig(mne);
                // Each joined row overwrites Point and Mne, so the last point's mnemonic is kept,
                // while Descriptors and Units collect values from every row.
                if (rs != null && !rs.EOF) {
                    info.IsRCP = false;
                    while (!rs.EOF) {
                        for (int i = 0; i < rs.Fields.Count; i++) {
                            try {
                                if (rs.Fields[i].Name.Equals("DataTable", StringComparison.InvariantCultureIgnoreCase)) {
                                    info.JobID = rs.Fields[i].Value.ToString().Trim();
                                }
                                else if (rs.Fields[i].Name.IndexOf("Version", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    info.Version = Convert.ToDouble(rs.Fields[i].Value);
                                }
                                else if (rs.Fields[i].Name.IndexOf("Active", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    info.Active = rs.Fields[i].Value.ToString().Trim();
                                }
                                else if (rs.Fields[i].Name.IndexOf("FirstTime", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    DateTime dt = rs.Fields[i].Value;
                                    info.DateFirst = dt.ToString("G", MyCultureInfo.Get()).Trim();
                                    info.FirstSample = dt;
                                }
                                else if (rs.Fields[i].Name.IndexOf("LastTime", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    DateTime dt = rs.Fields[i].Value;
                                    info.DateLast = dt.ToString("G", MyCultureInfo.Get()).Trim();
                                    info.LastSample = dt;
                                }
                                else if (rs.Fields[i].Name.IndexOf("ObjectName", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    info.TLName = rs.Fields[i].Value.ToString().Trim();
                                }
                                else if (rs.Fields[i].Name.IndexOf("Mnemonic", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    info.Mne = rs.Fields[i].Value.ToString().Trim();
                                    info.Point = rs.Fields[i].Value.ToString().Trim();
                                }
                                else if (rs.Fields[i].Name.IndexOf("PointDescriptor", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    info.Descriptors.Add(rs.Fields[i].Value.ToString().Trim());
                                }
                                else if (rs.Fields[i].Name.IndexOf("Units", StringComparison.InvariantCultureIgnoreCase) == 0) {
                                    if (!String.IsNullOrEmpty(rs.Fields[i].Value.ToString().Trim())) {
                                        info.Units.Add(Convert.ToInt32(rs.Fields[i].Value));
                                    }
                                }

                            }
                            catch (System.Exception ex) {

                            }
                        }
                        rs.MoveNext();
                    }
                    // Closed after the loop has reached EOF, once all rows have been read.
                    rs.Close();
                }
            }
            // If no config row is found, the info keeps only Mne and whatever RuntimeInfo starts
            // with.
            return info;
        }
        #endregion
    }
}
