/*
 * Flag set: None is 0, and DisableRandomAccess and EnableRandomAccess occupy separate bits.
 */
using System;

namespace ElriBex.Proself.Connection
{
	[Flags]
	public enum CryptoFileVersion
	{
		None = 0,
		DisableRandomAccess = 1,
		EnableRandomAccess = 2
	}

}
