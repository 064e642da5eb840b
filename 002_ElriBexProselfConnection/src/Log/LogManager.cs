/*
 * Builds text records of HTTP requests, responses and exceptions, writes each to a log4net logger
 * at Info level, and returns the same text to the caller. A null argument produces an empty string
 * and no log entry. The output flags, path, level and encoding are stored and returned by their
 * properties, but none of the WriteLog methods shown reads them. SetLogger replaces the logger
 * that every later write goes to.
 */
using System;
using System.Net;
using System.IO;
using System.Reflection;
using System.Text;

namespace ElriBex.Proself.Connection.Log
{
	/// <summary>
	/// Writes request, response and exception logs.
	/// </summary>
	public class LogManager
	{
		private bool outExceptionLog = true;
		public bool OutputExceptionLog{
			get{
				return outExceptionLog;
			}
			set{
				this.outExceptionLog = value;
			}
		}

		private bool outReqLog = true;
		/// <summary>
		/// Output request log.
		/// </summary>
		public bool OutputRequestLog{
			get{
				return outReqLog;
			}
			set{
				this.outReqLog = value;
			}
		}

		/// <summary>
		/// Output response log.
		/// </summary>
		private bool outResLog = false;
		public bool OutputResponseLog{
			get{
				return outResLog;
			}
			set{
				this.outResLog = value;
			}
		}

		private bool outConsole = true;
		public bool ConsoleOption{
			get{
				return outConsole;
			}
			set{
				this.outConsole = value;
			}
		}

		private bool outFile = false;
		public bool FileOption{
			get{
				return outFile;
			}
			set{
				this.outFile = value;
			}
		}

		/// <summary>
		/// The parameterless constructor replaces this desktop default, so only the constructor
		/// taking a file path keeps it.
		/// </summary>
		private string logPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\ProselfClientLog.txt";

		public string LogPath{
			get{
				// The "${temp}" placeholder is expanded on every read, while the stored value
				// keeps it; for example "${temp}client.log" reads back as the system temp folder
				// followed by "client.log".
				return this.logPath.Replace("${temp}",Path.GetTempPath());
			}
			set{
				this.logPath = value;
			}
		}

		private int level = 1;
		public int Level{
			get{
				return level;
			}
			set{
				this.level = value;
			}
		}

		private Encoding encode = Encoding.GetEncoding("shift-jis");
		public Encoding Encode{
			get{
				return this.encode;
			}
			set{
				this.encode = value;
			}
		}		

		/// <summary>
		/// The default logger is named after this class's simple name, found through reflection.
		/// </summary>
		private log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);

		public LogManager()
		{
			this.LogPath = "log.txt";
		}

		public LogManager(string filePath)
		{
		}

		public string WriteLog( HttpWebResponse res ) {

			if( res == null ) {
				return "";
			}

			string str = "";
			str += "\r\nResponce -------------------\r\n" ;	
			str += ((int)res.StatusCode) +" "+ res.StatusCode + "\r\n";
			for( int i = 0; i < res.Headers.Count; i ++ ){
				// Only a header whose key is exactly "Authorization" has its value replaced by a
				// fixed mask; every other response header is written as "Key: value".
				if( res.Headers.Keys[i] != "Authorization" ){ 
					str += res.Headers.Keys[i] + ": " + res.Headers.Get(i) + "\r\n";
				} else {
					str += res.Headers.Keys[i] + ": " + "XXXXXXXX" + "\r\n";
				}
			};

			str += "----------------------------";
			logger.Info(str);

			return str;
		}

		public string WriteLog( Exception ex ) {

			if( ex == null ) {
				return "";
			}

			string str = "";
			str += "\r\nException ------------------\r\n" ;	
			str += ex.Message + "\r\n";
			str += "\r\n";
			// Only one level of inner exception is included; deeper inner exceptions appear only
			// through the stack trace.
			if(ex.InnerException!=null) {
				str += ex.InnerException.Message + "\r\n";
				str += "\r\n";
			}
			str += ex.StackTrace + "\r\n";
			str += "----------------------------";
			logger.Info(str);
			return str;
		}

		public string WriteLog( HttpWebRequest req ) {

			if( req == null ) {
				return "";
			}

			string str = "";
			str += "\r\nRequest --------------------\r\n";
			str += "Date: "+DateTime.Now+"\r\n";    
			// The Host line shows the proxy URI chosen for the request's address rather than the
			// server host.
			str += "Host: "+req.Proxy.GetProxy(req.Address)+"\r\n";    
			str += "\r\n";	
			str += req.Method +" "+ req.RequestUri +"\r\n";
			for( int i = 0; i < req.Headers.Count; i ++ ){
				if( req.Headers.Keys[i] != "Authorization" && req.Headers.Keys[i] != "Proxy-Authorization" ){ 
					str += req.Headers.Keys[i] + ": " + req.Headers.Get(i) + "\r\n";
				} else {
					str += req.Headers.Keys[i] + ": " + "XXXXXXXX" + "\r\n";
				}
			};
			str += "----------------------------";
			logger.Info(str);

			return str;
		}

		public string WriteLog( string str ) {

			// A single trailing CRLF is dropped before logging, so "done\r\n" is logged as "done",
			// but the string is returned unchanged.
			if( str.EndsWith("\r\n") ) {
				logger.Info(str.Substring(0, str.Length-2));
			} else {
				logger.Info(str);
			}

			return str;
		}

		/// <summary>
		/// Indicates log4net logger name to specify in writing.
		/// </summary>
		/// <param name="loggerName">A logger name in log4net.Config</param>
		public void SetLogger(string loggerName) {
			// If no logger can be had under that name, this falls back to the logger named after
			// the class.
			try{
				logger = log4net.LogManager.GetLogger(loggerName);
			}
			catch(Exception e){
				logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);
			}
		}
	}
}
