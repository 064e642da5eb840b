using System;

namespace ElriBex.Common.TaskSchedulers
{
    /// <summary>
    /// Order matters: the member values 0 to 7 must stay in this sequence if they are cast to the
    /// scheduler's trigger type codes.
    /// </summary>
    public enum TriggerType
    {
        Once,
        Daily,
        Weekly,
        MonthlyDate,
        MonthlyDayOfWeek,
        OnIdle,
        AtSystemStart,
        AtLogon
    }
    /// <summary>
    /// Bit flags; combine with bitwise OR. The gap at 8 is deliberate, so no member occupies that
    /// bit.
    /// </summary>
    [Flags]
    public enum TaskFlags : int
    {
        None = 0,
        Interactive = 1, // The task can interact with the logged-on user.
        DeleteWhenDone = 2, // The system deletes the task when no more scheduled run times remain.
        Disabled = 4, // The task is disabled.
        StartOnlyIfIdle = 16, // The task starts only if the computer is idle for IdleWaitMinutes.
        KillOnIdleEnd = 32, // The system stops the task if the computer ceases to be idle.
        DontStartIfOnBatteries = 64, // Don't start the task if the computer is running on batteries.
        KillIfGoingOnBatteries = 128, // The system stops the task if the computer switches to batteries.
        RunOnlyIfDocked = 256, // The task starts only if the computer is docked.
        Hidden = 512, // The task is not shown in the Scheduled Tasks window.
        RunIfConnectedToInternet = 1024, // The task starts only if there is an Internet connection. 
        RestartOnIdleResume = 2048, // The system restarts the task when the system is re-idle for at least IdleWaitMinutes.
        SystemRequired = 4096, // Prevents the system from suspending while the task runs.
        RunOnlyIfLoggedOn = 8192 // The task runs only if the user of its account is logged on.
    }
    /// <summary>
    /// Bit flags stored in the trigger's flags field; HasEndDate must be set for an end date to
    /// take effect.
    /// </summary>
    [Flags]
    public enum TriggerFlags
    {
        None = 0,
        HasEndDate = 1, // Task is of a duration.
        KillAtDurationEnd = 2, // Task is terminated at the end of the duration value.
        Disabled = 4 // The trigger is disabled.
    }
    /// <summary>
    /// Values are scheduler status codes returned by GetStatus, not ordinal positions; adding
    /// members needs the matching code.
    /// </summary>
    public enum TaskStatus
    {
        Ready = 267008, // Initial value.
        Running = 267009, // Has been called successfully and has not returned.
        NotScheduled = 267013
    }
    /// <summary>
    /// One bit per month, January as bit 0, so a set of months is an OR, e.g. January | March = 5.
    /// </summary>
    [Flags]
    public enum Months : short
    {
        None = 0,
        January = 1,
        February = 2,
        March = 4,
        April = 8,
        May = 16,
        June = 32,
        July = 64,
        August = 128,
        September = 256,
        October = 512,
        November = 1024,
        December = 2048

    }
    /// <summary>
    /// Starts at 1, not 0; LastWeek is 5 and means the final matching weekday of the month.
    /// </summary>
    public enum WhichWeek : short
    {
        FirstWeek = 1,
        SecondWeek = 2,
        ThirdWeek = 3,
        FourthWeek = 4,
        LastWeek = 5
    }
}
