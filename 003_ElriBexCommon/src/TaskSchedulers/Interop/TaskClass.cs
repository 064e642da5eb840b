using System.Runtime.InteropServices;

namespace ElriBex.Common.TaskSchedulers.Interop
{
    /// <summary>
    /// タスクの COM クラスです。
    /// </summary>
    [ComImport]
    [Guid("148BD520-A2AB-11CE-B11F-00AA00530503")]
    class TaskClass
    {
    }
}
