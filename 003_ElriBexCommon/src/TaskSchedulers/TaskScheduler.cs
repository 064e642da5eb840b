/*
 * Wraps a scheduler COM object, created in the constructor, and exposes its work items by name.
 * GetTask and CreateTask pass the ITask interface id and wrap the returned pointer in a Task;
 * CreateTask saves the new item at once. Failing HRESULTs go to CheckHR except two handled here:
 * file-not-found in DeleteTask yields false, and file-exists in CreateTask yields IOException.
 * GetTaskNames pulls names from an enumerator one at a time.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

using ElriBex.Common.TaskSchedulers.Interop;
using ElriBex.Common.TaskSchedulers.Unmanaged;
using ElriBex.Common.TaskSchedulers.Unmanaged.ComHelpers;

namespace ElriBex.Common.TaskSchedulers
{
	/// 
	/// スケジューラを操作するための機能を提供します。
	/// 
	public sealed class TaskScheduler : ComInterfaceWrapper
	{
		#region コンストラクタ・デストラクタ・初期化
      
		/// 
		/// デフォルトコンストラクタです。
		/// 
		public TaskScheduler() : base( new TaskSchedulerClass() )
		{
		}
		#endregion

		#region プロパティ

		/// <summary>
		/// These ids are passed by ref to Activate and NewWorkItem below, so they are plain static
		/// fields; a readonly field could not be passed that way.
		/// </summary>
		private static Guid ITaskIid = typeof( ITask ).GUID;
		private static Guid CTaskClsid = typeof( TaskClass ).GUID;
		private ITaskScheduler ITaskScheduler
		{
			get
			{
				return (ITaskScheduler)this.Instance;
			}
		}
		#endregion

		#region 表示させる先のコンピュータ

		/// 
		/// このタスク スケジューラが現在表示しているコンピュータの名前を
		/// 取得、または設定します。
		/// 
		public string TargetComputer
		{
			get
			{
				IntPtr pComputerName;
				CheckHR( this.ITaskScheduler.GetTargetComputer( out pComputerName ) );
				using( CoTaskMem computerName = pComputerName )
				{
					return computerName.ReadString( CharSet.Unicode );
				}
			}
			set
			{
				CheckHR( this.ITaskScheduler.SetTargetComputer( value ) );
			}
		}
		#endregion

		#region 項目削除
      
		/// 
		/// このタスク スケジューラが管理している指定した名前のアイテムを削除します。
		/// 
		/// 削除に成功すると true を、対象のアイテムが存在しないために
		/// 削除に失敗すると false を返します。
		/// 
		/// 
		/// タスクアイテムの名前。＋の文字を含んでいた場合は例外を発生させます。
		/// \ / : * ? " \" &lt; &gt; | のいずれかの文字を含んでいた場合は、例外を発生させます。
		/// taskName が null です。
		/// 
		public bool DeleteTask( string taskName )
		{
			if( taskName == null )
			{
				throw new ArgumentNullException( "taskName", "taskName を null に指定することはできません。" );
			}

			// Only the not-found code turns into false; every other result, success included, goes
			// to CheckHR.
			HResult hresult = this.ITaskScheduler.Delete( taskName );
			if( hresult == HResult.CorFileNotFound ) 
			{
				return false;
			}
			this.CheckHR( hresult );
			return true;
		}
		#endregion
		#region タスク列挙
      
		/// 
		/// このタスク スケジューラが管理しているタスクアイテムの名前を配列によって列挙します。
		/// 
		/// この コンピュータで管理されているタスクアイテムの名前の配列。
		/// 
		public string[] GetTaskNames()
		{
			IEnumWorkItems IEnum;
			CheckHR( this.ITaskScheduler.Enum( out IEnum ) );
			using( new ComInterfaceWrapper( IEnum ) )
			{
				ArrayList list = new ArrayList();
				IntPtr pNames;
				HResult hr;
				// Next is asked for one item per call; Ok means a name came back, and any other
				// code ends the loop.
				while( ( hr = IEnum.Next( 1, out pNames, IntPtr.Zero )  ) == HResult.Ok )
				{
					using( CoTaskMem names = pNames )
					{
						// pNames points to an array of string pointers. Its first entry is read
						// and wrapped too, so the string is disposed before the array.
						using( CoTaskMem nPtr = (IntPtr)names.ReadStructure( typeof( IntPtr ) ) )
						{
							string n = nPtr.ReadString( CharSet.Unicode );
							Console.WriteLine( n );
							// The extension is stripped from each returned name, so a name such as
							// Daily.abc is listed as Daily.
							list.Add( Path.GetFileNameWithoutExtension( n ) );
						}
					}
				}
				if( hr != HResult.False ) // finished
				{
					// Any code other than Ok or False, the normal end marker, reaches CheckHR.
					CheckHR( hr );
				}

				return (string[])list.ToArray( typeof( string ) );
			}
		}
		#endregion

		#region タスク アイテム取得
	
		/// 
		/// 指定した名前のタスクアイテムを取得します。
		/// 
		/// 
		/// 管理しているタスクアイテムの名前。＋、= の文字を含んでいた場合は例外を発生させます。
		/// \ / : * ? " \" &lt; &gt; | のいずれかの文字を含んでいた場合は、例外を発生させます。
		/// taskName が null です。
		/// 
		/// 
		/// 指定した名前のタスクアイテム。
		/// 
		public Task GetTask( string taskName )
		{
			if( taskName == null )
			{
				throw new ArgumentNullException(
					"taskName", "タスクアイテムの名前を null にすることはできません。" );
			}
			ITask iTask;
			// Activate is asked for the ITask interface by the name the caller gives, with no
			// extension added here.
			CheckHR( this.ITaskScheduler.Activate( taskName, ref ITaskIid, out iTask ) );
			return new Task( iTask );
		}
		#endregion

		#region タスク アイテム作成

		/// 
		/// 指定した名前で新しいタスクアイテムを作成し、そのタスクアイテムを返します。
		/// 
		/// 
		/// 新しい Task の名前。
		/// 
		/// 管理しているタスクアイテムの名前。＋、= の文字を含んでいた場合は例外を発生させます。
		/// \ / : * ? " \" &lt; &gt; | のいずれかの文字を含んでいた場合は、例外を発生させます。
		/// taskName が null です。
		/// 同じ名前のファイルやタスクアイテムが既に存在しています。
		/// 
		/// 生成された新しい Task オブジェクト。
		/// 
		public Task CreateTask( string taskName )
		{
			if( taskName == null )
			{
				throw new ArgumentNullException(
					"taskName", "タスクアイテムの名前を null にすることはできません。" );
			}
			ITask newTask;
			HResult hr = this.ITaskScheduler.NewWorkItem( taskName, ref CTaskClsid, ref ITaskIid, out newTask );
			if( hr == HResult.Ok )
			{
				Task task = new Task( newTask );
				// The new item is saved right away, so it is persisted before any property is set;
				// later changes need another Save on the returned Task.
				task.Save();
				return task;
			}
			if( hr == HResult.FileExists )
			{
				throw new IOException( "同名のファイルが既に存在しています。" );
			}
			else
			{
				CheckHR( hr );
			}
			// This line is reached only when CheckHR returns for hr without throwing.
			return null;
		}
		#endregion
	}
}
