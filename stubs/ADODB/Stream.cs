// Stand-in for Microsoft ADO's COM class Stream (ADODB, msado15.dll, CLSID
// 00000566-0000-0010-8000-00AA006D2EA4). Mono has no COM; see Connection.cs. The code uses it only
// as the in-memory target of Recordset.Save in the XML persistence format and as the source that a
// second Recordset opens from (see RowsetXml.cs), so it holds that text as UTF-8 bytes.

using System;
using System.IO;
using System.Text;

namespace ADODB
{
    /// <summary>
    /// An ADO stream held in memory.
    /// </summary>
    public class Stream
    {
        private MemoryStream content = new MemoryStream();

        /// <summary>
        /// The current position in bytes from the start of the stream.
        /// </summary>
        public int Position
        {
            get
            {
                return (int)this.Content.Position;
            }

            set
            {
                this.Content.Position = value;
            }
        }

        private MemoryStream Content
        {
            get
            {
                if (this.content == null)
                {
                    throw new InvalidOperationException("Operation is not allowed when the object is closed.");
                }

                return this.content;
            }
        }

        /// <summary>
        /// Closes the stream and drops its content; throws when it is closed already.
        /// </summary>
        public void Close()
        {
            this.Content.Dispose();
            this.content = null;
        }

        /// <summary>
        /// Writes text at the current position, which then follows it.
        /// </summary>
        internal void WriteText(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            this.Content.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads the text from the current position to the end, where the position then is.
        /// </summary>
        internal string ReadText()
        {
            var reader = new StreamReader(this.Content, Encoding.UTF8, false, 4096, true);
            return reader.ReadToEnd();
        }
    }
}
