// Stand-in for Microsoft ADO's COM type library (ADODB, msado15.dll): the DataTypeEnum constants,
// the ADO types of fields. Mono has no COM; see Connection.cs. The stand-in's Recordset gives each
// field the ADO type of its values and persists it in the XML rowset format (see RowsetXml.cs).

namespace ADODB
{
    /// <summary>
    /// The data type of a field (the ADO constants).
    /// </summary>
    public enum DataTypeEnum
    {
        /// <summary>
        /// A two-byte signed integer (SQL Server smallint).
        /// </summary>
        adSmallInt = 2,

        /// <summary>
        /// A four-byte signed integer (SQL Server int).
        /// </summary>
        adInteger = 3,

        /// <summary>
        /// A single-precision floating-point value (SQL Server real).
        /// </summary>
        adSingle = 4,

        /// <summary>
        /// A double-precision floating-point value (SQL Server float).
        /// </summary>
        adDouble = 5,

        /// <summary>
        /// A boolean value (SQL Server bit).
        /// </summary>
        adBoolean = 11,

        /// <summary>
        /// A one-byte unsigned integer (SQL Server tinyint).
        /// </summary>
        adUnsignedTinyInt = 17,

        /// <summary>
        /// An eight-byte signed integer (SQL Server bigint).
        /// </summary>
        adBigInt = 20,

        /// <summary>
        /// A numeric value with fixed precision and scale (SQL Server decimal, numeric).
        /// </summary>
        adNumeric = 131,

        /// <summary>
        /// A date and time (SQL Server datetime).
        /// </summary>
        adDBTimeStamp = 135,

        /// <summary>
        /// A Unicode string (SQL Server nvarchar).
        /// </summary>
        adVarWChar = 202,

        /// <summary>
        /// Binary data (SQL Server varbinary).
        /// </summary>
        adVarBinary = 204,
    }
}
