using System;

namespace ElriBex.Proself.Connection
{
	[Flags]
	public enum FileOption
	{
		ITEM = 1,
		COLLECTION = 2,
		/// <summary>
		/// ALL is ITEM | COLLECTION, that is 1 + 2 = 3.
		/// </summary>
		ALL = 3
	}
}
