/*
 * Mirrors a native trigger record field by field. Sequential layout with 2-byte packing lets Task
 * hand an instance directly to the trigger interface's SetTrigger and GetTrigger calls. Start date
 * and time, end date, duration and interval are validated into 16- and 32-bit fields. One union
 * field holds the schedule details whose meaning depends on triggerType. Each SetAs method sets
 * the type and any union part it needs, and each GetAs method reads the union only when the type
 * matches. A new instance starts at the current time with triggerType at its zero value.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ElriBex.Common.TaskSchedulers.Interop;

namespace ElriBex.Common.TaskSchedulers 
{
	/// 
	/// スケジューラ タスク アイテムのスケジュール定義情報を表します。
	/// 
	[StructLayout( LayoutKind.Sequential, Pack = 2 )]
	public sealed class TaskTrigger : ICloneable
	{
		/// 
		/// 現在の TaskTrigger 構造体のサイズ。
		/// 
		private static readonly short structSize;

		#region コンストラクタ・デストラクタ・初期化

		/// <summary>
		/// The static constructor runs before any instance is created, so the triggerSize
		/// initializer below already sees the measured size.
		/// </summary>
		static TaskTrigger()
		{
			// Marshal.SizeOf measures the unmanaged layout with Pack = 2, which differs from the
			// managed object size; this is the size the record reports about itself.
			structSize = (short)Marshal.SizeOf( typeof( TaskTrigger ) );
		}
      
		/// 
		/// 現在の日時にトリガが定義されている状態で初期化します。
		/// 
		public TaskTrigger() : this( DateTime.Now )
		{
		}
        
		/// <summary>
		/// The record begins with its own size. Field order here is the layout the native call
		/// reads, so reordering or adding fields changes what it sees.
		/// </summary>
		private short  triggerSize    = structSize;
		private short  reserved1;                   // must 0
      
		// trigger info
		private short  beginYear;
		private short  beginMonth;
		private short  beginDay;
		private short  endYear;
		private short  endMonth;
		private short  endDay;
      
		// repetition info
		private short  startHour;
		private short  startMinute;
		/// <summary>
		/// Both minute counts are stored as int but read back through uint, so their getters never
		/// yield a negative span.
		/// </summary>
		private int    minutesDuration;
		private int    minutesInterval;
		private TriggerFlags flags;

		private TriggerType triggerType;
		/// <summary>
		/// Holds the details for a daily, weekly, monthly-by-date or monthly-by-weekday schedule.
		/// These details are read only through the GetAs method that matches triggerType.
		/// </summary>
		private TriggerTypeUnion union;

		private short  reserved2;                   // must 0
      
		private short  randomMinutesInterval;
		#endregion

		#region コンストラクタ

		/// 
		/// 開始日時を指定してタスクトリガを初期化します。
		/// 
		/// 
		/// 開始日時。
		/// 
		/// (1601 年 1 月 1 日 0 時 0 分 0 秒より前）
		/// 
		public TaskTrigger( DateTime startDateTime )
		{
			// This goes through the property, so a year before 1601 throws here too; seconds and
			// smaller units are dropped.
			this.StartDateTime = startDateTime;
		}
		#endregion

		#region プロパティ
		/// 
		/// 開始日時を取得、または設定します。
		/// 
		/// 
		/// 開始日時。
		/// 
		/// 
		/// 設定しようとした Year フィールドの値が、
		/// FILETIME が対応していない日時
		/// （1601 年 1 月 1 日 0 時 0 分 0 秒より前）となる場合。
		/// 
		public DateTime StartDateTime
		{
			get
			{
				// Seconds are always 0 because only hour and minute are kept, so setting 10:15:45
				// reads back as 10:15:00.
				return new DateTime( this.beginYear, this.beginMonth, this.beginDay,
					this.startHour, this.startMinute, 0 );
			}
			set
			{	
				// Only the year is checked; 1601 is the lower limit the doc comment gives for
				// FILETIME.
				if( value.Year < 1601 )
				{
					throw new ArgumentOutOfRangeException( "value", value, 
						"1601 よりも小さい値が指定されました。" );
				}
				this.beginYear   = (short)value.Year;
				this.beginMonth  = (short)value.Month;
				this.beginDay    = (short)value.Day;
				this.startHour   = (short)value.Hour;
				this.startMinute = (short)value.Minute;
			}
		}

		/// 
		/// 終了日を取得、または設定します。
		/// 
		/// 
		/// 終了日。
		/// 
		/// 
		/// 設定しようとした Year フィールドの値が、
		/// FILETIME が対応していない日時
		/// （1601 年 1 月 1 日 0 時 0 分 0 秒より前）となる場合。
		/// 
		public DateTime EndDate
		{
			get
			{
				// No time of day is stored, so the result is midnight of the end date.
				return new DateTime( this.endYear, this.endMonth, this.endDay );
			}
			set
			{
				if( value.Year < 1601 )
				{
					throw new ArgumentOutOfRangeException( "value", value, 
						"1601 よりも小さい値が指定されました。" );
				}
				
				this.endYear  = (short)value.Year;
				this.endMonth = (short)value.Month;
				this.endDay   = (short)value.Day;
			}
		}

		/// 
		/// タスクの総実行時間を取得、または設定します。
		/// 
		/// 
		/// 0 分よりも小さい値、または 2147483647 分よりも大きい値を指定しました。
		public TimeSpan TaskDuration
		{ 
			get
			{
				// The uint cast reads the field unsigned. Setter values stay at or below
				// 2147483647 and are unchanged, but a field holding -1 from GetTrigger reads as
				// 4294967295 minutes.
				return TimeSpan.FromMinutes( (uint)this.minutesDuration );
			}
			set
			{
				// Fractions of a minute are truncated, so 2.9 minutes stores 2.
				long totalMinutes = (long)value.TotalMinutes;
				if( totalMinutes < 0 || totalMinutes > 2147483647)
				{
					throw new ArgumentOutOfRangeException( "value", value,
						"マイナスの値、または 2147483647 分よりも大きい値にはできません。" );
				}
				this.minutesDuration = (int)totalMinutes;
			}
		}

		/// 
		/// 繰り返し実行されていることを監視する間隔を取得、または設定します。
		/// 
		/// 
		/// 0 分よりも小さい値、あるいは 2147483647 分よりも大きい値を指定してこのメソッドを呼ぶと、
		/// 例外が発生します。
		/// 
		public TimeSpan WatchInterval
		{
			get
			{
				// This reads the field unsigned, as TaskDuration does.
				return TimeSpan.FromMinutes( (uint)this.minutesInterval );
			}
			set
			{
				long totalMinutes = (long)value.TotalMinutes;
				if( totalMinutes < 0 || totalMinutes > 2147483647 )
				{
					throw new ArgumentOutOfRangeException( "value", value,
						"マイナスの値、または 2147483647 分よりも大きい値にはできません。" );
				}
				this.minutesInterval = (int)totalMinutes;
			}
		}

		/// 
		/// トリガのオプションのフラグを取得、または設定します。
		/// 
		/// 不正なフラグの値を指定しました。
		/// 
		public TriggerFlags Flags
		{
			get
			{
				return this.flags;
			}
			set
			{
				// Any mix of the three low bits (0 through 7) is accepted; negative values or 8
				// and above throw.
				if( (int)value < 0 || (int)value > 7 )
				{
					throw new InvalidEnumArgumentException( "value", (int)value, typeof( TriggerFlags ) );
				}
				this.flags = value;
			}
		}
		#endregion

		#region メソッド（ワンタイム トリガ）
		
		
		/// 
		/// トリガのスケジュールを開始日時のみに定義します。
		/// 
		public void SetAsOnce()
		{
			// Only the type changes. The union keeps whatever an earlier SetAs call wrote, but no
			// GetAs method returns it for this type.
			this.triggerType = TriggerType.Once;
		}
		#endregion

		#region メソッド（アイドル トリガ）
		
		
		/// 
		/// トリガのスケジュールをアイドル状態の発生時に行うように定義します。
		/// 
		public void SetAsOnIdle()
		{
			this.triggerType = TriggerType.OnIdle;
		}
		#endregion

		#region メソッド（システム開始時トリガ）
		
		
		/// 
		/// トリガのスケジュールをシステムの起動時に行うように定義します。
		/// 
		public void SetAsAtSystemStart()
		{
			this.triggerType = TriggerType.AtSystemStart;
		}
		#endregion

		#region メソッド（ログオン時トリガ）
		
		
		/// 
		/// トリガのスケジュールをユーザがログオンしたときに行うように定義します。
		/// 
		public void SetAsAtLogon()
		{
			this.triggerType = TriggerType.AtLogon;
		}
		#endregion

		#region メソッド（デイリー トリガ）

		/// 
		/// デイリー トリガの設定を指定して、トリガのスケジュールを毎日行うように定義します。
		/// 
		/// デイリー トリガの設定。
		public void SetAsDaily( DailyTrigger daily )
		{
			// The union is written before the type, so GetAsDaily succeeds right after this call.
			this.union.Daily = daily;
			this.triggerType = TriggerType.Daily;
		}
      
		/// 
		/// 毎数日ごとに実行されるデイリー トリガを指定して、
		/// トリガのスケジュールを毎日行うように定義します。
		/// 
		/// 
		/// 毎数日ごとに実行するデイリー トリガ。
		/// </exception>
		public void SetAsDaily( int daysInterval )
		{
			// DailyTrigger's constructor throws for an interval outside 1 to 65535 before this
			// trigger changes.
			this.SetAsDaily( new DailyTrigger( daysInterval ) );
		}
      
		/// 
		/// トリガのスケジュールを 1 日ごとに実行することを定義します。
		/// 
		public void SetAsDaily()
		{
			// An interval of 1 means every day.
			this.SetAsDaily( new DailyTrigger( 1 ) );
		}
		#endregion

		#region メソッド（ウィークリー トリガ）

		/// 
		/// ウィークリー トリガの設定を指定して、トリガのスケジュールを毎週行うように定義します。
		/// 
		/// ウィークリー トリガの設定。
		public void SetAsWeekly( WeeklyTrigger weekly )
		{
			this.union.Weekly = weekly;
			this.triggerType = TriggerType.Weekly;
		}
      
		/// 
		/// 毎数週間ごとに指定した曜日に実行されるウィークリー トリガを指定して、
		/// トリガのスケジュールを毎週行うように定義します。
		/// 
		/// 毎数週間ごとに実行する。
		/// 実行する曜日。
		/// 
		/// weeksInterval に 0 以下、または 65535 より大きい値を指定してこのメソッドを呼ぶと、
		/// 例外が発生します。
		/// 
		/// 
		/// daysOfWeek に指定された実行日が指定されていない、または不正な値を指定しています。
		/// 
		public void SetAsWeekly( DaysOfWeek daysOfWeek )
		{
			// A week interval of 1 means every week on the given days.
			this.SetAsWeekly( new WeeklyTrigger( 1, daysOfWeek ) );
		}

		/// 
		/// 毎数週間ごとに指定した曜日に実行されるウィークリー トリガを指定して、
		/// トリガのスケジュールを毎週行うように定義します。
		/// 
		/// 毎数週間ごとに実行する。
		/// 実行する曜日。
		/// 
		/// weeksInterval に 0 以下、または 65535 より大きい値を指定してこのメソッドを呼ぶと、
		/// 例外が発生します。
		/// 
		/// 
		/// daysOfWeek に指定された実行日が指定されていない、または不正な値を指定しています。
		/// 
		public void SetAsWeekly( int weeksInterval, DaysOfWeek daysOfWeek )
		{
			this.SetAsWeekly( new WeeklyTrigger( weeksInterval, daysOfWeek ) );
		}
		#endregion

		#region メソッド（マンスリー（日付固定）トリガ）

		/// 
		/// マンスリー（日付固定）トリガの設定を指定して、
		/// トリガのスケジュールを毎月行うように定義します。
		/// 
		/// マンスリー（日付固定）トリガの設定。
		public void SetAsMonthlyDate( MonthlyDateTrigger monthly )
		{
			this.union.MonthlyDate = monthly;
			this.triggerType = TriggerType.MonthlyDate;
		}

		/// 
		/// 指定した月に指定した日に実行されるマンスリー（日付固定）トリガに指定して、
		/// トリガのスケジュールを毎月行うように定義します。
		/// 
		/// 実行する月。
		/// 実行する日にち配列（1 から 31 の値による配列）。
		/// 
		/// enabledDays に不正な値を指定しています。
		/// </exception>
		public void SetAsMonthlyDate( Months months, int[] enabledDays )
		{
			// Starting from default leaves every field zero except the months and the days listed
			// in enabledDays, which SetDaysEnabled turns on.
			MonthlyDateTrigger monthly = default( MonthlyDateTrigger );
			monthly.Months = months;
			monthly.SetDaysEnabled( enabledDays, true );
			SetAsMonthlyDate( monthly );
		}
      
		#endregion

		#region メソッド（マンスリー（第何曜日）トリガ）

		/// 
		/// マンスリー（第何曜日）トリガの設定を指定して、
		/// トリガのスケジュールを毎月行うように定義します。
		/// 
		/// マンスリー（第何曜日）トリガの設定。
		public void SetAsMonthlyDayOfWeek( MonthlyDayOfWeekTrigger monthly )
		{
			this.union.MonthlyDayOfWeek = monthly;
			this.triggerType = TriggerType.MonthlyDayOfWeek;
		}

		/// 
		/// 指定した月、第 n 曜日に実行されるマンスリー（第何曜日）トリガを指定して、
		/// トリガのスケジュールを毎月行うように定義します。
		/// 
		/// 実行する月。
		/// 第何週目に実行するか。
		/// 実行する曜日。
		/// 
		/// daysOfWeek に指定された実行日が指定されていない、
		/// または week に不正な値を指定しています。
		/// </exception>
		public void SetAsMonthlyDayOfWeek( Months months,
			WhichWeek whichWeek, DaysOfWeek daysOfWeek )
		{
			SetAsMonthlyDayOfWeek( new MonthlyDayOfWeekTrigger( months, whichWeek, daysOfWeek ) );
		}
		#endregion
      
		#region メソッド（各トリガを取得）

		/// 
		/// タスクが実行されるときのトリガを表す型を取得します。
		/// 
		/// 
		/// 以下に一致する TriggerType 値
		/// 
		/// 
		/// タスク定義の際は、ここをこのプロパティの値に従ってください。
		/// 
		public TriggerType TriggerType
		{
			get
			{
				return this.triggerType;
			}
		}

		/// 
		/// デイリー トリガの設定を返します。
		/// 
		/// デイリー トリガの設定。
		/// 
		public DailyTrigger GetAsDaily()
		{
			// The union's contents mean a DailyTrigger only when the type is Daily, so any other
			// type throws instead of returning them.
			if( this.TriggerType != TriggerType.Daily )
			{
				throw new InvalidOperationException(
					"現在のトリガタイプが TriggerType.Daily ではありません。" );
			}
			return this.union.Daily;
		}

		/// 
		/// ウィークリー トリガの設定を返します。
		/// 
		/// ウィークリー トリガの設定。
		/// 
		public WeeklyTrigger GetAsWeekly()
		{
			if( this.TriggerType != TriggerType.Weekly )
			{
				throw new InvalidOperationException(
					"現在のトリガタイプが TriggerType.Weekly ではありません。" );
			}
			return this.union.Weekly;
		}

		/// 
		/// マンスリー（日付固定）トリガの設定を返します。
		/// 
		/// タスクが実行されるときのトリガの種類が TriggerType.MonthlyDate と異なる。
		/// </exception>
		/// マンスリー（日付固定）トリガの設定。

		public MonthlyDateTrigger GetAsMonthlyDate()
		{
			if( this.TriggerType != TriggerType.MonthlyDate )
			{
				throw new InvalidOperationException(
					"現在のトリガタイプが TriggerType.MonthlyDate ではありません。" );
			}
			return this.union.MonthlyDate;
		}
		
		/// 
		/// マンスリー（第何曜日）トリガの設定を返します。
		/// 
		/// タスクが実行されるときのトリガの種類が TriggerType.MonthlyDayOfWeek と異なる。
		/// </exception>
		/// マンスリー（第何曜日）トリガの設定。
		public MonthlyDayOfWeekTrigger GetAsMonthlyDayOfWeek()
		{
			if( this.TriggerType != TriggerType.MonthlyDayOfWeek )
			{
				throw new InvalidOperationException(
					"現在のトリガタイプが TriggerType.MonthlyDayOfWeek ではありません。" );
			}
			return this.union.MonthlyDayOfWeek;
		}
		#endregion

		#region ICloneable インタフェースの実装

		/// <summary>
		/// Both Clone forms copy every field, the union included, into a new TaskTrigger.
		/// </summary>
		object ICloneable.Clone()
		{
			return this.MemberwiseClone();
		}
      
		/// 
		/// タスクトリガの浅いコピーを生成します。
		/// 
		/// 
		/// 生成された新しい TaskTrigger オブジェクト。
		/// 
		public TaskTrigger Clone()
		{
			return (TaskTrigger)this.MemberwiseClone();
		}
		#endregion
	}
}
