using System;
using System.IO;
using System.Collections;
using System.Net;
using System.Security.Cryptography;

using ElriBex.Proself.Connection.Exceptions;
using ElriBex.Proself.Connection.Log;
using ElriBex.Common.Util;
using ElriBex.Common.Encryption;

namespace ElriBex.Proself.Connection.Thread
{
	/// <summary>
	/// Thread class for downloading file.
	/// </summary>
	public class DownloadThread : FileTransferThread
	{
		/// <summary>
		/// The downloading file's physical path on client host.
		/// </summary>
		private string downFile;
		
		/// <summary>
		/// The Source file's path on proself host.
		/// </summary>
		private string DAVFilePath;
		
		/// <summary>
		/// The starting bytes for downloading file.
		/// </summary>
		private long startBytes;
		
		/// <summary>
		/// Check whether you can forecefully write the read-only file with the same name on yourclient host and whether you can write the hidden file.
		/// </summary>
		protected bool forceOverWrite;
		
		/// <summary>
		/// Check whether you can forecefully write the read-only file with the same name on yourclient host and whether you can write the hidden file.
		/// </summary>
		public bool ForceOverWrite{
			get{
				return this.forceOverWrite;
			}
			set{
				this.forceOverWrite = value;
			}
		}

		private CookieCollection cookie;
		public CookieCollection Cookie{
			get{
				return this.cookie;
			}
			set{
				this.cookie = value;
			}
		}

		///<summary>
		/// The ending bytes for downloading each files.
		/// If this value is -1, the ending bytes will be the file's maximum bytes.
		///</summary>
		private long endBytes = -1;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="downFile_">The Destination file's physical path on client host.</param>
		/// <param name="srcFile">The Source file's path on server host.</param>
		/// <param name="startBytes">The starting bytes for downloading files.</param>
		/// <param name="endBytes">The ending bytes for downloading files.</param>
		/// <param name="policy">The certificate policy.</param>
		/// <param name="log_">The LogManager.</param>
		/// <param name="myCredentialCache_">The BASIC CredentialCache.</param>
		public DownloadThread(string downFile_, string srcFile,long startBytes, long endBytes, CustomCertificatePolicy policy ,LogManager log_ ,NetworkCredential myCredentialCache_, WebProxy proxy, bool isProself, CookieCollection cookie, WebDAVConnection con)
		{
			this.downFile = downFile_;
			this.DAVFilePath = con.ReplaceUserPath(srcFile);
			this.policy = policy;
			this.startBytes = startBytes;
			this.endBytes = endBytes;
			this.log = log_;
			this.myCredentialCache = myCredentialCache_;
			this.isProself = isProself;
			this.proxy = proxy;
			this.cookie = cookie;
			this.con = con;
		}

