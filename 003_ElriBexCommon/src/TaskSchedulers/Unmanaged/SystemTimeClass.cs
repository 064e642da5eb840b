/*
 * A class with eight 16-bit fields in the sequential order of the Win32 SYSTEMTIME, so it can be
 * marshaled by reference to native calls. It converts from and to DateTime and recognises an empty
 * or minimum time.
 */
using System;
using System.Runtime.InteropServices;

namespace ElriBex.Common.TaskSchedulers.Unmanaged
{
    /// <summary>
    /// ネイティブの SYSTEMTIME と同じレイアウトのクラスです。
    /// </summary>
    [StructLayout( LayoutKind.Sequential )]
    public sealed class SystemTimeClass
    {
        private ushort year;
        private ushort month;
        private ushort dayOfWeek;
        private ushort day;
        private ushort hour;
        private ushort minute;
        private ushort second;
        private ushort milliseconds;

        public SystemTimeClass()
        {
        }

        public SystemTimeClass( DateTime time )
        {
            this.year = (ushort)time.Year;
            this.month = (ushort)time.Month;
            // The DayOfWeek cast gives 0 for Sunday through 6 for Saturday, the same numbering
            // SYSTEMTIME uses.
            this.dayOfWeek = (ushort)time.DayOfWeek;
            this.day = (ushort)time.Day;
            this.hour = (ushort)time.Hour;
            this.minute = (ushort)time.Minute;
            this.second = (ushort)time.Second;
            this.milliseconds = (ushort)time.Millisecond;
        }

        /// <summary>
        /// 時刻が書き込まれなかったことを表す値。呼び出しごとに新しいインスタンスを返します。
        /// </summary>
        public static SystemTimeClass MinValue
        {
            get
            {
                return new SystemTimeClass( DateTime.MinValue );
            }
        }

        /// <summary>
        /// すべて 0 の「時刻なし」の値、または MinValue のときに true を返します。
        /// </summary>
        public bool IsInvalid
        {
            get
            {
                // DateTime.MinValue.Year is 1. So year 0 (all fields zero) or year 1 (MinValue)
                // counts as invalid, as does a zero month or day.
                return this.year <= DateTime.MinValue.Year || this.month == 0 || this.day == 0;
            }
        }

        public DateTime ToDateTime()
        {
            // Call this only when IsInvalid is false, because a zero month or day makes the
            // DateTime constructor throw. The stored day of week is ignored here.
            return new DateTime( this.year, this.month, this.day, this.hour, this.minute, this.second, this.milliseconds );
        }
    }
}
