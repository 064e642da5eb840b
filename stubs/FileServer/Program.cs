// Stand-in for the WebDAV storage server (see ../../../shared/PROTOCOL.md): not yet written.
namespace FileServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return 1;
        }
    }
}
