using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ElriBex.Common.TaskSchedulers.Interop;
using ElriBex.Common.TaskSchedulers.Unmanaged;
using ElriBex.Common.TaskSchedulers.Unmanaged.ComHelpers;


namespace ElriBex.Common.TaskSchedulers
{
	/// 
	/// スケジューラ タスク アイテムを表します。
	/// 
	public sealed class Task : ComInterfaceWrapper
	{
		#region コンストラクタ・デストラクタ・初期化


		/// <summary>
		/// Internal, so a Task is obtained only from TaskScheduler.GetTask or CreateTask.
		/// </summary>
		internal Task( ITask iTask )
			: base( iTask )
		{
		}

		#endregion

		#region プロパティ

		private ITask ITask
		{
			get
			{
				return (ITask)this.Instance;
			}
		}
		#endregion

		#region 実行プログラム

		/// 
		/// 実行プログラムのフルパスを取得、または設定します。
		/// 
		public string ApplicationPath
		{
			get
			{
				IntPtr pName;
				// The returned string is CoTaskMem-allocated; disposing the wrapper after reading
				// releases it.
				CheckHR( this.ITask.GetApplicationName( out pName ) );
				using( CoTaskMem name = pName )
				{
					return name.ReadString( CharSet.Unicode );
				}
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}
				CheckHR( this.ITask.SetApplicationName( value ) );
			}
		}

