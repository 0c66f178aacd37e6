/*
 * Handles the service-provider side of SAML 2.0 sign-in. It builds and encodes an AuthnRequest,
 * decodes and deserializes the posted Response, and verifies that Response's XML signature against
 * a certificate from the local machine store. It also checks that the response is addressed to
 * this site and not replayed, and maps the assertion's attributes onto a local user record.
 * Mapping adds the user when absent, then overwrites the mapped fields in the user's JSON and
 * saves it, writing audit entries when the add or update succeeds. The mapping and signature steps
 * report progress and failures into append-only text logs under the application root instead of
 * throwing.
 */
using Torrinor.BusinessDomains.Users;
using Torrinor.WebView.Core.Legacy;

using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Components;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Newtonsoft.Json.Linq;
using SAML2.Schema.Core;
using SAML2.Schema.Protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Caching;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

namespace ActiveDirectoryLogin.Models {
   /// <summary>
   /// Holds the user info factory passed to the legacy add and update calls; nothing else is kept
   /// between calls.
   /// </summary>
   public class SAMLManager {
      private readonly IUserInfoFactory userInfoFactory;
      public SAMLManager( IUserInfoFactory userInfoFactory ) {
         this.userInfoFactory = userInfoFactory;
      }

      /// <summary>
      /// Loads the stored JSON of the user in the site and writes each mapped value over an
      /// existing key; keys found nowhere in the JSON are dropped. Example: {"accessLevel":"3"},
      /// with no top-level or loginInfo accessLevel key, sets permissions.accessLevel to "3" and
      /// permissions.accessLevelChanged to true.
      /// </summary>
      public static JObject BuildUserJSONfromMappedAttributes( Dictionary< string, string > webviewAttributes, string username, int siteId, StreamWriter mappingLogFile = null ) {
         //Get user's info from DB
         if ( mappingLogFile != null ) {
            mappingLogFile.WriteLine( "> User exists in site. Updating user's attributes now." );
         }

         JObject userObj = LegacyDataAccessor.GetUserJSON( siteId, username, -1 );
         //user's siteId
         userObj[ "siteId" ] = siteId;

         // The top level is searched first, then loginInfo, then permissions. A key present in
         // several places is written only at the first place found.
         foreach ( KeyValuePair< string, string > kvp in webviewAttributes ) {
            //find webview mapped attributes from db        
            if ( userObj[ kvp.Key ] != null ) {
               userObj[ kvp.Key ] = kvp.Value;
               if ( mappingLogFile != null ) {
                  mappingLogFile.WriteLine( "> WebView attributes: key = " + kvp.Key + ", value = " + kvp.Value );
               }
            } else if ( userObj[ "loginInfo" ][ kvp.Key ] != null ) {
               if ( kvp.Key.Equals( "systemsAssigned", StringComparison.InvariantCultureIgnoreCase ) ) {
                  JArray systemsToAssign = new JArray();
                  // A comma list such as "1,2" becomes the array ["1","2"]. Items are not trimmed,
                  // so "1, 2" keeps the leading space on the second item.
                  foreach ( string system in kvp.Value.Split( ',' )) {
                     systemsToAssign.Add( system );
                  }

                  userObj[ "loginInfo" ][ kvp.Key ] = systemsToAssign;

                  if ( mappingLogFile != null ) {
                     mappingLogFile.WriteLine( "> WebView loginInfo attributes: key = " + kvp.Key + ", value = " + systemsToAssign );
                  }
               } else {
                  userObj[ "loginInfo" ][ kvp.Key ] = kvp.Value;
                  if ( mappingLogFile != null ) {
                     mappingLogFile.WriteLine( "> WebView loginInfo attributes: key = " + kvp.Key + ", value = " + kvp.Value );
                  }
               }
            } else if ( userObj[ "permissions" ][ kvp.Key ] != null ) {
               userObj[ "permissions" ][ kvp.Key ] = kvp.Value;

               // Besides the value itself, a changed accessLevel or autoLogoffTime also sets a
               // flag in permissions, so the update can react to it.
               if ( kvp.Key.Equals( "accessLevel", StringComparison.InvariantCultureIgnoreCase )) {
                  //tell webView to run accessLevelChanged methods (launch permissionsDialog, etc.)
                  userObj[ "permissions" ][ "accessLevelChanged" ] = true;
               } else if ( kvp.Key.Equals( "autoLogoffTime", StringComparison.InvariantCultureIgnoreCase )) {
                  //tell webView to run autoLogOffValueChanged method
                  userObj[ "permissions" ][ "autoLogOffValueChanged" ] = true;
               }

               if ( mappingLogFile != null ) {
                  mappingLogFile.WriteLine( "> WebView permissions attributes: key = " + kvp.Key + ", value = " + kvp.Value );
               }
            }
         }
         return userObj;
      }

