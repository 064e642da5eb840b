using System;

namespace ElriBex.Proself.Connection.Thread
{
	/// <summary>
	/// Container which has the path and exception information for downloading or deleting file.
	/// </summary>
	public class FileTransferExceptionContainer
	{
		/// <summary>
		/// Exception.
		/// </summary>
		private Exception e;

		/// <summary>
		/// Source path.
		/// </summary>
		private string srcpath;

		/// <summary>
		/// Destination path.
		/// </summary>
		private string dstpath;

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="srcpath">Source path(Uri).</param>
		/// <param name="dstpath">Destination path(Local path).</param>
		/// <param name="e">Exception.</param>
		public FileTransferExceptionContainer(string srcpath,
			string dstpath, Exception e)
		{
			// This pairs a failed transfer's two paths with its exception. Download stores the
			// server URI first, while UploadThread stores the local path first.
			this.srcpath = srcpath;
			this.dstpath = dstpath;
			this.e = e;
		}

		/// <summary>
		/// Source path(Uri).
		/// </summary>
		public string SrcPath{
			get{
				return this.srcpath;
			}
		}

		/// <summary>
		/// Destination path(Local path).
		/// </summary>
		public string DstPath{
			get{
				return this.dstpath;
			}
		}

		/// <summary>
		/// Exception.
		/// </summary>
		public Exception Exception{
			get{
				return e;
			}
		}

	}
}
