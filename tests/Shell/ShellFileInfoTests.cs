/*
 * Tests the shell helpers in ElriBex.Common.File.FileInfo. These cover type descriptions from an
 * extension or from file content, a per-extension placeholder file in the temp folder, the label
 * for an empty path, and 16- and 32-pixel icons.
 */
using System.IO;
using Xunit;
using ShellFileInfo = ElriBex.Common.File.FileInfo;

namespace ElriBex.Tests.Shell
{
    public class ShellFileInfoTests
    {
        [Fact]
        public void TypeNameIsTheDescriptionOfTheFilesType()
        {
            // This lookup uses the extension alone, so no file needs to exist.
            Assert.Equal("plain text document", ShellFileInfo.GetTypeMessageFromExtension("txt"));

            // no extension: the type comes from the file's first bytes
            string png = Path.Combine(Path.GetTempPath(), "shell-typename-" + System.Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(png, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13 });
            // try/finally removes the temp file even when the assertion fails.
            try
            {
                Assert.Equal("PNG image", ShellFileInfo.GetTypeName(png));
            }
            finally
            {
                File.Delete(png);
            }
        }

        [Fact]
        public void ExtensionTempFileIsCreatedOnceInTheTempFolder()
        {
            // The placeholder name is the temp folder plus "elxshell." plus the extension. Calls
            // with ".elxshell" and "elxshell" both give this path, so a leading dot is not
            // doubled.
            string expected = Path.GetTempPath() + "elxshell.elxshell";
            // Deleting first makes the next call prove that it creates the file.
            File.Delete(expected);

            Assert.Equal(expected, ShellFileInfo.GetExtensionTempFile(".elxshell"));
            Assert.True(File.Exists(expected));
            // Writing content and then asking again shows that an existing placeholder is reused,
            // not recreated or emptied.
            File.WriteAllText(expected, "kept");
            Assert.Equal(expected, ShellFileInfo.GetExtensionTempFile("elxshell"));
            Assert.Equal("kept", File.ReadAllText(expected));
            // An empty extension gives an empty path.
            Assert.Equal("", ShellFileInfo.GetExtensionTempFile(""));
            File.Delete(expected);
        }

        [Fact]
        public void EmptyPathIsPlainFile()
        {
            // An empty path gets the generic file label instead of failing.
            Assert.Equal("ファイル", ShellFileInfo.GetTypeName(""));
        }

        [Fact]
        public void IconsAreSmallAndLarge()
        {
            // The placeholder .txt file gives the icon lookups a real file. It is left in the temp
            // folder.
            string path = ShellFileInfo.GetExtensionTempFile("txt");
            using (var small = ShellFileInfo.GetSmallFileIcon(path))
            using (var large = ShellFileInfo.GetLargeFileIcon(path))
            {
                Assert.Equal(16, small.Width);
                Assert.Equal(16, small.Height);
                Assert.Equal(32, large.Width);
                Assert.Equal(32, large.Height);
            }
        }
    }
}
