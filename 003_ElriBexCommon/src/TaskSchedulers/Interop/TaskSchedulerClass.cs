using System.Runtime.InteropServices;

namespace ElriBex.Common.TaskSchedulers.Interop
{
    /// <summary>
    /// タスク スケジューラの COM クラスです。
    /// </summary>
    [ComImport]
    [Guid("148BD52A-A2AB-11CE-B11F-00AA00530503")]
    class TaskSchedulerClass
    {
    }
}
