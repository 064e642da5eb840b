using System;

namespace ElriBex.Common.TaskSchedulers
{
	/// <summary>
	/// 曜日を表すフラグです。
	/// </summary>
	[Flags]
	public enum DaysOfWeek : short {
		/// <summary>
		/// None
		/// </summary>
		None = 0,
		/// <summary>
		/// Sunday
		/// </summary>
		Sunday = 1,
		/// <summary>
		/// Monday
		/// </summary>
		Monday = 2,
		/// <summary>
		/// Tuesday
		/// </summary>
		Tuesday = 4,
		/// <summary>
		/// Wednesday
		/// </summary>
		Wednesday = 8,
		/// <summary>
		/// Thursday
		/// </summary>
		Thursday = 16,
		/// <summary>
		/// Friday
		/// </summary>
		Friday = 32,
		/// <summary>
		/// Saturday
		/// </summary>
		Saturday = 64
	}

}
