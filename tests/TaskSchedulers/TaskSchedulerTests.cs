/*
 * Exercises TaskScheduler and Task end to end. Each test creates a task under a unique name,
 * changes it, and deletes it before the scheduler is disposed. Settings and triggers are set on
 * one Task, saved, and then read through a fresh Task from GetTask, which checks the round trip
 * through the scheduler. Run-time queries check the dates each trigger kind produces. Run,
 * Terminate and the exit-code tests start real programs and poll Status until the task leaves
 * Running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ElriBex.Common.TaskSchedulers;
using Xunit;
using Task = ElriBex.Common.TaskSchedulers.Task;

namespace ElriBex.Tests.TaskSchedulers
{
    // Runs against stubs/native/ole32.c (libole32.so), the stand-in for the Windows Task Scheduler.
    public class TaskSchedulerTests
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no hyphens. Each test therefore gets its
        /// own task and never trips CreateTask's duplicate-name check.
        /// </summary>
        static string NewName()
        {
            return "elribex-" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Polls at most 100 times, 100 ms apart, so for about 10 seconds. It then requires Ready,
        /// so a task still running after that fails the test.
        /// </summary>
        static void WaitWhileRunning(Task task)
        {
            for (int i = 0; i < 100 && task.Status == TaskStatus.Running; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(TaskStatus.Ready, task.Status);
        }

        [Fact]
        public void TaskIsCreatedListedFetchedAndDeleted()
        {
            string name = NewName();
            using (TaskScheduler scheduler = new TaskScheduler())
            {
                // The first Task is disposed at once. Asking for a second task with the same name
                // throws IOException instead of returning the existing one.
                scheduler.CreateTask(name).Dispose();
                Assert.Throws<IOException>(() => scheduler.CreateTask(name));
                Assert.Contains(name, scheduler.GetTaskNames());
                using (Task task = scheduler.GetTask(name))
                {
                    // A newly created task has no triggers.
                    Assert.Equal(0, task.TriggerCount);
                }
                // DeleteTask reports whether something was removed. A second delete returns false
                // rather than throwing.
                Assert.True(scheduler.DeleteTask(name));
                Assert.False(scheduler.DeleteTask(name));
                Assert.DoesNotContain(name, scheduler.GetTaskNames());
                // Opening a task that does not exist throws FileNotFoundException.
                Assert.Throws<FileNotFoundException>(() => scheduler.GetTask(name));
            }
        }

        [Fact]
        public void TargetComputerIsThisComputer()
        {
            using (TaskScheduler scheduler = new TaskScheduler())
            {
                // The computer is written in UNC form, a double backslash followed by the machine
                // name. The asserts compare ignoring case.
                string local = "\\\\" + Environment.MachineName;
                scheduler.TargetComputer = local;
                Assert.Equal(local, scheduler.TargetComputer, true);
                // Setting null selects the local computer again, so reading it back still gives
                // the UNC name.
                scheduler.TargetComputer = null;
                Assert.Equal(local, scheduler.TargetComputer, true);
            }
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            string name = NewName();
            string dir = Path.GetTempPath();
            using (TaskScheduler scheduler = new TaskScheduler())
            {
                using (Task task = scheduler.CreateTask(name))
                {
                    task.ApplicationPath = "/bin/echo";
                    task.Parameters = "\"a b\" c";
                    task.WorkingDirectory = dir;
                    task.Comment = "毎晩の同期";
                    task.Creator = "tester";
                    // The zero byte and the 255 show that optional data is kept as raw binary, not
                    // as a terminated string.
                    task.OptionalData = new byte[] { 1, 2, 0, 255 };
                    task.Flags = TaskFlags.Hidden | TaskFlags.DontStartIfOnBatteries;
                    task.Priority = ProcessPriorityClass.High;
                    // High is accepted, but AboveNormal throws ArgumentOutOfRangeException. The
                    // rejected set leaves High in place, which is what is read back after
                    // reopening.
                    Assert.Throws<ArgumentOutOfRangeException>(() => task.Priority = ProcessPriorityClass.AboveNormal);
                    task.MaxRunTime = TimeSpan.FromMinutes(90);
                    task.IdleWait = new IdleWait(5, 30);
                    // Only the account name can be read back, through GetAccount; the password is
                    // only set.
                    task.SetAccount("alice", "secret");
                    task.Save();
                }
                using (Task task = scheduler.GetTask(name))
                {
                    Assert.Equal("/bin/echo", task.ApplicationPath);
                    Assert.Equal("\"a b\" c", task.Parameters);
                    Assert.Equal(new DirectoryInfo(dir).FullName, task.WorkingDirectory);
                    Assert.Equal("毎晩の同期", task.Comment);
                    Assert.Equal("tester", task.Creator);
                    Assert.Equal(new byte[] { 1, 2, 0, 255 }, task.OptionalData);
                    // 40000 bytes with the last one set to 7 would show truncation. This is set on
                    // the reopened Task and read back from the same object without Save.
                    byte[] large = new byte[40000];
                    large[39999] = 7;
                    task.OptionalData = large;
                    Assert.Equal(large, task.OptionalData);
                    Assert.Equal(TaskFlags.Hidden | TaskFlags.DontStartIfOnBatteries, task.Flags);
                    Assert.Equal(ProcessPriorityClass.High, task.Priority);
                    Assert.Equal(TimeSpan.FromMinutes(90), task.MaxRunTime);
                    Assert.Equal(5, task.IdleWait.IdleMinutes);
                    Assert.Equal(30, task.IdleWait.DeadlineMinutes);
                    Assert.Equal("alice", task.GetAccount());
                }
                scheduler.DeleteTask(name);
            }
        }

        // MaxRunTime and IdleWait pass unsigned values through signed native fields.
        [Fact]
        public void EdgeValuesOfRunTimeAndIdleWaitRoundTrip()
        {
            string name = NewName();
            using (TaskScheduler scheduler = new TaskScheduler())
            using (Task task = scheduler.CreateTask(name))
            {
                // 4294967294 ms is uint.MaxValue − 1 and round-trips. uint.MaxValue itself,
                // 4294967295, is rejected.
                task.MaxRunTime = TimeSpan.FromMilliseconds(4294967294);
                Assert.Equal(TimeSpan.FromMilliseconds(4294967294), task.MaxRunTime);
                Assert.Throws<ArgumentOutOfRangeException>(() => task.MaxRunTime = TimeSpan.FromMilliseconds(4294967295));
                // A negative span of −1 second reads back as one negative tick. So the negative
                // input does not come back unchanged.
                task.MaxRunTime = TimeSpan.FromSeconds(-1);
                Assert.Equal(new TimeSpan(-1), task.MaxRunTime);
                // 65535 is ushort.MaxValue, and 40000 is above short.MaxValue (32767). Both read
                // back as the same positive numbers.
                task.IdleWait = new IdleWait(65535, 40000);
                Assert.Equal(65535, task.IdleWait.IdleMinutes);
                Assert.Equal(40000, task.IdleWait.DeadlineMinutes);
                scheduler.DeleteTask(name);
            }
        }

        /// <summary>
        /// Builds one trigger of each kind, all from the same start. The order is once, daily every
        /// 2 days, weekly every 2 weeks on Monday and Friday, days 1, 15 and 31 in January and
        /// June, the last Sunday of March, and at logon. Other tests pick them by this index.
        /// </summary>
        static TaskTrigger[] EachKind(DateTime start)
        {
            TaskTrigger[] triggers = new TaskTrigger[6];
            for (int i = 0; i < triggers.Length; i++)
            {
                triggers[i] = new TaskTrigger(start);
            }
            triggers[0].SetAsOnce();
            triggers[1].SetAsDaily(2);
            triggers[2].SetAsWeekly(2, DaysOfWeek.Monday | DaysOfWeek.Friday);
            triggers[3].SetAsMonthlyDate(Months.January | Months.June, new int[] { 1, 15, 31 });
            triggers[4].SetAsMonthlyDayOfWeek(Months.March, WhichWeek.LastWeek, DaysOfWeek.Sunday);
            triggers[5].SetAsAtLogon();
            return triggers;
        }

        [Fact]
        public void TriggersOfEachKindAreSavedAndGivenBack()
        {
            string name = NewName();
            DateTime start = new DateTime(2030, 1, 2, 10, 30, 0);
            using (TaskScheduler scheduler = new TaskScheduler())
            {
                using (Task task = scheduler.CreateTask(name))
                {
                    TaskTrigger[] triggers = EachKind(start);
                    for (int i = 0; i < triggers.Length; i++)
                    {
                        // CreateTrigger returns the new trigger's index, so six appends give 0 to
                        // 5.
                        Assert.Equal(i, task.CreateTrigger(triggers[i]));
                    }
                    task.Save();
                }
                using (Task task = scheduler.GetTask(name))
                {
                    Assert.Equal(6, task.TriggerCount);
                    TaskTrigger[] back = task.GetTriggers();
                    Assert.Equal(start, back[0].StartDateTime);
                    Assert.Equal(TriggerType.Once, back[0].TriggerType);
                    Assert.Equal(2, back[1].GetAsDaily().DaysInterval);
                    Assert.Equal(2, back[2].GetAsWeekly().WeeksInterval);
                    Assert.Equal(DaysOfWeek.Monday | DaysOfWeek.Friday, back[2].GetAsWeekly().DaysOfWeek);
                    // Monthly days are a bitmask where day n is bit n−1. Days 1, 15 and 31 become
                    // 1 | 1<<14 | 1<<30.
                    Assert.Equal(1 | 1 << 14 | 1 << 30, back[3].GetAsMonthlyDate().Days);
                    Assert.Equal(Months.January | Months.June, back[3].GetAsMonthlyDate().Months);
                    MonthlyDayOfWeekTrigger last = back[4].GetAsMonthlyDayOfWeek();
                    Assert.Equal(WhichWeek.LastWeek, last.WhichWeek);
                    Assert.Equal(DaysOfWeek.Sunday, last.DaysOfWeek);
                    Assert.Equal(Months.March, last.Months);
                    // A single GetTrigger(5) gives the same trigger that GetTriggers lists last.
                    Assert.Equal(TriggerType.AtLogon, task.GetTrigger(5).TriggerType);
                }
                scheduler.DeleteTask(name);
            }
        }

        [Fact]
        public void TriggerIsReplacedDescribedAndDeleted()
        {
            string name = NewName();
            using (TaskScheduler scheduler = new TaskScheduler())
            using (Task task = scheduler.CreateTask(name))
            {
                TaskTrigger[] triggers = EachKind(new DateTime(2030, 1, 2, 10, 30, 0));
                task.CreateTrigger(triggers[0]);
                task.CreateTrigger(triggers[1]);
                TaskTrigger weekly = triggers[2];
                // ReplaceTrigger returns the trigger that was at that index.
                TaskTrigger old = task.ReplaceTrigger(0, weekly);
                Assert.Equal(TriggerType.Once, old.TriggerType);
                Assert.Equal(TriggerType.Weekly, task.GetTrigger(0).TriggerType);
                Assert.Equal("At 10:30 every Mon, Fri of every 2 weeks, starting 2030-01-02", task.GetTriggerDescription(0));
                // Deleting index 0 moves the daily trigger down to index 0, leaving one trigger.
                task.DeleteTrigger(0);
                Assert.Equal(1, task.TriggerCount);
                Assert.Equal("At 10:30 every 2 days, starting 2030-01-02", task.GetTriggerDescription(0));
                // After the delete, index 1 is past the end, and −1 is rejected. ReplaceTrigger
                // cannot append at index Count.
                Assert.Throws<ArgumentOutOfRangeException>(() => task.GetTrigger(1));
                Assert.Throws<ArgumentOutOfRangeException>(() => task.DeleteTrigger(-1));
                Assert.Throws<ArgumentOutOfRangeException>(() => task.ReplaceTrigger(1, weekly));
                // the scheduler refuses a repetition interval that is not shorter than its duration
                TaskTrigger refused = triggers[3];
                refused.TaskDuration = TimeSpan.FromMinutes(30);
                refused.WatchInterval = TimeSpan.FromMinutes(60);
                Assert.Throws<ArgumentException>(() => task.ReplaceTrigger(0, refused));
                // The refused replacement leaves the earlier daily trigger at index 0.
                Assert.Equal(TriggerType.Daily, task.GetTrigger(0).TriggerType);
                Assert.Throws<ArgumentOutOfRangeException>(() => task.GetTriggerDescription(1));
                scheduler.DeleteTask(name);
            }
        }

        [Fact]
        public void DailyTriggerRunsSevenTimesInAWeek()
        {
            string name = NewName();
            using (TaskScheduler scheduler = new TaskScheduler())
            using (Task task = scheduler.CreateTask(name))
            {
                // SetAsDaily() with no argument is checked here as running every day.
                TaskTrigger daily = new TaskTrigger(new DateTime(2030, 1, 1, 9, 15, 0));
                daily.SetAsDaily();
                task.CreateTrigger(daily);
                DateTime monday = new DateTime(2030, 3, 4);
                // The range runs from Monday 2030-03-04 00:00 to one second before the next
                // Monday. It holds seven 09:15 runs, one per day.
                DateTime[] times = task.GetRunTimes(monday, monday.AddDays(7).AddSeconds(-1));
                Assert.Equal(7, times.Length);
                for (int i = 0; i < 7; i++)
                {
                    Assert.Equal(monday.AddDays(i).AddHours(9).AddMinutes(15), times[i]);
                }
                scheduler.DeleteTask(name);
            }
        }

        // The union of each trigger kind must reach the scheduler in its native layout.
        [Fact]
        public void WeeklyAndMonthlyTriggersRunOnTheirDays()
        {
            string name = NewName();
            using (TaskScheduler scheduler = new TaskScheduler())
            using (Task task = scheduler.CreateTask(name))
            {
                TaskTrigger[] triggers = EachKind(new DateTime(2030, 1, 2, 10, 30, 0));
                task.CreateTrigger(triggers[2]);
                // The weekly trigger starts on Wednesday 2030-01-02 and runs every 2 weeks on
                // Monday and Friday. It runs Friday Jan 4, skips the week of Jan 7, and runs
                // Monday Jan 14. The next Friday, Jan 18, is past the end.
                Assert.Equal(new[] { new DateTime(2030, 1, 4, 10, 30, 0), new DateTime(2030, 1, 14, 10, 30, 0) },
                    task.GetRunTimes(new DateTime(2030, 1, 1), new DateTime(2030, 1, 17)));
                task.ReplaceTrigger(0, triggers[3]);
                // Days 1, 15 and 31 in January and June, starting Jan 2 at 10:30, give Jan 15, Jan
                // 31 and June 1. Jan 1 is before the start, and June 15 is past the Jun 10 end.
                Assert.Equal(new[] { new DateTime(2030, 1, 15, 10, 30, 0), new DateTime(2030, 1, 31, 10, 30, 0), new DateTime(2030, 6, 1, 10, 30, 0) },
                    task.GetRunTimes(new DateTime(2030, 1, 1), new DateTime(2030, 6, 10)));
                task.ReplaceTrigger(0, triggers[4]);
                // The last Sunday of March is 2030-03-31, and in 2031 it is March 30, because the
                // 31st is a Monday.
                Assert.Equal(new[] { new DateTime(2030, 3, 31, 10, 30, 0), new DateTime(2031, 3, 30, 10, 30, 0) },
                    task.GetRunTimes(new DateTime(2030, 1, 1), new DateTime(2031, 12, 31)));
                scheduler.DeleteTask(name);
            }
        }

        [Fact]
        public void RunTimesWithoutTriggersAreEmptyAndCountIsChecked()
        {
            string name = NewName();
            using (TaskScheduler scheduler = new TaskScheduler())
            using (Task task = scheduler.CreateTask(name))
            {
                // With no triggers there are no run times, and GetNextRunTime gives
                // DateTime.MinValue.
                Assert.Empty(task.GetRunTimes(DateTime.Now, DateTime.Now.AddDays(7)));
                Assert.Equal(DateTime.MinValue, task.GetNextRunTime());
                // The count asked of GetRunTimes must be from 1 to Task.RunTimesMax.
                Assert.Throws<ArgumentOutOfRangeException>(() => task.GetRunTimes(0));
                Assert.Throws<ArgumentOutOfRangeException>(() => task.GetRunTimes(Task.RunTimesMax + 1));
                scheduler.DeleteTask(name);
            }
        }

        [Fact]
        public void NextRunTimeIsTheTriggersNextStart()
        {
            string name = NewName();
            using (TaskScheduler scheduler = new TaskScheduler())
            using (Task task = scheduler.CreateTask(name))
            {
                // The start is two days ahead, so it is still the next run whenever the test runs.
                // GetRunTimes(2) then gives that run and the one a day later.
                DateTime start = DateTime.Today.AddDays(2).AddHours(6);
                TaskTrigger daily = new TaskTrigger(start);
                daily.SetAsDaily();
                task.CreateTrigger(daily);
                Assert.Equal(start, task.GetNextRunTime());
                Assert.Equal(new[] { start, start.AddDays(1) }, task.GetRunTimes(2));
                scheduler.DeleteTask(name);
            }
        }

        [Fact]
        public void RunStartsTheProgramAndRecordsItsEnd()
        {
            string name = NewName();
            string dir = Path.Combine(Path.GetTempPath(), name);
            Directory.CreateDirectory(dir);
            using (TaskScheduler scheduler = new TaskScheduler())
            using (Task task = scheduler.CreateTask(name))
            {
                // A task that never ran reports no run, exit code 0, an empty working directory
                // (not null) and DateTime.MinValue as its last run.
                Assert.False(task.HadRun());
                Assert.Equal(0, task.GetExitCode());
                Assert.Equal("", task.WorkingDirectory);
                Assert.Equal(DateTime.MinValue, task.GetMostRecentRunTime());
                task.ApplicationPath = "/bin/sh";
                // The shell writes its current directory to a relative ran.txt and exits with 3.
                // That checks both WorkingDirectory and GetExitCode.
                task.Parameters = "-c \"pwd > ran.txt; exit 3\"";
                task.WorkingDirectory = dir;
                task.Save();
                // The window opens one second early, so a recorded run time with coarser precision
                // still falls inside it.
                DateTime before = DateTime.Now.AddSeconds(-1);
                task.Run();
                WaitWhileRunning(task);
                Assert.True(task.HadRun());
                Assert.InRange(task.GetMostRecentRunTime(), before, DateTime.Now);
                Assert.Equal(3, task.GetExitCode());
                // Trim drops the newline that pwd writes after the path.
                Assert.Equal(dir, File.ReadAllText(Path.Combine(dir, "ran.txt")).Trim());
                scheduler.DeleteTask(name);
            }
            // The directory is removed after the task has been deleted. The recursive delete is
            // needed to remove ran.txt.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TerminateEndsARunningTask()
        {
            string name = NewName();
            using (TaskScheduler scheduler = new TaskScheduler())
            using (Task task = scheduler.CreateTask(name))
            {
                // A 30-second sleep keeps the program running when Status is read just after Run.
                task.ApplicationPath = "/bin/sleep";
                task.Parameters = "30";
                task.Save();
                task.Run();
                Assert.Equal(TaskStatus.Running, task.Status);
                task.Terminate();
                WaitWhileRunning(task);
                // A terminated program does not end with exit code 0.
                Assert.NotEqual(0, task.GetExitCode());
                scheduler.DeleteTask(name);
            }
        }

        [Fact]
        public void PropertyPageWithoutOwnerReturns()
        {
            string name = NewName();
            using (TaskScheduler scheduler = new TaskScheduler())
            using (Task task = scheduler.CreateTask(name))
            {
                // With a null owner the call must return, so the test reaches DeleteTask.
                task.ShowPropertyPage(null);
                scheduler.DeleteTask(name);
            }
        }
    }
}
