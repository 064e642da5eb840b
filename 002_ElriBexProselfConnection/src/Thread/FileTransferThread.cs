using System;
using System.Collections;
using System.Net;
using System.Reflection;

using ElriBex.Common.Util;
using ElriBex.Proself.Connection.Log;


namespace ElriBex.Proself.Connection.Thread
{
	/// <summary>
	/// Super class for Download and Upload classess.
	/// </summary>
	public class FileTransferThread
	{
		/// <summary>
		/// Thread object.
		/// </summary>
		protected System.Threading.Thread thread;
		
		/// <summary>
		/// This processing is or not. 
		/// </summary>
		protected bool cancel;

		/// <summary>
		/// Bytes of this processing.
		/// </summary>
		protected long sentbyte;

		/// <summary>
		/// Exception Objects List.
		/// </summary>
		protected ArrayList errors;

		/// <summary>
		/// Returns this processing's bytes.
		/// </summary>
		public long SentByte{
			get{
				return this.sentbyte;
			}
		}

		/// <summary>
		/// LogManager object.
		/// </summary>
		protected LogManager log;

		/// <summary>
		/// Returns or resets the transfer file operation thread.
		/// </summary>
		public System.Threading.Thread Thread{
			get{
				return this.thread;
			}
			set{
				this.thread = value;
			}
		}

		/// <summary>
		/// Returns the thread's error list.
		/// </summary>
		public ArrayList Errors{
			get{
				return errors;
			}
			set{
				this.errors = value;
			}
		}

		/// <summary>
		/// Credentials for basic authentification (Storage path access).
		/// </summary>
		protected NetworkCredential myCredentialCache;

		/// <summary>
		/// Certificate policy object.
		/// </summary>
		protected CustomCertificatePolicy policy;

		/// <summary>
		/// Surely ProSelf server.
		/// </summary>
		protected bool isProself;

		/// <summary>
		/// WebProxy object.
		/// The client wants to use proxy server for this client application, use this property.
		/// </summary>
		protected WebProxy proxy;

		/// <summary>
		/// AES encryption key for transferring file with ProSelf server.
		/// </summary>
		protected string encryptKey;
		public string EncryptKey{
			get{
				return this.encryptKey;
			}
			set{
				this.encryptKey = value;
			}
		}

		/// <summary>
		/// Disable Basic authentication taken from OS for user operation(get, put, delete).
		/// </summary>
		protected bool disableSSO;
		public bool DisableSSO{
			get{
				return this.disableSSO;
			}
			set{
				this.disableSSO = value;
			}
		}

		/// <summary>
		/// HTTP Version.
		/// </summary>
		protected System.Version httpVersion = new System.Version(1,0);
		public System.Version HttpVersion{
			get{
				return this.httpVersion;
			}
			set{
				this.httpVersion = value;
			}
		}
		
		/// <summary>
		/// The connection info.
		/// </summary>
		protected ElriBex.Proself.Connection.WebDAVConnection con;
		/// <summary>
		/// The method AddRange for HTTPWebRequest class.
		/// </summary>
		protected static MethodInfo addRangeMethodInfo;
		
		public FileTransferThread()
		{
		}

		/// <summary>
		/// HttpWebRequest's non-public AddRange is found by name through reflection. The lookup
		/// runs once and is cached in a static field shared by every thread. The first method with
		/// that name is used. If none is found, an exception is thrown on each call.
		/// </summary>
		protected static void GetMethodInfo() {
			if(addRangeMethodInfo==null) {
				// Get methods of HTTPWebRequest class.
				MethodInfo[] methods =
					typeof(System.Net.HttpWebRequest).GetMethods( BindingFlags.NonPublic | BindingFlags.Instance );

				for( int i=0 ; i<methods.Length ; ++i ) {
					if( methods[i].Name == "AddRange" ) {
						addRangeMethodInfo = methods[i];
						break;
					}
				}

				// if it is failed to obtain my own AddRange methd, returns Exception object.
				if (addRangeMethodInfo==null) {
					throw new Exception( "HttpWebRequest type is missing the private AddRange method" );
				}
			}
		}

		/// <summary>
		/// This sets a closed byte range, for example from 0 to 499 giving "bytes=0-499".
		/// </summary>
		public static void AddRange( HttpWebRequest req, long from,long to ) {
			req.AddRange( from, to );
		}

		/// <summary>
		/// This sets an open range, for example from 500 giving "bytes=500-".
		/// </summary>
		public static void AddRange( HttpWebRequest req, long from ) {
			req.AddRange( from );
		}

		/// <summary>
		/// If you canceled the transfer process, use this method.
		/// </summary>
		public void Cancel()
		{
			// This only raises a flag. The running transfer checks it between buffers, so it stops
			// after the current chunk, not at once.
			cancel = true;
		}
	}
}
