/*
 * Holds the day interval for a daily schedule in a 16-bit field, which TaskTrigger.SetAsDaily
 * stores in its union field. Both the property setter and the constructor reject anything outside
 * 1 to 65535 before storing.
 */
using System;
namespace ElriBex.Common.TaskSchedulers
{
   /// 
   /// タスクを毎日実行するように指定した情報を表します。
   /// 
   public struct DailyTrigger
   {
      /// 
      /// 実行間隔の日数を取得又は設定します。
      /// 
      /// 1 よりも小さい値、または 65535 よりも大きい値が指定しました。
      public int DaysInterval
      {
         get
         {
            // The ushort cast undoes the signed storage: 40000 is stored as -25536 and reads back
            // as 40000. A default(DailyTrigger) holds 0, which is returned as is even though the
            // setter would reject it.
            return (ushort)this.daysInterval;
         }
         set
         {
            if( value < 1 || value > 65535 )
            {
               throw new ArgumentOutOfRangeException( "value", value,
                  "1 よりも小さい値、または 65535 よりも大きい値が指定されました。" );
               
            }
            // Values above 32767 are stored as negative shorts; DaysInterval reads them back unsigned.
            this.daysInterval = (short)value;
         }
      }
      private short daysInterval;

      /// 
      /// 指定した間隔の日数で初期化を行います。
      /// 
      /// 
      /// 実行する間隔の日数。
      /// 1 よりも小さい値、または 65535 よりも大きい値が指定しました。
      public DailyTrigger( int daysInterval )
      {
         if( daysInterval < 1 || daysInterval > 65535 )
         {
            throw new ArgumentOutOfRangeException( "daysInterval", daysInterval,
               "1 よりも小さい値、または 65535 よりも大きい値が指定されました。" );
         }
         // This is the same narrowing as the setter, and the range check above keeps it from
         // losing bits.
         this.daysInterval = (short)daysInterval;
      }
   }
}
