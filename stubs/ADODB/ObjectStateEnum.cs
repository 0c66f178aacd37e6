// Stand-in for Microsoft ADO's COM type library (ADODB, msado15.dll): the ObjectStateEnum
// constants of the ADO objects' State property. Mono has no COM; see Connection.cs.

namespace ADODB
{
    /// <summary>
    /// The state of a Connection or Recordset (the ADO constants).
    /// </summary>
    public enum ObjectStateEnum
    {
        /// <summary>
        /// The object is closed.
        /// </summary>
        adStateClosed = 0,

        /// <summary>
        /// The object is open.
        /// </summary>
        adStateOpen = 1,
    }
}
