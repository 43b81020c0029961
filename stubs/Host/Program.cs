// Stand-in for the host program that loads output plug-ins. It does the host's part and no more: it creates
// the Screencast output, initializes it with itself and a preferences folder, runs one command, and prints what
// the host would show. The selected document is a file from the command line.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonUtilAssembly;
using ObsaDex.Snagit.ScreencastOutput;
using SNAGITLib;

namespace Host
{
    public class Program : ISnagIt, ISnagIt2, ISnagItAsyncOutput, ISnagitStatusReporterOutput, SnagItOutputPreferences
    {
        private const string Usage = "usage: Host.exe [--prefs DIR] [--editor] menu | output FILE | select N [FILE] | options | cancel FILE | toaster FILE | path FILE [EXTENSION ...]";

        private CScreencastCOMOutput _output;
        private DateTime _lastHeard;

        public ISnagItDocument SelectedDocument { get; set; }
        public int TopLevelHWnd => 0;
        public bool IsFromEditor { get; set; }
        public string PreferencesDir { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObsaDex", "Snagit");
        public string PackageDir => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Whether the first progress report of an output cancels it.</summary>
        public bool CancelAtFirstProgress { get; set; }

        /// <summary>The last completion the plug-in reported, null before any.</summary>
        public bool? Completed { get; private set; }

        /// <summary>Creates the output and initializes it as the host does.</summary>
        public CScreencastCOMOutput Load()
        {
            _output = new CScreencastCOMOutput();
            _output.InitializeComponent(this, null, componentInitializeType.componentInitializeStartup);
            _output.SetComponentCategoryPreferences(this);
            return _output;
        }

        /// <summary>
        /// Runs an output. A video's upload goes on in the background: messages are pumped until it
        /// completes, or until nothing has been heard of it for five seconds.
        /// </summary>
        public void RunOutput(Action output)
        {
            Completed = null;
            _lastHeard = DateTime.Now;
            output();
            while (Completed == null && SelectedDocument is VideoDocument && DateTime.Now - _lastHeard < TimeSpan.FromSeconds(5))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public void SetProgress(int percentComplete)
        {
            _lastHeard = DateTime.Now;
            Console.WriteLine("progress: " + percentComplete + "%");
            if (CancelAtFirstProgress)
            {
                CancelAtFirstProgress = false;
                Console.WriteLine("cancelling");
                _output.CancelOutput();
            }
        }

        public void OutputComplete(bool done)
        {
            Completed = done;
            Console.WriteLine("complete: " + (done ? "done" : "not done"));
        }

        public void ShowToaster(string caption, string message)
        {
            Console.WriteLine("toaster: " + caption + ": " + message);
        }

        [STAThread]
        static int Main(string[] args)
        {
            var host = new Program();
            var rest = args.ToList();
            if (rest.FirstOrDefault() == "--prefs" && rest.Count > 1)
            {
                host.PreferencesDir = rest[1];
                rest.RemoveRange(0, 2);
            }
            if (rest.FirstOrDefault() == "--editor")
            {
                host.IsFromEditor = true;
                rest.RemoveAt(0);
            }
            string command = rest.FirstOrDefault();
            string file = command == "select" ? rest.ElementAtOrDefault(2) : rest.ElementAtOrDefault(1);
            if (file != null)
            {
                host.SelectedDocument = Document.FromFile(file);
            }
            if (command == "path" && file != null)
            {
                var supported = rest.Count > 2 ? rest.Skip(2).ToList() : null;
                string path = FilePathHelper.GetFilePathOfSharedDocument(host, supported);
                Console.WriteLine("path: " + path);
                Console.WriteLine("temp: " + (path.Length > 0 && FilePathHelper.IsTempFile(path)));
                return 0;
            }

            var output = host.Load();
            try
            {
                switch (command)
                {
                    case "menu":
                        Console.WriteLine(output.GetOutputMenuData());
                        return 0;
                    case "options":
                        output.ShowPackageOptionsUI();
                        return 0;
                    case "select" when rest.Count > 1 && (rest[1] == "4" || file != null):
                        host.RunOutput(() => output.SelectOutputMenuItem(rest[1]));
                        break;
                    case "output" when file != null:
                    case "cancel" when file != null:
                    case "toaster" when file != null:
                        host.CancelAtFirstProgress = command == "cancel";
                        host.RunOutput(output.Output);
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
                Console.WriteLine("clipboard: " + Clipboard.GetText());
                if (command == "toaster")
                {
                    Console.WriteLine("toaster clicked");
                    output.ToasterClicked();
                }
                return 0;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Mono on this platform does not open a URL.
                Console.WriteLine("the URL could not be opened: " + ex.Message);
                return 1;
            }
            catch (Exception ex)
            {
                // A COM host gets any exception of the plug-in's call as a failure HRESULT.
                Console.WriteLine("output failed: " + ex.Message);
                return 1;
            }
        }
    }
}