		/// <summary>
		/// The thread's method.
		/// </summary>
		public void Run()
		{
			HttpWebRequest req = null;
			HttpWebResponse res = null;
			FileStream dstStream = null;
			StreamReader sr = null;
			Stream stream = null;

			bool rmReadOnlyFlag = false;
			FileAttributes beforeFileAttributes = FileAttributes.Normal;

			try{

				bool tryAgain = true;
				while(true) {
					try {
						// A positive start or any explicit end means a resumed or ranged download.
						// The existing local file is opened without truncation so bytes before
						// startBytes survive. A plain download truncates with FileMode.Create.
						// sentbyte starts at startBytes so progress counts the bytes already on
						// disk.
						if (startBytes>0 || this.endBytes>=0) {
							dstStream = new FileStream(TrimGuardUtils.GuardPath(downFile), FileMode.OpenOrCreate );
							sentbyte = startBytes;
						}
						else {
							dstStream = new FileStream(TrimGuardUtils.GuardPath(downFile), FileMode.Create );
						}
						break;
					} catch (System.UnauthorizedAccessException e) {
						// The open is retried only once, and only when ForceOverWrite is set. The
						// first failure clears ReadOnly, Hidden and System and remembers the old
						// attributes. A second UnauthorizedAccessException, or any failure without
						// ForceOverWrite, is rethrown.
						if (tryAgain && forceOverWrite) {
							tryAgain = false;
							FileAttributes beforeAttr = File.GetAttributes(TrimGuardUtils.GuardPath(downFile));
							beforeFileAttributes = beforeAttr;
							beforeAttr &= ~FileAttributes.ReadOnly;
							beforeAttr &= ~FileAttributes.Hidden;
							beforeAttr &= ~FileAttributes.System;
							File.SetAttributes(TrimGuardUtils.GuardPath(downFile), beforeAttr);
							// This flag tells the finally block to put the saved attributes back,
							// whether or not the download succeeds.
							rmReadOnlyFlag = true;
						} else {
							throw e;
						}
					}
				}

				req = (HttpWebRequest) HttpWebRequest.Create(WebDAVConnection.URLEncode(DAVFilePath));

				req.PreAuthenticate = true;
				req.KeepAlive = true;

				// With SSO disabled only the stored credentials are sent. Otherwise the OS login
				// is used unless a user name or password was supplied.
				if (this.disableSSO){
					req.Credentials = myCredentialCache;
				}
				else{
					req.Credentials = CredentialCache.DefaultCredentials;
					if (myCredentialCache.UserName != "" || myCredentialCache.Password != ""){
						req.Credentials = myCredentialCache;
						// This header is added only when explicit credentials replace the OS
						// login.
						req.Headers.Add("X-NG-Authorization", "Basic");
					}
					else{
						// Only the OS-login branch shares authenticated connections between
						// requests.
						req.UnsafeAuthenticatedConnectionSharing = true;
					}
				}

				req.Method="GET";
				req.CookieContainer = new CookieContainer();
				if (this.cookie != null) {
					req.CookieContainer.Add( cookie );
				}
				req.ProtocolVersion = this.httpVersion;
				req.Headers.Add("Translate", "f" );

				// Set starting and ending bytes for map file's ranges.
				// With an encrypt key the cipher is asked from the block before the one that holds
				// startBytes to the file's end: CBC garbles only that first block when decrypting,
				// and the padding is only at the file's end. The bytes before startBytes are
				// dropped below, and nothing past endBytes is written.
				long skip = 0;
				if (startBytes>0 || this.endBytes>=0) {
					if (encryptKey != null) {
						skip = startBytes - Math.Max(startBytes / 16 * 16 - 16, 0);
						AddRange(req, startBytes - skip);
					}
					else if (this.endBytes >= 0) {
						AddRange(req, startBytes, endBytes );
					}
					else {
						AddRange(req, startBytes );
					}
				}
				if (policy.ClientCertificate != null)
					req.ClientCertificates.Add( policy.ClientCertificate );

				req.UserAgent = WebDAVConnection.UserAgent;

				req.Proxy = this.proxy;
				// Both the connect/response timeout and the per-read timeout are 20 seconds.
				req.Timeout = 20000;

				req.ReadWriteTimeout = 20000;

				log.WriteLog( req );
				res = (HttpWebResponse) req.GetResponse();
				Console.WriteLine("Content type: "+res.ContentType );
				Console.WriteLine("Content length: "+res.ContentLength );
				log.WriteLog( res );
				stream = res.GetResponseStream();
				AESDecryptStream decryptStream = null;
				// Decryption wraps the stream only when a key is set and the server gives a
				// positive Content-Length. Otherwise the raw body is written as it comes.
				if (encryptKey != null && res.ContentLength > 0){
					decryptStream = new AESDecryptStream(stream, res.ContentLength, encryptKey);
				}

				byte[] buf = new Byte[1024*1024];
				int readSize = 0;
				// Writing starts at startBytes so a resumed range lands at its offset in the local
				// file.
				if ( startBytes > 0 )
				{
					dstStream.Seek( startBytes, SeekOrigin.Begin );
				}
				while (decryptStream != null && skip > 0 && (readSize = decryptStream.Read(buf, 0, (int)skip)) > 0) {
					skip -= readSize;
				}
				do
				{
					if (decryptStream != null){
						readSize = decryptStream.Read (buf, 0, buf.Length);
					}
					else{
					    readSize = stream.Read (buf, 0, buf.Length);
					}
					if (decryptStream != null && this.endBytes >= 0 && sentbyte + readSize > this.endBytes + 1) {
						readSize = (int)(this.endBytes + 1 - sentbyte);
					}
					// The final read returns 0, so this write adds nothing and ends the loop.
					dstStream.Write (buf, 0, readSize);
					sentbyte += readSize;
					// Cancel is checked after each 1 MB chunk is written, so up to one buffer more
					// may reach the file after Cancel().
					if (cancel){
						req.Abort();
						break;
					}
				}
				while (readSize > 0);
				dstStream.Close ();
				dstStream = null;

				// Set modified date for new local file.
				// The local timestamp is taken from the server's Last-Modified. It is set only
				// after the file stream is closed.
				File.SetLastWriteTime(TrimGuardUtils.GuardPath(downFile), res.LastModified);
				String header = res.GetResponseHeader("X-NG-CreationDate");
				
				// Creation date in X-NG-CreationDate format.
				// NOTE: DateTime.Parse can parse well-known formats only
				if (header != null && header!="") {
					DateTime creationDate = DateTime.Parse( header );
					File.SetCreationTime( TrimGuardUtils.GuardPath(downFile), creationDate ); 
				}
				stream.Close();
				stream = null;
				// Close response stream
			}
			catch( System.Net.WebException ex ) {
				if(errors==null) {
					errors = new ArrayList();
				}
				
				try{
					// WebExceptionProcess may throw a translated exception. If it does, that
					// exception is recorded instead of the raw WebException, and nothing is
					// logged.
					con.WebExceptionProcess(ex, null);
					
					errors.Add( new FileTransferExceptionContainer( DAVFilePath,downFile,ex ) );
					
					log.WriteLog( ex );
				}catch(Exception e ) {
					errors.Add( new FileTransferExceptionContainer (DAVFilePath,downFile,e ) );
				}
			}
			catch( System.IO.IOException ex ) {
				if(errors==null) {
					errors = new ArrayList();
				}

				errors.Add( new FileTransferExceptionContainer( DAVFilePath,downFile,ex ) );

				log.WriteLog( ex );
			}
			catch( System.Exception ex ) {
				if(errors==null) {
					errors = new ArrayList();
				}
				errors.Add( new FileTransferExceptionContainer( DAVFilePath,downFile,ex ) );

				// Write log file.
				log.WriteLog( ex );
			}
			finally{
				// Each of these is null if already closed on the success path, so nothing is
				// closed twice.
				if(dstStream!=null) { dstStream.Close(); }
				if(res!=null) { res.Close(); }
				if(stream!=null) { stream.Close(); }
				if(sr!=null) { sr.Close(); }

				// The original attributes, including ReadOnly, Hidden or System, are restored even
				// after a failed download.
				if (rmReadOnlyFlag) {
					File.SetAttributes( TrimGuardUtils.GuardPath(downFile), beforeFileAttributes );
				}
			}
		}

	}
}
