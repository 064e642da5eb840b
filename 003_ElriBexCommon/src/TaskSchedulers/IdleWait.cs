/*
 * Holds an idle time and a deadline, each in whole minutes from 0 through 65535. Each value can be
 * set as an int of minutes or as a TimeSpan. TimeSpan input is truncated toward zero to whole
 * minutes before the range check, and the TimeSpan getters rebuild the value from the stored
 * minutes. Task.IdleWait builds this struct from the two 16-bit values the task reports, read as
 * unsigned, and narrows both fields back to short when writing.
 */
using System;

namespace ElriBex.Common.TaskSchedulers
{
	/// 
	/// アイドル待機設定（アイドル時間とデッドライン）の取得、および設定を行います。
	/// 
	public struct IdleWait
	{
		#region メンバ

		/// <summary>
		/// Both fields count minutes; default(IdleWait) leaves them at 0, which is inside the
		/// allowed range.
		/// </summary>
		private int idleMinutes;
		private int deadlineMinutes;
		#endregion
        
		#region プロパティ
      
		/// 
		/// アイドル時間（分）を取得、または設定します。
		/// 
		/// 0 分よりも小さい値、または 65535 よりも大きい値を指定しました。
		public int IdleMinutes
		{
			get
			{
				return this.idleMinutes;
			}
			set
			{
				if( value < 0 || value > 65535 )
				{
					throw new ArgumentOutOfRangeException("value", value, "0 よりも小さい値、または 65535 よりも大きい値にすることはできません。" );
				}
				this.idleMinutes = value;
			}
		}


		/// 
		/// アイドル時間を取得、または設定します。
		/// 
		/// IdleMinutes から求めた TimeSpan を返します。
		/// 設定時は、分未満を切り捨てた値になります。
		/// 
		/// 負数、または 65535 分間を表す値よりも大きい値を指定しました。
		public TimeSpan IdleTime
		{
			get
			{
				return TimeSpan.FromMinutes( this.idleMinutes );
			}
			set
			{
				// The long cast drops the fraction, so 90.5 seconds (1.508 minutes) is stored as
				// 1. A small negative span such as -30 seconds truncates to 0 and passes the
				// check.
				long totalMinutes = (long)value.TotalMinutes;
				if( totalMinutes < 0 || totalMinutes > 65535 )
				{
					throw new ArgumentOutOfRangeException("value", value, "マイナスの値、または 65535 分間を表す値よりも大きい値にすることはできません。" );
				}
				this.idleMinutes = (int)totalMinutes;
			}
		}


		/// 
		/// デッドラインを取得、あるいは設定します。
		/// 
		/// 0 分よりも小さい値、または 65535 分よりも大きい値を指定しました。
		public int DeadlineMinutes
		{
			get
			{
				return this.deadlineMinutes;
			}
			set
			{
				if( value < 0 || value > 65535 )
				{
					throw new ArgumentOutOfRangeException("value", value, "0 よりも小さい値、または 65535 よりも大きい値にすることはできません。" );
				}
				this.deadlineMinutes = value;
			}
		}


		/// 
		/// デッドラインを取得、または設定します。
		/// 
		/// DeadlineMinutes から求めた TimeSpan を返します。
		/// 設定時は、分未満を切り捨てた値になります。
		/// 
		/// 負数、または 65535 分間を表す値よりも大きい値を指定しました。
		public TimeSpan DeadlineTime
		{
			get
			{
				return TimeSpan.FromMinutes( this.deadlineMinutes );
			}
			set
			{
				// The truncation matches IdleTime, so 65535 minutes 59 seconds becomes 65535 and
				// is accepted.
				long totalMinutes = (long)value.TotalMinutes;
				if( totalMinutes < 0 || totalMinutes > 65535 )
				{
					throw new ArgumentOutOfRangeException("value", value, "マイナスの値、または 65535 分間を表す値よりも大きい値にすることはできません。" );
				}
				this.deadlineMinutes = (int)totalMinutes;
			}
		}
		#endregion

		#region コンストラクタ
      
		/// 
		/// 指定した値でアイドル時間とデッドラインを初期化します。
		/// 
		/// idleMinutes または deadlineMinutes に 0 より小さい値、
		/// または 65535 よりも大きい値を指定しました。
		public IdleWait( int idleMinutes, int deadlineMinutes )
		{
			if( idleMinutes < 0 || idleMinutes > 65535 )
			{
				throw new ArgumentOutOfRangeException("idleMinutes", idleMinutes, "idleMinutes を 0 よりも小さい値、または 65535 よりも大きい値にすることはできません。");
			}
			if( deadlineMinutes < 0 || deadlineMinutes > 65535 )
			{
				throw new ArgumentOutOfRangeException("deadlineMinutes", deadlineMinutes, "deadlineMinutes を 0 よりも小さい値、または 65535 よりも大きい値にすることはできません。");
			}
			this.idleMinutes = idleMinutes;
			this.deadlineMinutes = deadlineMinutes;

		}


		/// 
		/// 指定した値でアイドル時間とデッドラインを初期化します。
		/// 
		/// idleTime または deadlineTime がマイナスの値、
		/// または 65535 分間を表す値よりも大きい値を指定しました。
		public IdleWait( TimeSpan idleTime, TimeSpan deadlineTime )
		{
			// Each span is truncated to whole minutes and checked separately; the idle check runs
			// first, so when both are out of range the exception names idleTime.
			long totalIdle = (long)idleTime.TotalMinutes;
			if( totalIdle < 0 || totalIdle > 65535 )
			{
				throw new ArgumentOutOfRangeException("idleTime", idleTime, "マイナスの値、または 65535 分間を表す値よりも大きい値にすることはできません。");
			}

			long totalDeadline = (long)deadlineTime.TotalMinutes;
			if( totalDeadline < 0 || totalDeadline > 65535 )
			{
				throw new ArgumentOutOfRangeException("deadlineTime", deadlineTime, "deadlineMinutes を 0 よりも小さい値、または 65535 よりも大きい値にすることはできません。");
			}

			this.idleMinutes = (int)totalIdle;
			this.deadlineMinutes = (int)totalDeadline;

		}
		#endregion
    }
}
