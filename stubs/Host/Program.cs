// Stand-in for the host program that loads output plug-ins. It does the host's part and no more: the
// selected document is a file from the command line, and it prints what the host would show.
using System;
using System.Linq;
using CommonUtilAssembly;
using SNAGITLib;

namespace Host
{
    public class Program : ISnagIt
    {
        public ISnagItDocument SelectedDocument { get; set; }

        public int TopLevelHWnd => 0;

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 2 || args[0] != "path")
            {
                Console.Error.WriteLine("usage: Host.exe path FILE [EXTENSION ...]");
                return 2;
            }
            var host = new Program { SelectedDocument = Document.FromFile(args[1]) };
            var supported = args.Length > 2 ? args.Skip(2).ToList() : null;
            string path = FilePathHelper.GetFilePathOfSharedDocument(host, supported);
            Console.WriteLine("path: " + path);
            Console.WriteLine("temp: " + (path.Length > 0 && FilePathHelper.IsTempFile(path)));
            return 0;
        }
    }
}
