/*
 * Tests the managed task trigger that marshals to the native 48-byte trigger structure. It covers
 * setting each trigger kind and reading it back, the day bitmask of monthly-date triggers, and the
 * field offsets after StructureToPtr. The trigger holds one kind at a time, so each SetAs call
 * replaces the previous kind and only the matching GetAs accessor works.
 */
using System;
using System.Runtime.InteropServices;
using ElriBex.Common.TaskSchedulers;
using Xunit;

namespace ElriBex.Tests.Common
{
    public class TaskTriggerTests
    {
        [Fact]
        public void EachTriggerKindIsSetAndReadBack()
        {
            TaskTrigger trigger = new TaskTrigger(new DateTime(2026, 3, 4, 5, 6, 7));
            // The constructor keeps the start time only to the minute, so the 7 seconds are
            // dropped.
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 0), trigger.StartDateTime);

            trigger.SetAsOnce();
            Assert.Equal(TriggerType.Once, trigger.TriggerType);
            trigger.SetAsOnIdle();
            Assert.Equal(TriggerType.OnIdle, trigger.TriggerType);
            trigger.SetAsAtSystemStart();
            Assert.Equal(TriggerType.AtSystemStart, trigger.TriggerType);
            trigger.SetAsAtLogon();
            Assert.Equal(TriggerType.AtLogon, trigger.TriggerType);

            trigger.SetAsDaily(3);
            Assert.Equal(3, trigger.GetAsDaily().DaysInterval);

            trigger.SetAsWeekly(2, DaysOfWeek.Monday | DaysOfWeek.Friday);
            Assert.Equal(2, trigger.GetAsWeekly().WeeksInterval);
            Assert.Equal(DaysOfWeek.Monday | DaysOfWeek.Friday, trigger.GetAsWeekly().DaysOfWeek);

            trigger.SetAsMonthlyDate(Months.January | Months.December, new int[] { 1, 15, 31 });
            Assert.Equal(Months.January | Months.December, trigger.GetAsMonthlyDate().Months);

            trigger.SetAsMonthlyDayOfWeek(Months.June, WhichWeek.LastWeek, DaysOfWeek.Sunday);
            MonthlyDayOfWeekTrigger monthly = trigger.GetAsMonthlyDayOfWeek();
            Assert.Equal(Months.June, monthly.Months);
            Assert.Equal(WhichWeek.LastWeek, monthly.WhichWeek);
            Assert.Equal(DaysOfWeek.Sunday, monthly.DaysOfWeek);

            // The union holds only the current kind.
            Assert.Throws<InvalidOperationException>(() => trigger.GetAsDaily());
        }

        [Fact]
        public void MonthlyDateSetsOneBitPerDayFromBitZero()
        {
            MonthlyDateTrigger monthly = new MonthlyDateTrigger();
            monthly.SetDaysEnabled(new int[] { 1, 15, 31 }, true);
            // Day n sets bit n - 1: day 1 gives 1, day 15 gives 1 << 14 = 16384, and day 31 gives
            // 1 << 30.
            Assert.Equal(1 | 1 << 14 | 1 << 30, monthly.Days);
            monthly.SetDaysEnabled(new int[] { 15 }, false);
            Assert.Equal(1 | 1 << 30, monthly.Days);

            // An out-of-range day leaves the mask as it was.
            Assert.Throws<ArgumentOutOfRangeException>(() => monthly.SetDaysEnabled(new int[] { 2, 32 }, true));
            Assert.Throws<ArgumentOutOfRangeException>(() => monthly.SetDaysEnabled(new int[] { 0 }, true));
            Assert.Equal(1 | 1 << 30, monthly.Days);
        }

        [Fact]
        public void MarshalsAsTheNative48ByteTaskTrigger()
        {
            Assert.Equal(48, Marshal.SizeOf(typeof(TaskTrigger)));

            TaskTrigger trigger = new TaskTrigger(new DateTime(2026, 3, 4, 5, 6, 0));
            trigger.SetAsMonthlyDate(Months.March, new int[] { 2 });
            // The 48 bytes match the Marshal.SizeOf check above, and the block is freed in finally
            // even when an assertion fails.
            IntPtr native = Marshal.AllocHGlobal(48);
            try
            {
                Marshal.StructureToPtr(trigger, native, false);
                // Offsets from the start of the native structure are the size at 0, the begin year
                // at 4, the start hour at 16 and the 4-byte kind at 32. The kind's union starts at
                // 36, where a monthly date puts its 4-byte day mask and then its 2-byte month
                // mask.
                Assert.Equal(48, Marshal.ReadInt16(native, 0));        // cbTriggerSize
                Assert.Equal(2026, Marshal.ReadInt16(native, 4));      // wBeginYear
                Assert.Equal(5, Marshal.ReadInt16(native, 16));        // wStartHour
                Assert.Equal((int)TriggerType.MonthlyDate, Marshal.ReadInt32(native, 32)); // TriggerType
                // Day 2 sets bit 1, which gives the value 2.
                Assert.Equal(2, Marshal.ReadInt32(native, 36));        // MonthlyDate.rgfDays
                Assert.Equal((short)Months.March, Marshal.ReadInt16(native, 40)); // MonthlyDate.rgfMonths
            }
            finally
            {
                Marshal.FreeHGlobal(native);
            }
        }
    }
}
