/*
 * A monthly trigger that keeps its run days as a bit mask and its months as a Months value.
 * SetDaysEnabled switches bits on or off for a list of days.
 */
using System;
namespace ElriBex.Common.TaskSchedulers
{
   /// 
   /// タスクを毎月決まった日に実行するように指定した情報を表します。
   /// 
   public struct MonthlyDateTrigger
   {
      /// <summary>
      /// One bit per day, day 1 as bit 0.
      /// </summary>
      private int days;
      private Months months;

      /// 
      /// 実行する日のビットマスク（1 日がビット 0）を取得します。
      /// 
      public int Days
      {
         get
         {
            return this.days;
         }
      }

      /// 
      /// 実行する月を取得又は設定します。
      /// 
      public Months Months
      {
         get
         {
            return this.months;
         }
         set
         {
            this.months = value;
         }
      }

      /// 
      /// 指定した日にち（1 から 31）の実行を有効、または無効にします。
      /// 
      public void SetDaysEnabled( int[] days, bool enabled )
      {
         // Every day is checked before any bit changes, so one out-of-range entry leaves the mask
         // untouched.
         foreach( int day in days )
         {
            if( day < 1 || day > 31 )
            {
               throw new ArgumentOutOfRangeException( "days", day,
                  "1 よりも小さい値、または 31 よりも大きい値が指定されました。" );
            }
         }
         foreach( int day in days )
         {
            if( enabled )
            {
               // Day 3 sets bit 2, that is 1 << 2 = 4. Day 31 sets bit 30, which stays inside a
               // positive int.
               this.days |= 1 << ( day - 1 );
            }
            else
            {
               this.days &= ~( 1 << ( day - 1 ) );
            }
         }
      }
   }
}
