// Part of the stand-in for Microsoft ADO's COM classes (ADODB, msado15.dll); see Connection.cs.
// A Field of a Recordset (ADO's Field interface of src/ADODB/ADODB.cs).

namespace ADODB
{
    /// <summary>
    /// A field of a recordset: its name and its value in the current row.
    /// </summary>
    internal sealed class RecordsetField : Field
    {
        private readonly Recordset recordset;

        private readonly int ordinal;

        /// <summary>
        /// The field at the ordinal of the recordset.
        /// </summary>
        public RecordsetField(Recordset recordset, int ordinal)
        {
            this.recordset = recordset;
            this.ordinal = ordinal;
        }

        /// <summary>
        /// The field's name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.recordset.Rows.Names[this.ordinal];
            }
        }

        /// <summary>
        /// The value in the current row; <see cref="System.DBNull.Value"/> for a NULL. Throws when
        /// there is no current row. A value set changes the row held by the recordset.
        /// </summary>
        public dynamic Value
        {
            get
            {
                return this.recordset.CurrentRow[this.ordinal];
            }

            set
            {
                this.recordset.CurrentRow[this.ordinal] = value;
            }
        }
    }
}