		/// 
		/// 実行プログラムのコマンドライン引数を取得、または設定します。
		/// 
		public string Parameters
		{
			get
			{
				IntPtr pParam;
				CheckHR( this.ITask.GetParameters( out pParam ) );
				using( CoTaskMem param = pParam )
				{
					return param.ReadString( CharSet.Unicode );
				}
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}
				CheckHR( this.ITask.SetParameters( value ) );
			}
		}

		/// 
		/// 実行プログラムの作業用ディレクトリを取得、または設定します。
		/// 
		public string WorkingDirectory
		{
			get
			{
                // 呼び出し時に指定した文字列と、取得時の文字列が一致しないため、ディレクトリ情報型で一旦初期化する
                IntPtr pDir;
                CheckHR(this.ITask.GetWorkingDirectory(out pDir));
                using (CoTaskMem dir = pDir)
                {
                    // DirectoryInfo.FullName normalizes the stored path, so the value read back
                    // can differ in form from the value that was set. An unset directory stays empty.
                    string path = dir.ReadString(CharSet.Unicode);
                    return path.Length == 0 ? path : new DirectoryInfo(path).FullName;
                }

			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}
				CheckHR( this.ITask.SetWorkingDirectory( value ) );
			}
		}
		#endregion

		#region 優先度

		/// 
		/// プロセス優先度を取得、または設定します。
		/// 
		/// AboveNormal または BelowNormal に設定しようとしました。
		public ProcessPriorityClass Priority
		{
			get
			{
				ProcessPriorityClass priority;
				CheckHR( this.ITask.GetPriority( out priority ) );
				return priority;
			}
			set
			{
				if( !Enum.IsDefined( typeof( ProcessPriorityClass ), value ) )
				{
					throw new InvalidEnumArgumentException(
						"value", (int)value, typeof( ProcessPriorityClass ) );
				}
				// Both values pass the IsDefined check above but are still rejected here.
				if( value == ProcessPriorityClass.AboveNormal ||
					value == ProcessPriorityClass.BelowNormal )
				{
					throw new ArgumentOutOfRangeException( "value", value, 
						"値を AboveNormal または BelowNormal に設定することはできません。" );
				}
				CheckHR( this.ITask.SetPriority( value ) );
			}
		}
		#endregion

		#region 実行時間

		/// 
		/// 実行時間を制限する、制限に達したら処理を中断させる時間を取得、あるいは設定します。
		/// 
		/// 0 ミリ秒よりも小さい値に設定しようとしました。
		/// また、4294967295 ミリ秒以上に設定しようとしました。
		public TimeSpan MaxRunTime
		{
			get
			{
				int interval;
				CheckHR( this.ITask.GetMaxRunTime( out interval ) );
				// -1 is passed through as a one-tick negative TimeSpan rather than converted to
				// milliseconds.
				if( interval == -1 )
				{
					return new TimeSpan( -1 );
				}
				// The cast to uint reads stored values above int.MaxValue as large positive
				// milliseconds instead of negative ones.
				return TimeSpan.FromMilliseconds( (uint)interval );
			}
			set
			{
				// Any negative TimeSpan is written as -1, so a later get returns a one-tick
				// negative TimeSpan, not the value that was set.
				if( value < TimeSpan.Zero )
				{
					CheckHR( this.ITask.SetMaxRunTime( -1 ) );
					return;
				}
				long incMilliseconds = (long)value.TotalMilliseconds;
				// Values at or above 4294967295 ms, about 49 days 17 hours, are rejected;
				// 4294967294 is the largest accepted.
				if( incMilliseconds >= 4294967295 ) /* (long) UINT32_MAX == 4294967295 */
				{
					throw new ArgumentOutOfRangeException( "value",
						value, "4294967295 ミリ秒（およそ 49 日 17 時間 2 分 47 秒) 以上に設定することはできません。" );
				}
				// Values above int.MaxValue wrap to a negative int here, keeping the same 32-bit
				// pattern that the getter reads back through its uint cast.
				CheckHR( this.ITask.SetMaxRunTime( (int)incMilliseconds ) );
			}
		}
		#endregion

		#region トリガの管理

		/// 
		/// 現在のタスクアイテムに指定したトリガを作成（登録）します。
		/// 
		/// 新しく登録されたトリガのインデックスが返ります。
		/// デフォルトのトリガが登録されている場合は、その分を減じて計算してください。
		/// DeleteTrigger などを呼ぶとインデックスがずれることにも注意してください。
		/// 
		/// trigger が null です。
		public int CreateTrigger( TaskTrigger trigger )
		{
			if( trigger == null )
			{
				throw new ArgumentNullException( "trigger", "trigger を null にすることはできません。" );
			}

			short newIndex;
			ITaskTrigger iTrigger;
			// The trigger slot is created before SetTrigger; if SetTrigger fails, the slot stays
			// on the task with its initial settings.
			CheckHR( this.ITask.CreateTrigger( out newIndex, out iTrigger ) );
			try
			{
				CheckHR( iTrigger.SetTrigger( trigger ) );
			}
			finally
			{
				if( iTrigger != null )
				{
					// The trigger's COM reference is released on success and on failure.
					Marshal.ReleaseComObject( iTrigger );
				}
			}
			// Indices shift after DeleteTrigger, so this value is valid only until triggers are
			// next removed.
			return newIndex;
		}

		/// 
		/// 現在のタスクアイテムが持つ指定したトリガを削除します。
		/// 
		/// 削除するトリガのインデックス。
		/// 
		/// index に 0 以下の値、または現在のタスクアイテムが持つトリガの数以上の値を
		/// 指定してこのメソッドを呼ぶと、例外が発生します。
		/// 
		public void DeleteTrigger( int index )
		{
			// Valid range is 0 to TriggerCount-1; with no triggers, every index throws.
			if( index < 0 || index >= this.TriggerCount ) 
			{
				throw new ArgumentOutOfRangeException( "index", index,
					string.Format( "0 以下、または現在のタスクアイテムが持つトリガ数 ( {0} ) 以上は指定できません。", this.TriggerCount ) );
			}
			
			CheckHR( this.ITask.DeleteTrigger( (short)index ) );
		}

		/// 
		/// 現在のタスクアイテムが持つ指定したトリガを取得します。
		/// 
		/// 調べるトリガのインデックス。
		/// 
		/// index に 0 以下の値、または現在のタスクアイテムが持つトリガの数以上の値を
		/// 指定してこのメソッドを呼ぶと、例外が発生します。
		/// 
		public TaskTrigger GetTrigger( int index )
		{
			if( index < 0 || index >= this.TriggerCount )
			{
				throw new ArgumentOutOfRangeException( "index", index,
					string.Format( "0 以下、または現在のタスクアイテムが持つトリガ数 ( {0} ) 以上は指定できません。", this.TriggerCount ) );
			}

			ITaskTrigger iTrigger;
			CheckHR( ITask.GetTrigger( (short)index, out iTrigger ) );
			try
			{
				TaskTrigger trigger = new TaskTrigger();
				// The HRESULT of this call is not checked.
				iTrigger.GetTrigger( trigger );
				return trigger;
			}
			finally
			{
				if( iTrigger != null )
				{
					Marshal.ReleaseComObject( iTrigger );
				}
			}
		}
		#endregion

		#region トリガの変更

		/// 
		/// 現在のタスクアイテムが持つ指定したトリガの設定を置き換えます。
		/// 置き換える前に、古いトリガの設定を返します。
		/// 
		/// 置き換えるトリガのインデックス。
		/// 
		/// index に 0 以下、または現在のタスクアイテムが持つトリガの数以上の値を指定して
		/// 置き換えようとすると、例外が発生します。
		/// 
		/// trigger に null を指定して置き換えようとすると、例外が発生します。
		/// 
		public TaskTrigger ReplaceTrigger( int index, TaskTrigger trigger )
		{
			if( trigger == null )
			{
				throw new ArgumentNullException( "trigger", "trigger を null にすることはできません。" );
			}

			if( index < 0 || index >= this.TriggerCount )
			{
				throw new ArgumentOutOfRangeException( "index", index,
					string.Format( "0 以下、または現在のタスクアイテムが持つトリガ数 ( {0} ) 以上は指定できません。", this.TriggerCount ) );
			}

			ITaskTrigger iTrigger;
			CheckHR( ITask.GetTrigger( (short)index, out iTrigger ) );
			try
			{
				// The old settings are read before SetTrigger so they can be returned.
				TaskTrigger oldTrigger = new TaskTrigger();
				CheckHR( iTrigger.GetTrigger( oldTrigger ) );
				CheckHR( iTrigger.SetTrigger( trigger ) );
				return oldTrigger;
			}
			finally
			{
				if( iTrigger != null )
				{
					Marshal.ReleaseComObject( iTrigger );
				}
			}
		}

		/// 
		/// 現在のタスクアイテムが持つ指定したトリガを説明する文字列を取得します。
		/// 
		/// 調べるトリガのインデックス。
		/// 
		/// index に 0 以下の値、または現在のタスクアイテムが持つトリガの数以上の値を
		/// 指定してこのメソッドを呼ぶと、例外が発生します。
		/// 
		public string GetTriggerDescription( int index )
		{
			if( index < 0 || index >= this.TriggerCount )
			{
				throw new ArgumentOutOfRangeException( "index", index,
					string.Format( "0 以下、または現在のタスクアイテムが持つトリガ数 ( {0} ) 以上は指定できません。", this.TriggerCount ) );
			}

			IntPtr pDescription;
			CheckHR( this.ITask.GetTriggerString( (short)index, out pDescription ) );
			using( CoTaskMem description = pDescription )
			{
				return description.ReadString( CharSet.Unicode );
			}
		}

		#endregion
		#region トリガ列挙

		/// 
		/// 現在の構造体配列を現在のタスクアイテムが持つすべてのトリガの配列に置き換え、取
		/// 得します。
		/// 
		/// 
		/// 現在のタスクアイテムが持つトリガが存在しない場合は、空配列が返ります。
		/// 
		public TaskTrigger[] GetTriggers()
		{
			// Every index is re-validated inside GetTrigger, so each trigger costs a further
			// TriggerCount query.
			ushort count = (ushort)this.TriggerCount;
			TaskTrigger[] triggers = new TaskTrigger[count];
			for( short i = 0; i < count; i++ )
			{
				triggers[i] = this.GetTrigger( i );
			}
			return triggers;
		}
		#endregion

		#region トリガ数

		/// 
		/// 現在のタスクアイテムが持つトリガの数を取得します。
		/// 
		/// 
		/// 現在のタスクアイテムが持つトリガ数。
		/// 
		public int TriggerCount
		{
		   get
		   {
			   short count;
			   CheckHR( this.ITask.GetTriggerCount( out count ) );
			   return count;
		   }
		}
		#endregion

		#region 実行日時解析
		/// 
		/// Task.RunTimesMax の値です。
		/// 
		public static readonly int RunTimesMax = 1440; //24 時間内の分数

		/// 
		/// 指定した数までの、現在のタスクアイテムが次に実行される日時の配列を返します。
		/// 戻り値の配列に含まれる最初の要素は、必ず現在の日時（DateTime.Now）よりも後になります。
		/// 
		/// 解析対象、解析する最大数。
		/// 
		/// maxCount の値は 0 以下、または Task.RunTimesMax 以下の値である必要があります。
		/// それ以外の値を指定すると、例外が発生します。
		/// 
		/// 戻り値の配列の長さは、maxCount で指定した数が入っています。
		/// 解析できなかった要素、log パターンの要素などには、SYSTEMTIME 構造体の値に無
		/// 効データが入っていることを表す値（0）が収まっており、この場合、year フィー
		/// ルドの値は 1 になります。
		/// borderTime に指定した日時の値は含まれません。
		/// 現在のタスクアイテムの開始日時（StartTime）含めて解析するには、まず
		/// StartTime を使って解析し、続けて現在の日時を borderTime に指定して、解析し
		/// ます。
		/// month of the year の曜日指定が 31 日（or 周期）の次にきている場合は、正しく
		/// 動作しない可能性があります。
		/// 
		public DateTime[] GetRunTimes( int maxCount )
		{
			// The window runs from now with no end limit, so only maxCount bounds the result.
			return this.GetRunTimes( DateTime.Now, DateTime.MaxValue, maxCount );
		}

		/// 
		/// 指定した日時から、指定した日時までにある、現在のタスクアイテムが次に実行される
		/// 日時の配列を返します。
		/// 
		/// 解析対象の時刻。
		/// 
		/// endTime は、最大でも beginTime より 日後以前である必要があります。
		/// 戻り値の配列に含まれる最初の要素は、必ず現在の日時（DateTime.Now）よりも後
		/// になります。
		/// 一度の呼び出しで得られる結果は最大でも Task.RunTimesMax 個までに制限されます
		/// 。
		/// 
		/// 
		/// endTime に 1800 年 1 月 1 日 0 時 0 分 0 秒以前または 3001 年 12 月 31 日 23 時 59
		/// 分 59 秒以降の日時を指定してこのメソッドを呼んだ場合、動作が変わる可能性があ
		/// ります。
		/// 戻り値の配列の長さは、maxCount で指定した数にかかわらず 0、あるいは
		/// Task.RunTimesMax 以下です。
		/// 解析対象がないため、結果を 1 つも返さなかった場合、このメソッドは空配列を返し
		/// ます（maxCount で指定した数の SYSTEMTIME 構造体が収まっているバッファの先頭へ
		/// のポインタを返すわけではありません。）
		/// borderTime に指定した日時の値は含まれません。
		/// 現在のタスクアイテムの開始日時（StartTime）含めて解析するには、まず
		/// StartTime を使って解析し、続けて現在の日時を borderTime に指定して、解析し
		/// ます。
		/// 
		public DateTime[] GetRunTimes( DateTime endTime )
		{
			return GetRunTimes( DateTime.Now, endTime );
		}

		/// 
		/// 指定した期間に含まれる、現在のタスクアイテムが次に実行される日時の配列を返しま
		/// す。
		/// 
		/// 解析対象の時刻。
		/// 解析対象の時刻。
		/// 
		/// endTime は、最大でも beginTime より 日後以前である必要があります。
		/// 戻り値の配列に含まれる最初の要素は、必ず現在の日時（DateTime.Now）よりも後
		/// になります。
		/// endTime に 1800 年 1 月 1 日 0 時 0 分 0 秒以前または 3001 年 12 月 31 日 23 時 59
		/// 分 59 秒以降の日時を秒にさせて、このメソッドを呼んだ場合、動作に影響する可能性
		/// があります。
		/// 一度の呼び出しで得られる結果は最大でも Task.RunTimesMax 個までに制限されます。
		/// 
		/// 戻り値の配列の長さは、maxCount で指定した数にかかわらず 0、
		/// あるいは Task.RunTimesMax 以下です。
		/// 解析対象がないため、結果を 1 つも返さなかった場合、このメソッドは空配列を返し
		/// ます。

		/// 
		public DateTime[] GetRunTimes( DateTime beginTime, DateTime endTime )
		{
			return GetRunTimes( beginTime, endTime, RunTimesMax );
		}

		/// 
		/// 指定した期間に含まれる、現在のタスクアイテムが次に実行される日時の配列を返しま
		/// す。
		/// 
		/// 解析対象の時刻。
		/// 解析対象の時刻。
		/// 解析する最大数。
		/// 
		/// endTime は、最大でも beginTime より 日後以前である必要があります。
		/// maxCount の値は 0 以下、または Task.RunTimesMax 以下の値である必要があります。
		/// それ以外の値を指定すると、例外が発生します。
		/// 戻り値の配列に含まれる最初の要素は、必ず現在の日時（DateTime.Now）よりも後
		/// になります。
		/// endTime に 1800 年 1 月 1 日 0 時 0 分 0 秒以前または 3001 年 12 月 31 日 23 時 59
		/// 分 59 秒以降の日時を秒にさせて、このメソッドを呼んだ場合、動作に影響する可能性
		/// があります。
		/// 
		/// 戻り値の配列の長さは、maxCount で指定した数にかかわらず 0、
		/// あるいは Task.RunTimesMax 以下です。
		/// 解析対象がないため、結果を 1 つも返さなかった場合、このメソッドは空配列を返し
		/// ます。
		/// 
		/// maxCount は 0 以下または RunTimesMax より大きい値が指定されました。
		/// </exception>
		public DateTime[] GetRunTimes( DateTime beginTime, DateTime endTime, int maxCount )
		{
			// maxCount must be 1 to RunTimesMax (1440); 0 also throws.
			if( maxCount < 1 || maxCount > RunTimesMax )
			{
				throw new ArgumentOutOfRangeException( "maxCount", maxCount, "0 以下、または Task.RunTimesMax より大きい値を指定することはできません。" );
			}

			SystemTimeClass beginSystimeClass = new SystemTimeClass( beginTime );
			SystemTimeClass endSystimeClass = new SystemTimeClass( endTime );
			// fetchCount is in/out: the call overwrites it with the number of entries actually
			// returned.
			short fetchCount = (short)maxCount;
			
			IntPtr pRTimes;
			HResult hr = ITask.GetRunTimes( beginSystimeClass, endSystimeClass, ref fetchCount, out pRTimes );
			// S_FALSE, meaning fewer runs than requested, is treated like S_OK; any other code
			// throws through CheckHR.
			if( hr != HResult.Ok && hr != HResult.False )
			{
				CheckHR( hr );
				return new DateTime[0];
			}
			using( CoTaskMem rtimes = pRTimes )
			{
				ArrayList result = new ArrayList();
				// Entries are SYSTEMTIME structures packed back to back, so entry i sits at offset
				// size * i.
				int size = Marshal.SizeOf( typeof( SystemTimeClass ) );
				
				for( int i = 0; i < fetchCount; i++ )
				{					
					SystemTimeClass st =
						(SystemTimeClass)rtimes.ReadStructure( typeof( SystemTimeClass), size * i );
					// Invalid entries are skipped, so the result may be shorter than fetchCount.
					if( !( st.IsInvalid ) )
					{
						result.Add( st.ToDateTime() );
					}
				}
				
				return (System.DateTime[])( result.ToArray( typeof( DateTime ) ) );
			}
		}

		/// 
		/// 現在のタスクアイテムが次に実行される日時を取得します。
		/// 
		/// 
		/// 現在のタスクアイテムが次に実行される日時。
		/// 現在のタスクアイテムが実行されるスケジュールが組まれていない場合、
		/// DateTime.MinValue が戻ります。
		/// 
		public DateTime GetNextRunTime()
		{
			DateTime nextTime;
			if( !this.TryGetNextRunTime( out nextTime ) )
			{
				return DateTime.MinValue;
			}
			return nextTime;
		}
			
		/// 
		/// 現在のタスクアイテムが次に実行される日時を取得します。
		/// 
		/// 
		/// 現在のタスクアイテムが次に実行される日時。
		/// 現在のタスクアイテムが実行されるスケジュールが組まれていない場合、
		/// DateTime.MinValue が戻ります。
		/// 
		public bool TryGetNextRunTime( out DateTime result )
		{
			// The buffer is pre-filled with MinValue so that, if nothing is written, IsInvalid
			// reports that no run is scheduled.
			SystemTimeClass sys = SystemTimeClass.MinValue;
			CheckHR( this.ITask.GetNextRunTime( sys ) );
			if( sys.IsInvalid )
			{
				result = DateTime.MinValue;
				return false;
			}
			result = sys.ToDateTime();
			return true;
		}
		#endregion

		#region アイドル状態待機

		/// 
		/// 現在のタスクアイテムが実行されるときに、
		/// そのシステムがアイドル状態を待機する時間を取得、もしくは設定します。
		/// 
		public IdleWait IdleWait
		{
			get
			{
				short idleMinutes, deadlineMinutes;
				CheckHR( this.ITask.GetIdleWait( out idleMinutes, out deadlineMinutes ) );
				// ushort casts make stored values above 32767 read back as 32768 to 65535, not as
				// negatives.
				return new IdleWait( (ushort)idleMinutes, (ushort)deadlineMinutes );
			}
			set
			{
				// The short casts keep the low 16 bits, so 65535 is sent as -1 and read back as
				// 65535 by the getter.
				short newIdleMinutes = (short)value.IdleMinutes;
				short newDeadlineMinutes = (short)value.DeadlineMinutes;

				CheckHR( this.ITask.SetIdleWait( newIdleMinutes, newDeadlineMinutes ) );
			}

		}

		#endregion

		#region 各種操作

		/// 
		/// 現在のタスクアイテムを即座に実行します。
		/// 
		public void Run()
		{
			CheckHR( this.ITask.Run() );
		}

		/// 
		/// 現在のタスクアイテムの実行を中断します。
		/// 
		public void Terminate()
		{
			CheckHR( this.ITask.Terminate() );
		}

		/// 
		/// プロパティ ページ（プロパティ シート）を表示し、ユーザがタスクの情報を編集できる
		/// ようにします。
		/// 
		///プロパティ ページを持つダイアログボックスの親ウィンドウになる、
		/// オーナウィンドウのウィンドウ ハンドル。
		public void ShowPropertyPage( Form owner )
		{
			// With a null owner the property sheet opens with no parent window.
			IntPtr hwnd = owner == null ? IntPtr.Zero : owner.Handle;
			CheckHR( ITask.EditWorkItem( hwnd, 0 ) );
		}
		#endregion

		#region 直近の実行時刻取得

		/// 
		/// 現在のタスクアイテムが最近起動された時刻を取得します。
		/// 
		/// 
		/// プロセスが直近に起動された時刻。
		/// 現在のタスクアイテムが一度も実行されていないときには、
		/// DateTime.MinValue が戻ります。
		/// 
		public DateTime GetMostRecentRunTime()
		{
			DateTime recentTime;
			if( !this.TryGetMostRecentRunTime( out recentTime ) )
			{
				return DateTime.MinValue;
			}
			return recentTime;
		}

		/// 
		/// 現在のタスクアイテムが最近起動された時刻を取得します。
		/// 
		/// 
		/// プロセスが直近に起動された時刻。
		/// 現在のタスクアイテムが一度も実行されていないときには、
		/// DateTime.MinValue が戻ります。
		/// 
		public bool TryGetMostRecentRunTime( out DateTime result )
		{
			SystemTimeClass when = SystemTimeClass.MinValue;
			CheckHR( this.ITask.GetMostRecentRunTime( when ) );
			if( when.IsInvalid )
			{
				result = DateTime.MinValue;
				return false;
			}
			result = when.ToDateTime();
			return true;
		}

		/// 
		/// 現在のタスクアイテムが最近起動したかどうかを取得します。
		/// 
		/// 
		/// 現在のタスクアイテムが起動済みであるとき、true が戻ります。
		/// そうでないとき false が戻ります。
		/// 
		public bool HadRun()
		{
			SystemTimeClass when = SystemTimeClass.MinValue;
			CheckHR( this.ITask.GetMostRecentRunTime( when ) );
			// A task that has never run leaves the MinValue sentinel, which IsInvalid detects.
			return !( when.IsInvalid );
		}
		#endregion

		#region ステータス

		/// 
		/// 現在のタスクアイテムのステータスを調べます。
		/// 
		/// 
		/// 現在のタスクアイテムのステータスを表す TaskStatus の値が返ります。
		/// 
		public TaskStatus Status
		{
			get
			{
				TaskStatus status;
				CheckHR( this.ITask.GetStatus( out status ) );
				return status;
			}
		}
		#endregion

		#region 実行結果

		/// 
		/// 現在のタスクアイテムの最終実行結果を取得します。
		/// 
		/// 
		/// 
		/// 現在のタスクアイテムの最終実行結果を表す整数が返ります。
		/// 
		/// 現在のタスクアイテムがスケジュールされていない場合、
		/// この値は定義できないので 0 が戻ります。
		/// 
		public int GetExitCode()
		{
			// A task that has never run returns 0 without querying the exit code.
			if( !( this.HadRun() ) )
			{
				return 0;
			}
			int exitCode;
			CheckHR( this.ITask.GetExitCode( out exitCode ) );
			return exitCode;
		}
		#endregion

		#region コメント 関係

		/// 
		/// 現在の項目に付随するコメントを取得、設定します。
		/// 
		/// 
		/// 1024 文字以上のコメントを格納しようとしました。
		/// 
		public string Comment
		{
			get
			{
				IntPtr pComment;
				CheckHR( this.ITask.GetComment( out pComment ) );
				using( CoTaskMem comment = pComment )
				{
					return comment.ReadString( CharSet.Unicode );
				}
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException(
						"value", "コメントを null にすることはできません。" );
				}
				CheckHR( this.ITask.SetComment( value ) );
			}
		}

		/// 
		/// 現在の項目を作成した人を取得、設定します。
		/// 
		/// 
		/// 64 文字以上の文字を格納しようとしました。
		/// 
		public string Creator
		{
			get
			{
				IntPtr pCreator;
				CheckHR( this.ITask.GetCreator( out pCreator ) );
				using( CoTaskMem creator = pCreator )
				{
					return creator.ReadString( CharSet.Unicode );
				}
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException(
						"value", "Creator を null にすることはできません。" );
				}
				CheckHR( this.ITask.SetCreator( value ) );
			}
		}

		/// 
		/// 現在の項目に付随する任意データを取得、設定します。
		/// 
		/// 
		/// 直近に取得、または設定したデータの長さ（0 から 65535 の範囲）。
		/// 
		public byte[] OptionalData
		{
			get
			{
				IntPtr pData;
				short count;
				CheckHR( this.ITask.GetWorkItemData( out count, out pData ) );
				using( CoTaskMem data = pData )
				{
					// count is the length in bytes reported by the call, read as unsigned; the data
					// is copied out before the memory is freed.
					return data.ReadBytes( (ushort)count );
				}
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException();
				}
				// 65535 bytes is the largest length accepted; the short cast then stores it as -1,
				// which is the same 16-bit pattern.
				if( value.Length > 65535 )
				{
					throw new ArgumentException();
				}
				short count = (short)value.Length;
				CheckHR( this.ITask.SetWorkItemData( count, value ) );
			}
		}
		#endregion
      
		#region フラグ
		
		/// 
		/// 現在のタスクアイテムのフラグを取得、または設定します。
		/// 
		/// フラグの値が不正です。
		public TaskFlags Flags
		{
			get
			{
				TaskFlags flags;
				CheckHR( this.ITask.GetFlags( out flags ) );
				return flags;
			}
			set
			{
				// Accepts 0 to 16383, the range that fits in 14 bits; values outside it are
				// rejected before reaching COM.
				if( (int)value < 0 || (int)value > 16383 )
				{
					throw new InvalidEnumArgumentException( "value", (int)value, typeof(TaskFlags) );
				}
				CheckHR( this.ITask.SetFlags( value ) );
			}
		}
		#endregion

		#region アカウント 関係
		
		/// 
		/// 現在のタスクアイテムを実行するためのユーザアカウント名、
		/// および関連付けたパスワードを設定します。
		/// 
		/// 
		/// アカウント名。
		/// 独自の ABNF により、以下の書式で指定します。
		/// 
		///		EXPLICIT-USERNAME = [SERVER-NAME "\"] USER-NAME
		///		SERVER-NAME = (* 競合する名前がないすべての Unicode 文字列 *)
		///		USER-NAME = (* 競合する名前がないすべての Unicode 文字列 *)
		/// 
		/// 
		/// SERVER-NAME が . または空文字列の場合は、ローカルサーバを指します。
		/// 
		/// 
		/// null を指定した場合は、システムアカウントを使用します。
		/// 
		/// '": /\[]|&lt;&gt;+=;,?* のいずれかの文字が SERVER-NAME に含まれている場合は InvalidOperationException が発生します。
		/// 
		/// accountName と password の少なくとも一方が null です。
		/// accountName を空文字にするときは、password は null になっている必要があります。
		/// </exception>
		public void SetAccount( string accountName, string password )
		{
			if( accountName == null )
			{
				throw new ArgumentNullException( "accountName", "アカウント名を null にすることはできません。" );
			}
			// An empty account name requires a null password; accountName itself may never be
			// null.
			if( accountName == "" && password != null )
			{
				throw new ArgumentException( "accountName を空文字列にする場合、password は null でなければなりません。", "accountName" );
			}

			CheckHR( this.ITask.SetAccountInformation( accountName, password ) );
		}
		
		/// 
		/// このオブジェクトが指すタスクアイテムを実行するのに使用するアカウント名を
		/// 返します。
		/// 
		/// 
		/// アカウント名を表す文字列。SetAccount で設定した accountName の値と同じです。
		/// 
		public string GetAccount()
		{
			IntPtr pName;
			CheckHR( this.ITask.GetAccountInformation( out pName ) );
			using( CoTaskMem name = pName )
			{
				return name.ReadString( CharSet.Unicode );
			}
		}

		#endregion

		#region 保存

		/// 
		/// 現在のタスクアイテムの状態を変更（ファイルが存在する場合は上書き、そうでなけれ
		/// ば新規作成）して、現在の状態を保存します。
		/// 
		///
		/// 現在のアイテムオブジェクトは読み込み専用に設定されています。
		/// </exception>
		public void Save()
		{
			( (IPersistFile)this.ITask ).Save( null, true );
		}
		#endregion
	}
}