      /// <summary>
      /// Collects the attributes of every attribute statement into a dictionary keyed by attribute
      /// name. A throw inside one statement is logged and skips the rest of that statement, while
      /// later statements are still read.
      /// </summary>
      public static Dictionary< string, string > CreateSAMLAttributesDictionary( Assertion assertion, StreamWriter mappingLogFile = null ) {
         //create dictionary containing all SAML attributes
         Dictionary< string, string > samlAttributes = new Dictionary< string, string >();

         //find attributes in SAML response
         foreach ( StatementAbstract statement in assertion.Items ) {
            try {
               // Matching on the runtime type name picks out attribute statements; statements of
               // any other kind are passed over.
               if ( statement.GetType().Name == "AttributeStatement" ) {
                  foreach ( SamlAttribute attribute in (( AttributeStatement )statement ).Items ) {
                     string attributeName = attribute.Name;
                     // Only the first value of a multi-valued attribute is kept. An attribute with
                     // no values, or a name already added, throws here.
                     string attributeValue = attribute.AttributeValue[ 0 ];
                     samlAttributes.Add( attributeName, attributeValue );
                     if ( mappingLogFile != null ) {
                        mappingLogFile.WriteLine( "> Found SAML attributes: name = " + attributeName + ", value = " + attributeValue );
                     }
                  }
               }

            } catch ( Exception e ) {
               mappingLogFile?.WriteLine( "> FAIL: Problems finding SAML attributes.  Exception: " + e.Message );
            }
         }

         return samlAttributes;
      }

      /// <summary>
      /// Builds a request that is neither forced nor passive, asks for the response over HTTP-POST,
      /// and lets the identity provider create a new identifier. Its issuer is the current request
      /// URL up to the first "SAML2"; for …/app/SAML2/Login that is …/app/, and without "SAML2" it
      /// is the whole URL.
      /// </summary>
      public AuthnRequest BuildAuthnRequest() {
         AuthnRequest authRequest = new AuthnRequest();

         authRequest.ForceAuthn = false;
         authRequest.IsPassive = false;
         authRequest.IssueInstant = DateTime.UtcNow;
         authRequest.Version = "2.0";
         // IsForThisServiceProviderOnce compares InResponseTo with the request id it is given, so
         // this id must be kept for that check.
         authRequest.Id = Guid.NewGuid().ToString();
         authRequest.ProtocolBinding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";

         NameIdPolicy idPolicy = new NameIdPolicy();
         idPolicy.AllowCreate = true;
         idPolicy.Format = "urn:oasis:names:tc:SAML:2.0:nameid-format:unspecified";
         authRequest.NameIdPolicy = idPolicy;

         NameId nameId = new NameId();      
         string url = HttpContext.Current.Request.Url.AbsoluteUri;
         string[] separatingStrings = { "SAML2" };
         string[] words = url.Split( separatingStrings, StringSplitOptions.None );
         nameId.Value = words[ 0 ];
         authRequest.Issuer = nameId;
         return authRequest;
      }

