/*
 * Opens and closes an ADO connection to one system's archive database. OpenConnection first closes
 * any open connection, then reads the archive server, database and credentials for the system from
 * the legacy data layer, then opens a new connection built from them. It returns false when the
 * system is missing, its archive is disabled, a setting is empty or opening throws, and every
 * exception goes to the injected logger. IsConnected is the shared test behind both opening and
 * closing.
 */
using Torrinor.WebView.Core.Legacy;
using RCWebViewDBLibrary.Components.Logger;
using RCWebViewDBLibrary.Models;
using ADODB;
using System;

namespace ActiveDirectoryLogin.Models.RCArchive {
   public class ArchiveADODBConnection {
		private readonly IExceptionLogger exceptionLogger;

      private Connection connection;
      private int siteId;
      private int systemId;

      public ArchiveADODBConnection(IExceptionLogger exceptionLogger, int siteId, int systemId) {
		   this.exceptionLogger = exceptionLogger;
         this.ADODBConnection = null;
         this.siteId = siteId;
         this.systemId = systemId;
      }

      public Connection ADODBConnection {
         get { return this.connection; }
         set { this.connection = value; }
      }

      public void CloseConnection() {
         try {
            if ( this.IsConnected() ) {
               this.ADODBConnection.Close();
            }
         } catch ( Exception e ) {
			   exceptionLogger.Log(e);
         }
      }

      /// <summary>
      /// True only when a connection object exists and its State equals adStateOpen, so a closed or
      /// never-opened connection gives false.
      /// </summary>
      public bool IsConnected() {
         return ( this.ADODBConnection != null && this.ADODBConnection.State == (int)ObjectStateEnum.adStateOpen );
      }

      public bool OpenConnection() {
         bool ok = false;

         // Closing first means that a repeat call replaces the previous connection instead of
         // leaving it open.
         this.CloseConnection();

         // A fresh object is assigned even when no config is found, so after a failed open
         // IsConnected reports false rather than reflecting an older connection.
         this.ADODBConnection = new Connection();

         // Get Config Data
         DatabaseConfigObj config = this.GetArchiveDatabaseConfig();
         if ( config != null ) {
            try {
               // Builds an MSOLEDBSQL connection string with SQL login credentials from the four
               // validated config values.
               var connectionString = "Provider=MSOLEDBSQL;Database=" + config.Database + ";Server=" + config.Server + ";UID=" + config.Username + ";PWD=" + config.Password;

               this.ADODBConnection.ConnectionString = connectionString;
               this.ADODBConnection.Open();

               ok = this.IsConnected();

            } catch ( Exception e ) {
               ok = false;
				   exceptionLogger.Log(e);
            }
         }

         return ok;
      }

      /// <summary>
      /// Returns null when the system is not found or ArchiveEnabled is not true, when Validate
      /// rejects the settings, or when any step throws; a thrown exception is also logged.
      /// </summary>
      protected DatabaseConfigObj GetArchiveDatabaseConfig() {
         DatabaseConfigObj cfg = null;

         try {
            Systems system = LegacyDataAccessor.GetSystem( systemId );
            if ( system != null ) {
               if ( system.ArchiveEnabled == true ) {
                  cfg = new DatabaseConfigObj();

                  cfg.Database = system.ArchiveName;
                  cfg.Server = system.ArchiveServerName;
                  cfg.Username = system.UnencryptedArchiveUser;
                  cfg.Password = system.UnencryptedArchiveUserPwd;

                  if ( !cfg.Validate() ) {
                     cfg = null;
                  }
               }
            }
         } catch ( Exception e ) {
            cfg = null;
				exceptionLogger.Log(e);
         }

         return cfg;
      }
   }

   public class DatabaseConfigObj {
      public string Database { get; set; }
      public string Server { get; set; }
      public string Username { get; set; }
      public string Password { get; set; }

      /// <summary>
      /// Every field must be non-empty; a false result makes the caller treat the config as
      /// missing.
      /// </summary>
      public bool Validate() {
         return ( this.Database.Length > 0 && this.Server.Length > 0 && this.Username.Length > 0 && this.Password.Length > 0 );
      }
   }
}
