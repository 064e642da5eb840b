/*
 * As with access, Auto is ~0 (-1, all bits), distinct from ReadWrite (3).
 */
using System;

namespace ElriBex.Proself.Connection
{
	[Flags]
	public enum LockFileShare
	{
		Auto = ~0,
		None = 0,
		Read = 1,
		Write = 2,
		ReadWrite = Read | Write
	}
}
