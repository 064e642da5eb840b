/*
 * Flag set in which ALL combines the ITEM and COLLECTION bits, value 3.
 */
using System;

namespace ElriBex.Proself.Connection
{
	[Flags]
	public enum FileOption
	{
		ITEM = 1,
		COLLECTION = 2,
		ALL = ITEM | COLLECTION
	}
}
