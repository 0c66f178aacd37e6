// Stand-in for Microsoft ADO's COM class Recordset (ADODB, msado15.dll, CLSID
// 00000535-0000-0010-8000-00AA006D2EA4). Mono has no COM; see Connection.cs. This plain class
// implements the embedded ADO interface (_Recordset of src/ADODB/ADODB.cs): Open runs a query on
// an open Connection (through the SQL Server stand-in, which rewrites the T-SQL) and holds its
// rows in memory, or opens from a Stream holding a recordset saved in ADO's XML persistence
// format (RowsetXml.cs). Its members are those that the code calls.

using System;
using System.Data.Common;

namespace ADODB
{
    /// <summary>
    /// An ADO recordset: the rows of a query, read one at a time.
    /// </summary>
    public class Recordset : _Recordset
    {
        private Rowset rowset;

        private CursorTypeEnum cursorType;

        private int position;

        /// <summary>
        /// The fields of the current row.
        /// </summary>
        public Fields Fields
        {
            get
            {
                return new RecordsetFields(this);
            }
        }

        /// <summary>
        /// True when the current position is after the last row (at once for an empty recordset).
        /// </summary>
        public bool EOF
        {
            get
            {
                return this.position >= this.Rows.Rows.Count;
            }
        }

        /// <summary>
        /// The number of rows; -1 for a forward-only cursor, which cannot report it.
        /// </summary>
        public long RecordCount
        {
            get
            {
                int count = this.Rows.Rows.Count;
                return this.cursorType == CursorTypeEnum.adOpenForwardOnly ? -1 : count;
            }
        }

        /// <summary>
        /// <see cref="ObjectStateEnum.adStateOpen"/> while the recordset is open, otherwise
        /// <see cref="ObjectStateEnum.adStateClosed"/>. A query that returns no rows (a statement
        /// without a result) leaves it closed.
        /// </summary>
        public int State
        {
            get
            {
                return this.rowset == null ? (int)ObjectStateEnum.adStateClosed : (int)ObjectStateEnum.adStateOpen;
            }
        }

        /// <summary>
        /// The rows of the open recordset.
        /// </summary>
        internal Rowset Rows
        {
            get
            {
                this.ThrowIfClosed();
                return this.rowset;
            }
        }

        /// <summary>
        /// The current row.
        /// </summary>
        internal object[] CurrentRow
        {
            get
            {
                if (this.EOF)
                {
                    throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted. Requested operation requires a current record.");
                }

                return this.rowset.Rows[this.position];
            }
        }

        /// <summary>
        /// Opens the recordset on the first row. <paramref name="Source"/> is either a query, run on
        /// <paramref name="ActiveConnection"/> (an open <see cref="Connection"/>), or a
        /// <see cref="Stream"/> holding a recordset saved in the XML format, read from its current
        /// position. Throws when the recordset is open already or the query fails.
        /// </summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified, LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
        {
            if (this.rowset != null)
            {
                throw new InvalidOperationException("Operation is not allowed when the object is open.");
            }

            Rowset rows;
            if (Source is Stream stream)
            {
                rows = RowsetXml.Read(stream.ReadText());
            }
            else if (Source is string query && ActiveConnection is Connection connection)
            {
                using (DbCommand command = connection.Database.CreateCommand())
                {
                    command.CommandText = query;
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        rows = Rowset.Load(reader);
                    }
                }
            }
            else
            {
                throw new ArgumentException("Arguments are of the wrong type, are out of acceptable range, or are in conflict with one another.");
            }

            // A cursor type left unspecified is forward-only, ADO's default.
            this.cursorType = CursorType == CursorTypeEnum.adOpenUnspecified ? CursorTypeEnum.adOpenForwardOnly : CursorType;
            this.position = 0;
            this.rowset = rows;
        }

        /// <summary>
        /// Moves to the next row; throws at the end.
        /// </summary>
        public void MoveNext()
        {
            if (this.EOF)
            {
                throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted. Requested operation requires a current record.");
            }

            this.position++;
        }

        /// <summary>
        /// Moves to the first row.
        /// </summary>
        public void MoveFirst()
        {
            this.ThrowIfClosed();
            this.position = 0;
        }

        /// <summary>
        /// Writes all rows of the open recordset to <paramref name="Destination"/>, a
        /// <see cref="Stream"/>, at its current position, in ADO's XML persistence format
        /// (<see cref="PersistFormatEnum.adPersistXML"/>; the binary ADTG format is not written by
        /// this stand-in).
        /// </summary>
        public void Save(object Destination = null, PersistFormatEnum PersistFormat = PersistFormatEnum.adPersistADTG)
        {
            Rowset rows = this.Rows;
            if (!(Destination is Stream stream) || PersistFormat != PersistFormatEnum.adPersistXML)
            {
                throw new NotSupportedException("The ADO stand-in saves recordsets to a Stream in the XML format only.");
            }

            stream.WriteText(RowsetXml.Write(rows));
        }

        /// <summary>
        /// Closes the recordset; throws when it is closed already.
        /// </summary>
        public void Close()
        {
            this.ThrowIfClosed();
            this.rowset = null;
        }

        private void ThrowIfClosed()
        {
            if (this.rowset == null)
            {
                throw new InvalidOperationException("Operation is not allowed when the object is closed.");
            }
        }
    }
}
