/*
 * A weekly trigger holding an interval in weeks and a weekday bit mask. Both are checked on
 * construction and on every set, but a default struct value skips these checks and holds zeros.
 */
using System;
namespace ElriBex.Common.TaskSchedulers
{
   /// 
   /// タスクを毎週実行するように指定した情報を表します。
   /// 
   public struct WeeklyTrigger
   {
      /// <summary>
      /// A short keeps the whole 1 to 65535 range by bit pattern. For example, 65535 is stored as
      /// -1 and read back as 65535 through the ushort cast in the getter.
      /// </summary>
      private short weeksInterval;
      private DaysOfWeek daysOfWeek;

      /// 
      /// 実行間隔の週数を取得又は設定します。
      /// 
      public int WeeksInterval
      {
         get
         {
            return (ushort)this.weeksInterval;
         }
         set
         {
            CheckWeeksInterval( "value", value );
            this.weeksInterval = (short)value;
         }
      }

      /// 
      /// 実行する曜日を取得又は設定します。
      /// 
      public DaysOfWeek DaysOfWeek
      {
         get
         {
            return this.daysOfWeek;
         }
         set
         {
            CheckDaysOfWeek( "value", value );
            this.daysOfWeek = value;
         }
      }

      /// 
      /// 指定した間隔の週数と曜日で初期化を行います。
      /// 
      public WeeklyTrigger( int weeksInterval, DaysOfWeek daysOfWeek )
      {
         CheckWeeksInterval( "weeksInterval", weeksInterval );
         CheckDaysOfWeek( "daysOfWeek", daysOfWeek );
         this.weeksInterval = (short)weeksInterval;
         this.daysOfWeek = daysOfWeek;
      }

      private static void CheckWeeksInterval( string name, int weeksInterval )
      {
         if( weeksInterval < 1 || weeksInterval > 65535 )
         {
            throw new ArgumentOutOfRangeException( name, weeksInterval,
               "1 よりも小さい値、または 65535 よりも大きい値が指定されました。" );
         }
      }

      /// <summary>
      /// This is internal so that MonthlyDayOfWeekTrigger can apply the same weekday rule.
      /// </summary>
      internal static void CheckDaysOfWeek( string name, DaysOfWeek daysOfWeek )
      {
         // Only 1 to 127, the seven low bits, pass. Zero, meaning no weekday, and any higher bit
         // are refused.
         if( (int)daysOfWeek < 1 || (int)daysOfWeek > 127 )
         {
            throw new ArgumentOutOfRangeException( name, daysOfWeek,
               "実行する曜日が指定されていない、または不正な値が指定されました。" );
         }
      }
   }
}