      /// <summary>
      /// Deserializes the decoded Response XML into the SAML2 schema type. DTD processing is
      /// prohibited, so input holding a DTD makes deserialization throw; malformed XML also throws
      /// to the caller.
      /// </summary>
      public Response BuildResponse( string samlResponseString ) {
         StringReader theReader = new StringReader( samlResponseString );
         Response newResponse = new Response();
         XmlSerializer serializer = new XmlSerializer( newResponse.GetType() );
         XmlTextReader reader = new XmlTextReader( theReader );
         reader.DtdProcessing = DtdProcessing.Prohibit;
         newResponse = ( Response )serializer.Deserialize( reader );

         return newResponse;
      }

      /// <summary>
      /// True when the response is meant for this service provider at the posted URL and its
      /// assertion was not accepted before. InResponseTo must name the request id this browser
      /// was given, Destination and every Recipient must be the posted URL, and every audience
      /// restriction must list the site's base URL; each is checked only when present, so an
      /// unsolicited response is accepted. The assertion's ID is then remembered until its
      /// NotOnOrAfter, and an assertion without ID is refused.
      /// </summary>
      public static bool IsForThisServiceProviderOnce( Response response, Assertion assertion, string requestId, string postedUrl ) {
         // The site's base URL is the posted URL up to the first "LoginService", so
         // …/app/LoginService/Acs gives …/app/.
         string entityId = postedUrl.Split( new string[] { "LoginService" }, StringSplitOptions.None )[ 0 ];
         // Any failed check returns false before the cache is touched, so a refused response does
         // not use up its assertion id.
         if (( response.InResponseTo != null && response.InResponseTo != requestId ) ||
             ( response.Destination != null && response.Destination != postedUrl ) ||
             ( assertion.Conditions.AudienceRestrictions != null && !Array.TrueForAll( assertion.Conditions.AudienceRestrictions, restriction => restriction.Audience != null && Array.IndexOf( restriction.Audience, entityId ) >= 0 )) ||
             ( assertion.Subject.SubjectConfirmations != null && !Array.TrueForAll( assertion.Subject.SubjectConfirmations, confirmation => confirmation.SubjectConfirmationData?.Recipient == null || confirmation.SubjectConfirmationData.Recipient == postedUrl )) ||
             string.IsNullOrEmpty( assertion.Id )) {
            return false;
         }

         // Add returns false when the ID is already there, so a replayed assertion is refused.
         return MemoryCache.Default.Add( "SamlAssertion:" + assertion.Id, assertion.Id, new DateTimeOffset( assertion.Conditions.NotOnOrAfter.Value ));
      }

      /// <summary>
      /// Serializes the request with saml2p and saml2 prefixes, with no indentation and no XML
      /// declaration, as the input for EncodeSAMLMessage.
      /// </summary>
      public string ConvertToXmlString( AuthnRequest authRequest ) {
         string message = string.Empty;
         XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
         ns.Add( "saml2p", "urn:oasis:names:tc:SAML:2.0:protocol" );
         ns.Add( "saml2", "urn:oasis:names:tc:SAML:2.0:assertion" );
         XmlWriterSettings settings = new XmlWriterSettings {
            Indent = false,
            OmitXmlDeclaration = true
         };

         using ( var sw = new StringWriter() ) {
            using ( XmlWriter xw = XmlWriter.Create( sw, settings ) ) {
               XmlSerializer xser = new XmlSerializer( authRequest.GetType() );
               xser.Serialize( xw, authRequest, ns );

               message = sw.ToString();
            }
         }
         return message;
      }

      /// <summary>
      /// Turns a posted Base64 message into its UTF-8 XML text, without any inflate step. URL
      /// decoding happens only when a '%' is present, which leaves plain Base64 untouched;
      /// otherwise UrlDecode would turn each '+' into a space. Text that is not valid Base64 throws
      /// FormatException.
      /// </summary>
      public string DecodeSAMLMessage( string encodedMessage ) {
         if ( encodedMessage.Contains( "%" ) ) {
            encodedMessage = HttpUtility.UrlDecode( encodedMessage );
         }

         //decode SAML response
         byte[] base64EncodedBytes = Convert.FromBase64String( encodedMessage );
         return Encoding.UTF8.GetString( base64EncodedBytes );
      }

