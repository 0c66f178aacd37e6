/*
 * Reads the linker timestamp from the Portable Executable (PE) header of the executing assembly's
 * file to report the year the app was built.
 */
namespace ActiveDirectoryLogin.Components
{
    using System;
    using System.IO;

    /// <summary>
    /// This class retrieves the build date of this web app.
    /// </summary>
    public static class BuildDate
    {
        /// <summary>
        /// Only the first 2048 bytes are read, so both header offsets must fall inside this buffer
        /// or BitConverter throws.
        /// </summary>
        private const int BufferSize = 2048;
        private const int HeaderOffset = 60;
        private const int LinkerTimestampOffset = 8;

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static string GetBuildYear()
        {
            string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            DateTime buildDate = GetAssemblyBuildTime(assemblyLocation);

            return buildDate.Year.ToString();
        }

        private static DateTime GetAssemblyBuildTime(string assemblyFilePath)
        {
            using (FileStream file = new FileStream(assemblyFilePath, FileMode.Open, FileAccess.Read))
            {
                var buffer = new byte[BufferSize];
                file.Read(buffer, 0, BufferSize);

                // The 32-bit value at byte 60 is the file offset of the PE header. If it reads
                // 128, the timestamp is read from bytes 136 to 139.
                int headerOffSet = BitConverter.ToInt32(buffer, HeaderOffset);
                int secondsSince1970 = BitConverter.ToInt32(buffer, headerOffSet + LinkerTimestampOffset);
                DateTime assemblyBuildDate = Epoch;

                // The timestamp counts seconds since the Unix epoch, so adding it to Epoch gives
                // the build time in UTC.
                return assemblyBuildDate.AddSeconds(secondsSince1970);
            }
        }
    }
}
