/*
 * Writes text to a file, creating or overwriting it, and reports failure as false plus a message
 * in error. A name without a colon, such as "out.txt", is placed under jobFolder, while "C:\x.txt"
 * is used as given.
 */
using System;
using System.IO;

namespace ActiveDirectoryLogin.Models.TextFileManger {
   public class TextFileManager {
      public static bool SaveDataToFile( string filename, string jobFolder, string data, ref string error ) {
         bool ok = false;

         try {
            
            if ( filename.IndexOf( ":" ) == -1 ) {
               filename = Path.Combine( jobFolder, filename );
            }

            using ( StreamWriter outfile = File.CreateText( filename ))
            {
               outfile.Write( data );
               ok = true;
            }
         } catch ( Exception e ) {
            error = string.Format( "Write failed to file {0} with error {1}", filename, e.Message );
         }

         return ok;
      }
   }
}