      /// <summary>
      /// Deflates the UTF-8 text, Base64-encodes it and URL-encodes the result, giving the form the
      /// SAML HTTP-Redirect binding carries in a query parameter.
      /// </summary>
      public string EncodeSAMLMessage( string decodedString ) {
         var memory = new MemoryStream();
         using ( var deflateStream = new DeflateStream( memory, CompressionMode.Compress )) {
            using ( var sw = new StreamWriter( deflateStream, Encoding.UTF8 )) {
               sw.Write( decodedString );
            }
         }

         // Read only after the using blocks have disposed the DeflateStream, which flushes its
         // final block into memory. ToArray still works on the MemoryStream closed along with it.
         var result = memory.ToArray();
         return HttpUtility.UrlEncode( Convert.ToBase64String( result ));         
      }

      /// <summary>
      /// Maps the assertion's attributes to local user fields and applies them to the named user in
      /// the site. With no SAML attributes or no mapped fields it only logs. Otherwise it adds the
      /// user if absent, audited as added, then updates the user when present, audited as updated.
      /// Exceptions are written to the log and not rethrown.
      /// </summary>
      public void ProcessResponseAttributes( Assertion assertion, string username, int siteId, string ipAddress ) {
         // No-op callback handed to AddUser as its abort action.
         void AbortAction() {
         }

         // FileShare.ReadWrite lets this open succeed while another request holds the same log
         // file.
         using ( StreamWriter mappingFile = new StreamWriter( new FileStream( HttpContext.Current.Server.MapPath( "~/SamlMappingLog.txt" ), FileMode.Append, FileAccess.Write, FileShare.ReadWrite ))) {
            try {
               #region Find Attribute
               mappingFile.WriteLine( string.Empty );
               mappingFile.WriteLine( "===========================" );
               mappingFile.WriteLine( DateTime.Now );
               mappingFile.WriteLine( "===========================" );
               mappingFile.WriteLine( "> Mapping attributes..." );
               Dictionary< string, string > samlAttributes = CreateSAMLAttributesDictionary( assertion, mappingFile );
               if ( samlAttributes.Count > 0 ) {
                  mappingFile.WriteLine( "> Found SAML attributes to map." );
               
                  Dictionary< string, string > webviewAttributes = LegacyDataAccessor.MapSAMLAttributes( samlAttributes, siteId );
                  if ( webviewAttributes.Count > 0 ) {
                     mappingFile.WriteLine( "> Found matching WebView attributes." );

                     if ( !LegacyDataAccessor.UserExistsInSite( username, siteId )) {
                        mappingFile.WriteLine( "> User doesn't exist in site yet.  Adding user now." );

                        //add user
                        JObject newUserObj = new JObject();
                        // The new user gets only the site, the username (also used as display
                        // name) and isActiveDirectory "false"; the mapped values are applied by
                        // the update below.
                        newUserObj[ "isActiveDirectory" ] = "false";
                        newUserObj[ "siteId" ] = siteId;
                        newUserObj[ "username" ] = username;
                        newUserObj[ "name" ] = username;

                        using ( IDatabaseAccessor dbAccessor = new DatabaseAccessProvider().Get() ) { 
                           Users userUpdated;
                           int addResult = LegacyDataAccessor.AddUser( this.userInfoFactory, dbAccessor, AbortAction, siteId, username, newUserObj, out userUpdated, false ).StatusCode;
                           // Only 200 counts as success and is audited. Other codes are not
                           // logged, and the existence check below decides whether to continue.
                           if ( addResult == 200 ) {
                              //audit log
                              IAuditLogger logger = new AuditLoggerProvider().GetLogger( dbAccessor );
                              IUserLogBuilder logBuilder = new AuditLogBuilderFactoryProvider().Get().GetUserLogBuilder( dbAccessor );
                              logBuilder.SetRequestInfo( ipAddress, userUpdated.Id );
                              logBuilder.Added( userUpdated.Id );
                              logger.Log( logBuilder.LogEntry );
                           } 
                        }
                     }

                     // Checked again instead of trusting the add result, so both a user that
                     // already existed and one just added reach the update.
                     if ( LegacyDataAccessor.UserExistsInSite( username, siteId )) {
                        JObject userObj = BuildUserJSONfromMappedAttributes( webviewAttributes, username, siteId, mappingFile );                     
                        string abortMessage = string.Empty;
                        Users userUpdated;
                        // Only a 200 from the update writes the audit entry; any other code writes
                        // the failure line.
                        if ( LegacyDataAccessor.UpdateUser( this.userInfoFactory, userObj, string.Empty, string.Empty, ref abortMessage, out userUpdated ) == 200 ) {
                           using ( IDatabaseAccessor dbAccessor = new DatabaseAccessProvider().Get() ) {
                              //audit log
                              IAuditLogger logger = new AuditLoggerProvider().GetLogger( dbAccessor );
                              IUserLogBuilder logBuilder = new AuditLogBuilderFactoryProvider().Get().GetUserLogBuilder( dbAccessor );
                              logBuilder.SetRequestInfo( ipAddress, userUpdated.Id );
                              logBuilder.Updated( userUpdated.Id );
                              logger.Log( logBuilder.LogEntry );
                           }
                        } else {
                           if ( mappingFile != null ) {
                              mappingFile.WriteLine( "> FAIL: User still doesn't exist in site.  Adding user failed." );
                           }
                        }
                     }
                  } else {
                     mappingFile.WriteLine( "> FAIL: No matching WebView attributes were found." );
                  }
               } else {
                  mappingFile.WriteLine( "> FAIL: No SAML attributes to map." );
               }
               #endregion Find Attribute       
            } catch ( Exception e ) {
               mappingFile.WriteLine( "> FAIL: Problems mapping attributes.  Exception: " + e.Message );
            }
         }
      }

