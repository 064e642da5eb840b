/*
 * Auto sets every bit (~0, that is -1), so it differs from ReadWrite (3).
 */
using System;

namespace ElriBex.Proself.Connection
{
	[Flags]
	public enum LockFileAccess
	{
		Auto = ~0,
		None = 0,
		Read = 1,
		Write = 2,
		ReadWrite = Read|Write
	}
}
