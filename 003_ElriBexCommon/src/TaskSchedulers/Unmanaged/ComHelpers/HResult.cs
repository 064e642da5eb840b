namespace ElriBex.Common.TaskSchedulers.Unmanaged.ComHelpers
{
    /// <summary>
    /// Values are raw HRESULTs; codes at or above 0x80000000 need unchecked casts and are failures.
    /// </summary>
    public enum HResult : int
    {
        Ok = 0,
        /// <summary>
        /// Success codes, like False, are non-negative, so test success with a value of zero or
        /// more, not equality with Ok.
        /// </summary>
        False = 1,
        /// <summary>
        /// This is the bare Win32 code; FileExists is the same code wrapped as an HRESULT.
        /// </summary>
        FileExistsWin32 = 0x00000050,
        NotImplemented = unchecked((int)0x80004001),
        Unexpected = unchecked((int)0x8000FFFF),
        NotFileBasedStorage = -2147286777,
        /// <summary>
        /// Informational status codes, not errors: these are positive and count as success.
        /// </summary>
        TaskDisabled = 0x00041302,
        TaskHasNotRun = 0x00041303,
        TaskNoValidTriggers = 0x00041307,
        EventTrigger = 0x00041308,
        ServiceNotInstalled = unchecked((int)0x8004130C),
        AccountNameNotFound = -2147216624,
        NoSecurityServices = -2147216622,
        UnknownObjectVersion = -2147216621,
        UnsupportedAccountOption = unchecked((int)0x80041314),
        CorFileNotFound = -2147024894,
        AccessDenied = -2147024891,
        OutOfMemory = unchecked((int)0x8007000E),
        FileExists = unchecked((int)0x80070050),
        InvalidArg = unchecked((int)0x80070057)
    }
}
