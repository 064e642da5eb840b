using System.Runtime.InteropServices;
namespace ElriBex.Common.TaskSchedulers
{
   /// <summary>
   /// The native TRIGGER_TYPE_UNION: every member starts at offset 0, 8 bytes in all.
   /// </summary>
   [StructLayout( LayoutKind.Explicit, Size = 8 )]
   internal struct TriggerTypeUnion
   {
      [FieldOffset( 0 )] public DailyTrigger Daily;
      [FieldOffset( 0 )] public WeeklyTrigger Weekly;
      [FieldOffset( 0 )] public MonthlyDateTrigger MonthlyDate;
      [FieldOffset( 0 )] public MonthlyDayOfWeekTrigger MonthlyDayOfWeek;
   }
}
