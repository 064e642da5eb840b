using System;
using System.Net;
using System.IO;
using System.Collections;
using System.Text;

using ElriBex.Proself.Connection.Exceptions;
using ElriBex.Common.Util;
using ElriBex.Common.Encryption;
using ElriBex.Common.Resource;
using ElriBex.Proself.Connection.Log;

namespace ElriBex.Proself.Connection.Thread
{
	/// <summary>
	/// Thread class for uploading file.
	/// </summary>
	public class UploadThread : FileTransferThread
	{
		/// <summary>
		/// The Source file's physical path on client host.
		/// </summary>
		private string localPath;
		
		/// <summary>
		/// The uploading file's physical path on server host.
		/// </summary>
		private string serverPath;
		
		///<summary>
		/// The starting bytes for uploading each files.
		///</summary>
		private long uploadStartBytes = 0;
		
		///<summary>
		/// The ending bytes for uploading each files.
		/// If this value is -1, the ending bytes will be the file's maximum bytes(default value).
		///</summary>
		private long uploadEndBytes = -1;

		/// <summary>
		/// The enable resume mode for PUT (after receive all files, copy each of it).
		/// </summary>
		private bool enableResume = true;
		
		/// <summary>
		/// The file's divide size size when it is uploaded separately.
		/// 0 means one file (no divide).
		/// </summary>
		private long divideSize = 0;

		private string lang = null;
		public string Lang{
			get{
				return lang;
			}
			set{
				this.lang = value;
			}
		}

		private System.Net.CookieCollection cookie;
		public CookieCollection Cookie{
			get{
				return this.cookie;
			}
			set{
				this.cookie = value;
			}
		}

