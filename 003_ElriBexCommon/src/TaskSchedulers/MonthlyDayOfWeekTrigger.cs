/*
 * A monthly trigger naming the week of the month, the weekdays and the months. Its fields are only
 * set by the constructor, which checks the week and weekday arguments.
 */
using System;
namespace ElriBex.Common.TaskSchedulers
{
   /// 
   /// タスクを毎月第何週かの曜日に実行するように指定した情報を表します。
   /// 
   public struct MonthlyDayOfWeekTrigger
   {
      private WhichWeek whichWeek;
      private DaysOfWeek daysOfWeek;
      private Months months;

      /// 
      /// 第何週目に実行するかを取得します。
      /// 
      public WhichWeek WhichWeek
      {
         get
         {
            return this.whichWeek;
         }
      }

      /// 
      /// 実行する曜日を取得します。
      /// 
      public DaysOfWeek DaysOfWeek
      {
         get
         {
            return this.daysOfWeek;
         }
      }

      /// 
      /// 実行する月を取得します。
      /// 
      public Months Months
      {
         get
         {
            return this.months;
         }
      }

      /// 
      /// 指定した月、週、曜日で初期化を行います。
      /// 
      public MonthlyDayOfWeekTrigger( Months months, WhichWeek whichWeek, DaysOfWeek daysOfWeek )
      {
         // Only values ordered from FirstWeek to LastWeek pass. Anything else throws before any
         // field is assigned.
         if( whichWeek < WhichWeek.FirstWeek || whichWeek > WhichWeek.LastWeek )
         {
            throw new ArgumentOutOfRangeException( "whichWeek", whichWeek,
               "第何週目に実行するかに不正な値が指定されました。" );
         }
         // This reuses the weekly check, so the weekday mask must lie between 1 and 127. Months is
         // stored without any check.
         WeeklyTrigger.CheckDaysOfWeek( "daysOfWeek", daysOfWeek );
         this.whichWeek = whichWeek;
         this.daysOfWeek = daysOfWeek;
         this.months = months;
      }
   }
}
