/*
 * Builds a serializable date-and-value entry from the current row of an ADODB recordset. The
 * constructor scans fields by name, formatting Timestamp into EntryDate and taking EntryValue from
 * the requested point column, a TimeChange column or a StatusFlags byte array. Update instead
 * reads a Point/Value column pair. Both swallow exceptions per field and overall, so a failing
 * field leaves the properties unchanged.
 */
using System;
using System.Runtime.Serialization;
using ADODB;

namespace ActiveDirectoryLogin.Models.RCArchive
{
  [DataContract]
  public class RuntimeEntry
  {
    /// <summary>
    /// Creates and initializes the class instance
    /// </summary>
    /// <param name="rs">Database recordset</param>
    /// <param name="point">Interested point</param>
    public RuntimeEntry(Recordset rs, string point)
    {
      try
      {
        // EntryValue starts empty so a row with no matching field still has a value, while
        // EntryDate stays null unless a Timestamp field is read.
        EntryValue = string.Empty;
        // Fields are checked in recordset order and each later match overwrites EntryValue, so
        // when several value-bearing columns are non-empty the last one wins.
        for (var ix = 0; ix < rs.Fields.Count; ix++)
        {
          try
          {
            if (rs.Fields[ix].Name.Equals("Timestamp", StringComparison.InvariantCultureIgnoreCase))
            {
              var timestamp = (DateTime)rs.Fields[ix].Value;
              EntryDate = timestamp.ToString("G", MyCultureInfo.Get()).Trim();
            }
            else if (rs.Fields[ix].Name.Equals(point, StringComparison.InvariantCultureIgnoreCase) &&
                     rs.Fields[ix].Value.ToString() != string.Empty)
            {
              EntryValue = rs.Fields[ix].Value.ToString();
            }
            else if (rs.Fields[ix].Name.Equals("TimeChange", StringComparison.InvariantCultureIgnoreCase) &&
                     rs.Fields[ix].Value.ToString() != string.Empty)
            {
              EntryValue = "Time Changed";
            }
            else if (rs.Fields[ix].Name.Equals("StatusFlags", StringComparison.InvariantCultureIgnoreCase) &&
                     !rs.Fields[ix].Value.Equals(DBNull.Value) &&
                     rs.Fields[ix].Value.ToString() != string.Empty)
            {
              // All bytes become uppercase hex with a 0x prefix, e.g. bytes 05 and 20 give
              // "0x0520"; an array of any other length never matches and falls to the error label.
              var statusFlags = "0x" + System.BitConverter.ToString((byte[])rs.Fields[ix].Value, 0).Replace("-", string.Empty);

              if (statusFlags == "0x0520")
              {
                EntryValue = "Log Interrupted";
              }
              else if (statusFlags == "0x0540" || statusFlags == "0x05C0")
              {
                EntryValue = "Log Deleted";
              }
              else if (statusFlags == "0x0580")
              {
                EntryValue = "Log Disabled";
              }
              else if (statusFlags == "0x0500")
              {
                EntryValue = "Log Enabled";
              }
              else
              {
                EntryValue = "Log Status Error";
              }
            }
          }
          catch (Exception) { }
        }
      }
      catch (Exception) { }
    }

    #region Data members 
    /// <summary>
    /// Entry date
    /// </summary>
    [DataMember]
    public string EntryDate { get; set; }

    /// <summary>
    /// Entry value
    /// </summary>
    [DataMember]
    public string EntryValue { get; set; }
    #endregion

    /// <summary>
    /// Updates the object data based on recordset content
    /// </summary>
    /// <param name="rs">Data recordset</param>
    /// <param name="point">Interested point</param>
    public void Update(Recordset rs, string point)
    {
      try
      {
        // Point must precede Value in field order; otherwise currentPoint is still empty at Value
        // and only an empty point argument matches.
        var currentPoint = string.Empty;
        for (var ix = 0; ix < rs.Fields.Count; ix++)
        {
          try
          {
            if (rs.Fields[ix].Name.Equals("Timestamp", StringComparison.InvariantCultureIgnoreCase))
            {
              var rsm = (DateTime)rs.Fields[ix].Value;
              this.EntryDate = rsm.ToString("G", MyCultureInfo.Get()).Trim();
            }
            else if (rs.Fields[ix].Name.Equals("Point", StringComparison.InvariantCultureIgnoreCase))
              currentPoint = rs.Fields[ix].Value.ToString().Trim();
            else if (rs.Fields[ix].Name.Equals("Value", StringComparison.InvariantCultureIgnoreCase) && (point == currentPoint))
            {
              // The match is exact and case-sensitive against the trimmed Point text, and a DBNull
              // value becomes an empty string.
              this.EntryValue = Convert.ToString(rs.Fields[ix].Value);
              // Stops at the first matching Value, so later fields, including a later Timestamp,
              // are not read.
              break;
            }
          }
          catch (Exception) { }
        }
      }
      catch (Exception) { }
    }
  }
}
