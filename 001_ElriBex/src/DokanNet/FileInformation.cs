/*
 * Holds the metadata for one directory entry: its name, attributes, length and three optional
 * timestamps.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;

namespace DokanNet
{
    /// <summary>
    /// Auto layout lets the runtime reorder the fields, so this struct cannot be marshaled to
    /// native code as a fixed layout.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    [DebuggerDisplay("{FileName}, {Length}, {CreationTime}, {LastWriteTime}, {LastAccessTime}, {Attributes}")]
    public struct FileInformation
    {
        public string FileName { get; set; }
        public FileAttributes Attributes { get; set; }
        /// <summary>
        /// Each timestamp is nullable, so null means no time is given.
        /// </summary>
        public DateTime? CreationTime { get; set; }
        public DateTime? LastAccessTime { get; set; }
        public DateTime? LastWriteTime { get; set; }
        public long Length { get; set; }
    }
}