		protected string lockToken;
		public string LockToken{
			get{
				return lockToken;
			}
			set{
				lockToken = value;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="localPath">The Source file's physical path on client host.</param>
		/// <param name="serverPath">The Destination file's physical path on server host.</param>
		/// <param name="uploadStartBytes">The starting bytes for uploading each files.</param>
		/// <param name="uploadEndBytes">The ending bytes for uploading each files.</param>
		/// <param name="policy">The certificate policy.</param>
		/// <param name="log">The LogManager.</param>
		/// <param name="myCredentialCache">The BASIC CredentialCache.</param>
		/// <param name="enableResume">The enabling PUT resume flag.</param>
		public UploadThread(string localPath, string serverPath, long uploadStartBytes,
			long uploadEndBytes, CustomCertificatePolicy policy ,LogManager log ,NetworkCredential myCredentialCache,
			WebProxy proxy, bool isProself, bool enableResume, long divideSize, CookieCollection cookie, WebDAVConnection con)
		{
			Init();
			
			this.localPath = localPath;
			this.serverPath = con.ReplaceUserPath(serverPath);
			this.uploadStartBytes = uploadStartBytes;
			this.uploadEndBytes = uploadEndBytes;
			this.policy = policy;
			this.log = log;
			this.myCredentialCache = myCredentialCache;
			this.isProself = isProself;
			this.proxy = proxy;
			this.enableResume = enableResume;
			this.divideSize = divideSize;
			this.cookie = cookie;
			// Any non-zero CryptoFileVersion forces a single undivided PUT without resume,
			// whatever the caller passed.
			if (con.CryptoFileVersion != 0){
				this.divideSize = 0;
				this.enableResume = false;
			}
		}

		/// <summary>
		/// Run's can be run only once. Therefore, if you want to run again, use this method.
		/// </summary>
		public void Init()
		{
			// This resets progress, cancel and errors so the same object can upload again.
			// UploadPart calls it before its retry.
			uploadStartBytes = 0;
			uploadEndBytes = -1;
			sentbyte = 0;
			cancel = false;
			errors = null;
		}

		/// <summary>
		/// If 1<<<byte>> data was divided 4<<<byte>> file data, 
		/// A(0<x<200), B(200<x<400), C(400<x<600), D(600<x<800)
		/// this method is called four time whole this thread.
		/// </summary>
		public void Run()
		{
			if (divideSize == 0) {
				UploadPart(uploadStartBytes, uploadEndBytes);
			}
			else {
				long start = uploadStartBytes;
				long endOfFile = uploadEndBytes;
				// With divideSize 200 and an 800-byte file, the parts are 0-199, 200-399, 400-599
				// and 600-799. The last part is cut at endOfFile.
				if (start < 0) {
					start = 0;
				}
				if (endOfFile < 0) {
					try {
						FileInfo fi = new FileInfo(localPath);
						// An empty file is sent as one request, because the loop below would send
						// nothing.
						if (fi.Length == 0){
							UploadPart(uploadStartBytes, uploadEndBytes);
							return;
						}
						endOfFile = fi.Length - 1;
					}
					catch (Exception e1) {
						// If the length cannot be read, endOfFile becomes 0. A single part
						// covering byte 0 is then tried, and its error is recorded.
						endOfFile = 0;
					}
				}
				long st = start;
				// Starting en at st - 1 makes the loop body run at least once.
				long en = st - 1;
				while (en < endOfFile) {
					en = st + divideSize - 1;
					if (en > endOfFile) {
						en = endOfFile;
					}
					UploadPart(st, en);
					// Parts after the first failed one are not sent, so a retry resumes from the
					// failing range.
					if (errors != null && errors.Count >0) {
						break;
					}
					st = en + 1;
				}
			}
		}
		
		/// <summary>
		/// Proxies that once answered 407 are remembered in this static table for the whole
		/// process. Later uploads through them buffer from the start.
		/// </summary>
		private static Hashtable maybeDigestAuthProxys = new Hashtable();
		public void UploadPart(long startBytes, long endBytes)
		{
			bool useBuffer = false;
			if( proxy != null && proxy.Address != null ) {
				useBuffer = maybeDigestAuthProxys.ContainsKey(proxy.Address);
			}

			this.UploadPartSub(startBytes, endBytes, useBuffer );
			// Only a ProxyAuthenticationRequiredException in the first error triggers a retry. The
			// retry clears the errors and resends once with buffering, so the request can be
			// replayed after the proxy challenge.
			if (errors != null && errors.Count > 0
				&& (((FileTransferExceptionContainer)this.errors[0]).Exception is ProxyAuthenticationRequiredException) 
			) {
				if( proxy != null && proxy.Address != null ) {
					maybeDigestAuthProxys[proxy.Address] = true;
				}
				this.Init();
				this.UploadPartSub(startBytes, endBytes, true);
			}
		}
		public void UploadPartSub(long startBytes, long endBytes, bool useBuffer)
		{
			FileStream srcStream = null;
			HttpWebRequest req = null;
			HttpWebResponse res = null;
			Stream stream = null;

			try {
				if (!File.Exists(TrimGuardUtils.GuardPath(localPath)) ) {
					throw new FileNotFoundException();
				}
				
				req = (HttpWebRequest)HttpWebRequest.Create(WebDAVConnection.URLEncode(serverPath));
				req.PreAuthenticate = true;
				req.KeepAlive = true;

				if (this.disableSSO){
					req.Credentials = myCredentialCache;
				}
				else{
					req.Credentials = CredentialCache.DefaultCredentials;
					if (myCredentialCache.UserName != "" || myCredentialCache.Password != ""){
						req.Credentials = myCredentialCache;
						req.Headers.Add("X-NG-Authorization", "Basic");
					}
					else{
						req.UnsafeAuthenticatedConnectionSharing = true;
					}
				}
				
				req.Method="PUT";
				req.Headers.Add("Translate", "f" );
				if (!String.IsNullOrEmpty(lang)) {
					req.Headers.Add("Accept-Language", this.lang);
				}

				req.CookieContainer = new CookieContainer();
				if (this.cookie != null) {
					req.CookieContainer.Add( cookie );
				}
				req.ProtocolVersion = this.httpVersion;

				// Get upload file's size.
				FileInfo fi = new FileInfo(TrimGuardUtils.GuardPath(localPath));
				long length = fi.Length;

				srcStream = new FileStream(TrimGuardUtils.GuardPath(localPath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				// The whole source file is locked while it is read, so other processes cannot
				// write it mid-upload.
				// Mono takes this lock as a write lock, which a read-only handle cannot hold
				// ("Lock violation"), so there the file is read unlocked.
				if (Type.GetType("Mono.Runtime") == null) {
					srcStream.Lock(0, srcStream.Length);
				}

				AESEncryptStream aesStream = null;
				if (encryptKey != null && srcStream.Length > 0) {
					aesStream = new AESEncryptStream(srcStream, srcStream.Length, encryptKey);
					// Encryption pads to a 16-byte boundary and always adds at least one byte. A
					// 1000-byte file grows to 1008, and a 1024-byte file grows to 1040. The end
					// offset moves by the same padding only when the range reaches the last byte.
					if(endBytes < 0 || endBytes == srcStream.Length - 1) {
						length += 16 - (length % 16);
						if (endBytes >= 0) {
							endBytes += 16 - (fi.Length % 16);
						}
					}
				}

				/// Set content length of uploading file.
				req.ContentLength = length;

				// Append Content-Range header.
				if( startBytes>0 || endBytes>=0 ) {
						// For example, start 200 and end 399 give "bytes 200-399/1008" with a
						// Content-Length of 200.
						if (endBytes >=0 ) {
						req.Headers.Add("Content-Range", "bytes "+ startBytes +"-" + endBytes + "/" + length );
						req.ContentLength = endBytes - startBytes + 1;
					}
					else{
						req.Headers.Add("Content-Range", "bytes " + startBytes + "-" + (length-1) + "/" + length );
						req.ContentLength = length-startBytes;
					}
				}
				else {
					// Append Content-Range header for the whole file if role is ProSelf.
					if(isProself) {
						// For ProSelf, even a whole-file PUT carries an explicit full
						// Content-Range.
						req.Headers.Add("Content-Range", "bytes 0-"+(length-1)+"/"+length );
					}
					
					/// Set content length of uploading file.
					req.ContentLength = length;
				}

				// Append X-NG-* header if role is ProSelf. This information is stored
				// as file property on WebDAV server instead of file's timestamp.
				if(isProself) {
					req.Headers.Add("X-NG-CreationDate", fi.CreationTimeUtc.ToString("r") );
					req.Headers.Add("X-NG-LastModified", fi.LastWriteTimeUtc.ToString("r") );

					// Append X-NG-ENABLE-RESUME header for enable resume mode.
					if(enableResume && aesStream == null) {
						// Resume is requested only without encryption.
						req.Headers.Add("X-NG-ENABLE-RESUME", "");
					}
				}

				// Append Authorization header to HTTP request header information.
				if(myCredentialCache.UserName != null && myCredentialCache.UserName != "") {
					string userPass = myCredentialCache.UserName +":"+ myCredentialCache.Password;    
					string basic = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(userPass));
					req.Headers.Add("Authorization", "Basic " + basic );
				}

				// Certificate
					if (policy.ClientCertificate != null)
						req.ClientCertificates.Add( policy.ClientCertificate);

				req.UserAgent = WebDAVConnection.UserAgent;


				// Proxy
				req.Proxy = proxy;


				// Proxy Authenticate.
				if( proxy.Credentials != null && ((NetworkCredential)proxy.Credentials).UserName != "" ) {
					string userPass =((NetworkCredential)proxy.Credentials).UserName
						+ ":" + ((NetworkCredential)proxy.Credentials).Password;
				    
					string basic = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(userPass));
					req.Headers.Add("Proxy-Authorization", "Basic " + basic );
				}
				
				if (this.lockToken != null) {
					// The lock token goes in a WebDAV If header tagged with the resource URI, so a
					// locked file can be overwritten by its lock holder.
					req.Headers.Add("If", "<" + WebDAVConnection.URLEncode(serverPath) + "> (<" + this.lockToken + ">)" );
				}

				// Set time out for uploading request. -1 means infinity limit.
					req.Timeout = -1;

				// Write log for uploading request packet.
				log.WriteLog( req );

				// Without buffering the body streams straight to the socket and cannot be resent
				// after an authentication challenge. This is why the 407 retry turns buffering on.
				req.AllowWriteStreamBuffering = useBuffer;
				
				// Get request stream for uploading file stream.
				stream = req.GetRequestStream();

				// Uploading file
				int bufsize = 65536;
				// Debug flag 0 shrinks the buffer to 1414 bytes.
				if (WebDAVConnection.DebugFlag[0]) {
					bufsize = 1414;
				}
				byte[] buf = new Byte[bufsize];
				int readSize = 0;
				int loop = 0;
				long rest = -1;
				// rest stays -1, meaning no limit, when endBytes is negative. With a limit, only
				// endBytes - startBytes + 1 bytes are written.
				if (endBytes >= 0) {
					rest = endBytes-startBytes+1;
				}


				/// Move seek pointer for spesified buffer.
				sentbyte = 0;
				if( startBytes > 0 ) {
					// The stream has just been opened at offset 0, so seeking from Current lands
					// at startBytes. The encrypt stream instead reads and drops the cipher before
					// startBytes, so the part's first block is chained to the one before it.
					sentbyte += startBytes;
					if (aesStream != null) {
						long skip = startBytes;
						while (skip > 0 && (readSize = aesStream.Read(buf, 0, (int)Math.Min(buf.Length, skip))) > 0) {
							skip -= readSize;
						}
					}
					else {
						srcStream.Seek(startBytes, SeekOrigin.Current);
					}
				} 

				/// Upload a file.
				// sentbyte: This value indicates bytes of already sent data.
				// cancel: This flag indicates whether the file sending operation is cancelled or not.
				do {
					if (aesStream != null) {
						readSize = aesStream.Read(buf, 0, buf.Length);
					}
					else{
						readSize = srcStream.Read(buf,0, buf.Length);
					}

					if(readSize==0) {
						break;
					}

					if (rest < 0)
					{
						stream.Write(buf,0,readSize); // Write buffering
					}
					else
					{
						// The last buffer is cut to the bytes left in the range so the body
						// matches Content-Length.
						if(rest < readSize){
							stream.Write(buf,0,(int)rest);
							break;
						}
						else{
							stream.Write(buf,0,readSize); // Write buffering
						}
					}
					
					sentbyte += readSize;
					rest -= readSize;

					if (loop>16) {
						loop = 0;
					}
					loop++;
				} while (!cancel && readSize > 0);
				srcStream.Close();
				srcStream = null;

				// Close file stream and request stream.
				stream.Close();
				stream = null;

				// The response is read only after the request stream is closed. This is where
				// server status errors surface.
				res = (HttpWebResponse) req.GetResponse();
				res.Close();
				log.WriteLog( res );
			}
			catch(Exception e)
			{
				if(errors==null) {
					errors = new ArrayList();
				}

				if(e is System.Net.WebException) {
					System.Net.WebException exception =(System.Net.WebException)e;

					System.Net.WebExceptionStatus status =
						((System.Net.WebException)exception).Status;

					// WebExceptions are turned into specific types. Network send and receive
					// failures, and statuses not listed here, keep the original WebException.
					switch(status) {

                        // Network issue.
						case System.Net.WebExceptionStatus.ReceiveFailure:
						case System.Net.WebExceptionStatus.SendFailure:
						case System.Net.WebExceptionStatus.PipelineFailure:
							break;

						// Can't resolv destination host.
						case System.Net.WebExceptionStatus.NameResolutionFailure:
							e = new NameResolutionFailureException();
							break;

						// Maybe, destination host is icorrect.
						case System.Net.WebExceptionStatus.ConnectFailure:
							e = new ConnectFailureException();
							break;

						// Connection is aborted.
						case System.Net.WebExceptionStatus.KeepAliveFailure:
							e = new KeepAliveFailureException();
							break;

						// Connection is closed.
						case System.Net.WebExceptionStatus.ConnectionClosed:
							e = new ConnectionClosedException();
							break;

						// Error is not network error.
						// Status code on ProSelf WebDAV server is not 200 OK.
						case System.Net.WebExceptionStatus.ProtocolError:
					    
							if(exception.Response!=null) {
								switch(((HttpWebResponse)exception.Response).StatusCode) {
									case HttpStatusCode.Forbidden: {
										string xRefusal = exception.Response.Headers.Get("X-NG-REFUSAL-EXTENSION");
										if (String.IsNullOrEmpty(xRefusal)) {
											e = new PutException(localPath, ResourceMessage.GetMessage(typeof(UploadThread), 2), e);
										}
										else {
											e = new PutException(localPath, String.Format(ResourceMessage.GetMessage(typeof(UploadThread), 4), xRefusal), e);
										}
										break;
									}
									case (HttpStatusCode)WebDAVConnection.WebDAVStatusCode.Locked: {
										e = new PutException(localPath, ResourceMessage.GetMessage(typeof(UploadThread), 1), e);
										break;
									}
									case HttpStatusCode.ProxyAuthenticationRequired: {
										e = new ProxyAuthenticationRequiredException();
										break;
									}
									case HttpStatusCode.Conflict: {
										e = new PutException(localPath, ResourceMessage.GetMessage(typeof(UploadThread), 3), e);
										break;
									}
									case HttpStatusCode.UnsupportedMediaType: {
										string xMsg = exception.Response.Headers.Get("X-NG-MESSAGE");
										if (String.IsNullOrEmpty(xMsg)) {
											e = new VirusFoundException();
										}
										else {
											e = new VirusFoundException(WebDAVConnection.URLDecode(xMsg));
										}
										break;
									}
									case HttpStatusCode.InternalServerError: {
										e = new InternalServerErrorException(e);
										break;
									}
									case HttpStatusCode.ServiceUnavailable: {
										e = new ServiceUnavailableException(e);
										break;
									}
									case (HttpStatusCode)WebDAVConnection.WebDAVStatusCode.InsufficientStorage: {
										e = new InsufficientStorageException();
										break;
									}
								}
							}
							break;
					  
						// Request canceled or connection time out.
						case System.Net.WebExceptionStatus.RequestCanceled:
						case System.Net.WebExceptionStatus.Timeout:
							e = new ConnectionTimeOutException();
							break;
					}
				}
				errors.Add( new FileTransferExceptionContainer(this.localPath, this.serverPath, e) );
				// Write log file.
				log.WriteLog(e);
			}
			finally{
				// Cleanup errors are swallowed so they cannot replace the error already recorded.
				if(res!=null) {
					try{
						res.Close();
					}
					catch(Exception e){
					}
				}
				if(srcStream!=null) {
					try {
						srcStream.Close();
					}
					catch(Exception e)
					{}
				}
				if(stream!=null) {
					try {
						stream.Close();
					}
					catch(Exception e) {}
				}
			}

		}
	}
}