      /// <summary>
      /// Checks the response's first ds:Signature against the LocalMachine\My certificate whose
      /// thumbprint matches. It returns false, logging to SamlSignatureLog.txt, in any of these
      /// cases: no certificate matches, no ds:Signature exists, the signature's single reference is
      /// not to the Response or its one Assertion, the signature does not verify, or any step
      /// throws.
      /// </summary>
      public bool VerifyXML( string samlResponse, string certificateThumbprint ) {
         bool signatureCheck = false;
         // X509Certificate2.Thumbprint has no spaces, so a thumbprint given as "AB CD" is compared
         // as "ABCD", ignoring case.
         certificateThumbprint = certificateThumbprint.Replace( " ", string.Empty );

         using ( StreamWriter mappingFile = new StreamWriter( new FileStream( HttpContext.Current.Server.MapPath( "~/SamlSignatureLog.txt" ), FileMode.Append, FileAccess.Write, FileShare.ReadWrite ))) {
            try {
               #region Find Certificate

               mappingFile.WriteLine( string.Empty );
               mappingFile.WriteLine( "===========================" );
               mappingFile.WriteLine( DateTime.Now );
               mappingFile.WriteLine( "===========================" );
               mappingFile.WriteLine( "> Verifying signature..." );

               X509Store store = new X509Store( StoreName.My, StoreLocation.LocalMachine );
               store.Open( OpenFlags.ReadOnly );
               X509Certificate2Collection storeCertificates = store.Certificates;
               X509Certificate2 signingCertificate = null;

               foreach ( X509Certificate2 cert in storeCertificates ) {
                  mappingFile.WriteLine( "> Found cert: " + cert.Thumbprint );

                  if ( string.Equals( cert.Thumbprint, certificateThumbprint, StringComparison.InvariantCultureIgnoreCase )) {
                     mappingFile.WriteLine( "> Found matching certificate: " + cert.Thumbprint );

                     signingCertificate = cert;
                     break;
                  }
               }
               store.Close();

               if ( signingCertificate == null ) {
                  mappingFile.WriteLine( "> FAIL: Certificate is null." );

                  return false;
               }

               mappingFile.WriteLine( "> Certificate exists." );

               XmlDocument xml = new XmlDocument();
               // Whitespace is kept because the signed digests cover the exact text, and a null
               // XmlResolver keeps external resources from being fetched during load.
               xml.PreserveWhitespace = true;
               xml.XmlResolver = null;
               xml.LoadXml( samlResponse );

               if ( xml == null ) {
                  mappingFile.WriteLine( "> FAIL: XmlDocument for the SAML Response is null." );

                  return false;
               }

               mappingFile.WriteLine( "> XmlDocument is not null." );

               SignedXml signedXml = new SignedXml( xml );

               #endregion Find Certificate

               #region Verify XML

               // Found by qualified name, so only a signature written with the ds prefix matches,
               // and the first one in document order is used.
               XmlNodeList nodeList = xml.GetElementsByTagName( "ds:Signature" );
               if ( nodeList.Count > 0 ) {
                  mappingFile.WriteLine( "> Found 'ds:Signature' node." );

                  XmlElement signatureElement = ( XmlElement )nodeList[ 0 ];
                  signedXml.LoadXml( signatureElement );
                  if ( !SignatureCoversResponseOrAssertion( xml, signedXml, signatureElement )) {
                     mappingFile.WriteLine( "> FAIL: 'ds:Signature' does not reference the Response or its Assertion." );

                     signatureCheck = false;
                  } else {
                     // With verifySignatureOnly true, only the signature is checked against the
                     // certificate's key; the certificate's chain and validity period are not
                     // checked.
                     signatureCheck = signedXml.CheckSignature( signingCertificate, true );
                     mappingFile.WriteLine( "> SignedXML.CheckSignature() returned: " + signatureCheck.ToString() );
                  }
               } else {
                  mappingFile.WriteLine( "> FAIL: Couldn't find 'ds:Signature' node." );

                  signatureCheck = false;
               }
               #endregion Verify XML
            } catch ( Exception e ) {
               mappingFile.WriteLine( "> FAIL: Checking signature failed.  Exception: " + e.Message );
               signatureCheck = false;
            }
         }
         return signatureCheck;
      }

      /// <summary>
      /// Accepts only a signature with exactly one reference, whose target is the signature's own
      /// parent element. That parent must be either the document root or the document's only
      /// Assertion, sitting directly under the root. The URI "" means the whole document, "#id" is
      /// looked up by ID attribute, and any other form is refused. Example: "#a1" naming the
      /// Assertion passes only if ds:Signature is a child of that Assertion.
      /// </summary>
      private static bool SignatureCoversResponseOrAssertion( XmlDocument xml, SignedXml signedXml, XmlElement signatureElement ) {
         if ( signedXml.SignedInfo == null || signedXml.SignedInfo.References.Count != 1 ) {
            return false;
         }

         string uri = (( Reference )signedXml.SignedInfo.References[ 0 ]).Uri;
         XmlElement root = xml.DocumentElement;
         XmlElement signedElement;
         if ( uri == string.Empty ) {
            signedElement = root;
         } else if ( uri != null && uri.StartsWith( "#" ) && uri.Length > 1 ) {
            signedElement = signedXml.GetIdElement( xml, uri.Substring( 1 ));
         } else {
            return false;
         }

         if ( signedElement == null || signatureElement.ParentNode != signedElement ) {
            return false;
         }

         if ( signedElement == root ) {
            return true;
         }

         // Any count of Assertion elements other than one fails, so a signature on one assertion
         // is never accepted for a document holding others.
         XmlNodeList assertions = xml.GetElementsByTagName( "Assertion", "urn:oasis:names:tc:SAML:2.0:assertion" );
         return assertions.Count == 1 && signedElement == assertions[ 0 ] && signedElement.ParentNode == root;
      }
   }
}
