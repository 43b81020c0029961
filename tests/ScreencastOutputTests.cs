/*
 * Loads the output plug-in through the host Program and drives its output, menu and options calls
 * inside Ui.Run. Ui.Run answers each form that opens with the next callback in order. Each test
 * writes a settings file whose apiURL points at the shared server fixture. The test then inspects
 * the clipboard, the downloaded upload and the saved settings. The xUnit "server" collection
 * shares one fixture and keeps these tests from running in parallel. That matters because they
 * change process-wide state: environment variables, the current folder, the clipboard and the
 * console.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Host;
using ObsaDex.Screencast.Api;
using ObsaDex.Snagit.ScreencastOutput;
using SNAGITLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The output plug-in as the host stand-in loads and calls it, against the server stand-in.
    /// </summary>
    [Collection("server")]
    public class ScreencastOutputTests : IDisposable
    {
        /// <summary>
        /// The folder expected to be created and chosen by the first upload with a remembered
        /// sign-in.
        /// </summary>
        private const string DefaultFolder = "My Video Uploaded from Snagit";
        private readonly ServerFixture _server;
        /// <summary>
        /// The per-test folder doubles as the host's preferences folder and as XDG_CONFIG_HOME, so
        /// settings and token lookups stay inside it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "screencast-" + Guid.NewGuid());
        private readonly string _settingsFile;
        private readonly Host.Program _host;
        /// <summary>
        /// Kept in a field so a test can call ToasterClicked on the same instance after Share has
        /// returned.
        /// </summary>
        private CScreencastCOMOutput _output;

        public ScreencastOutputTests(ServerFixture server)
        {
            _server = server;
            Directory.CreateDirectory(_dir);
            _settingsFile = Path.Combine(_dir, "ScreencastOutputSettings.xml");
            // The token file is looked up under this folder, so none is there unless a test writes it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            _host = new Host.Program { PreferencesDir = _dir, IsFromEditor = true };
        }

        public void Dispose()
        {
            // ExpectOpened moves the process's current folder into _dir, so the current folder is
            // restored before _dir is deleted.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Directory.Delete(_dir, true);
        }

        private void Settings(string elements, string apiUrl = null)
        {
            // apiURL is always written first. With no argument it is the fixture's URL; otherwise
            // the caller's string is used as it stands.
            File.WriteAllText(_settingsFile, "<output_config><apiURL value=\"" + (apiUrl ?? _server.ApiUrl) + "\" />" + elements + "</output_config>");
        }

        private void RememberedSignIn(string elements = "")
        {
            // The auth code is fetched from the server fixture, so the plug-in can upload without
            // showing any sign-in form. created_snagit_folder True here makes the tests expect the
            // default folder to be set up on the first upload.
            Settings("<email value=\"" + ServerFixture.Email + "\" /><authcode value=\"" + _server.AuthCode() +
                "\" /><remember_me value=\"True\" /><created_snagit_folder value=\"True\" />" + elements);
        }

        private string MakeFile(string extension, ImageFormat format = null)
        {
            string path = Path.Combine(_dir, "capture" + extension);
            if (format == null)
            {
                // Writes bytes 0, 1 … 255, 0 … (the byte cast keeps i mod 256), 300000 in all. A
                // download can then be compared byte for byte.
                File.WriteAllBytes(path, Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray());
                return path;
            }
            using (var bitmap = new Bitmap(300, 200))
            {
                // One red pixel at (5,5) lets a conversion be checked by reading that pixel back.
                bitmap.SetPixel(5, 5, Color.Red);
                bitmap.Save(path, format);
            }
            return path;
        }

        /// <summary>Runs an output of file as the host does, answering its dialogs; gives the clipboard's text.</summary>
        private string Share(string file, Action<CScreencastCOMOutput> output, params Func<Form, bool>[] answers)
        {
            // Setting the document before Ui.Run means the output call sees this file.
            _host.SelectedDocument = Document.FromFile(file);
            string clipboard = null;
            Ui.Run(() =>
            {
                // The clipboard is seeded with "before", so a test can prove that a cancelled or
                // failed run copied nothing.
                Clipboard.SetText("before");
                // Load runs inside the UI run, so any form the plug-in opens is handed to the
                // answer callbacks.
                _output = _host.Load();
                _host.RunOutput(() => output(_output));
                clipboard = Clipboard.GetText();
            }, answers);
            return clipboard;
        }

        private static byte[] Download(string url)
        {
            using (var client = new WebClient())
            {
                return client.DownloadData(url);
            }
        }

        /// <summary>
        /// No program opens URLs here, so Mono runs an executable whose path is the URL, relative to
        /// the current folder; this one leaves a mark of being opened.
        /// </summary>
        private string ExpectOpened(string url)
        {
            string opener = Path.Combine(_dir, url.Replace("://", ":/"));
            string mark = Path.Combine(_dir, "opened");
            Directory.CreateDirectory(Path.GetDirectoryName(opener));
            File.WriteAllText(opener, "#!/bin/sh\ntouch '" + mark + "'\n");
            // The script must be executable before anything tries to run it as the URL.
            System.Diagnostics.Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();
            Environment.CurrentDirectory = _dir;
            return mark;
        }

        private static void WaitFor(string file)
        {
            // Polls up to 50 times at 100 ms, about five seconds in all, because the opened script
            // runs apart from the test.
            for (int i = 0; i < 50 && !File.Exists(file); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void MenuListsItsItemsWithResourceLabels()
        {
            Settings("");
            // Each menuitem becomes "id label", for example "4 Options".
            var items = XDocument.Parse(_host.Load().GetOutputMenuData()).Descendants("menuitem").Select(i => i.Attribute("id").Value + " " + i.Attribute("label").Value);

            Assert.Equal(new[] { "1 Put URL in Clipboard", "2 Put HTML with Thumbnail Link in the Clipboard", "3 Put HTML Embed Code in Clipboard", "4 Options" }, items);
        }

        [Fact]
        public void CategoryPreferencesPointTheApiAtTheSettingsApiUrl()
        {
            Settings("", _server.ApiUrl.Substring("http://".Length));
            _host.Load();

            Assert.Equal(_server.ApiUrl, ObsaDex.Screencast.Net.Rest.ApiUrl.UrlProvider.ProvideUrl().ToString());
            // After Load, a direct API call reaches the fixture, which shows that the URL is set
            // for the whole API and not only for the plug-in.
            Assert.NotEmpty(Helpers.GetAuthCode(new AccountIdentifier(ServerFixture.Email, AccountIdentifier.IdentifierType.Email), ServerFixture.Password));
        }

        [Fact]
        public void OutputWithRememberedSignInPutsTheMediaUrlOnTheClipboard()
        {
            RememberedSignIn();
            string picture = MakeFile(".png", ImageFormat.Png);

            string url = Share(picture, o => o.Output());

            Assert.StartsWith("http://127.0.0.1:" + _server.Port + "/media/", url);
            // The PNG is expected to be uploaded unchanged, so the downloaded bytes equal the
            // file's bytes.
            Assert.Equal(File.ReadAllBytes(picture), Download(url));
            string settings = File.ReadAllText(_settingsFile);
            // The upload writes default_folder into the settings file and keeps
            // created_snagit_folder.
            Assert.Contains("<default_folder value=\"" + DefaultFolder + "\" />", settings);
            Assert.Contains("<created_snagit_folder value=\"True\" />", settings);
        }

        [Fact]
        public void MenuIdChoosesWhatGoesOnTheClipboard()
        {
            RememberedSignIn();
            string picture = MakeFile(".png", ImageFormat.Png);

            string html = Share(picture, o => o.SelectOutputMenuItem("2"));
            // The HTML is wrapped in a single <p> root so XElement can parse it and the one <img>
            // can be found.
            string thumbnail = XElement.Parse("<p>" + html + "</p>").Descendants("img").Single().Attribute("src").Value;
            using (var image = Image.FromStream(new MemoryStream(Download(thumbnail))))
            {
                // The thumbnail of the 300×200 picture keeps its aspect ratio at width 100: 200 ×
                // 100 / 300 = 66.67, expected as 66.
                Assert.Equal(new Size(100, 66), image.Size);
            }
            Assert.Contains("alt=\"Snagit Screen Capture\"", html);
            Assert.Contains(">Click for larger image</a>", html);
            Assert.StartsWith("<iframe src=\"http://127.0.0.1:" + _server.Port + "/media/", Share(picture, o => o.SelectOutputMenuItem("3")));
            // Id 7 is not in the menu (ids 1 to 4), yet the test still expects a plain URL.
            Assert.StartsWith("http://", Share(picture, o => o.SelectOutputMenuItem("7")));
        }

        [Fact]
        public void ImageThatIsNotViewableIsUploadedAsPng()
        {
            RememberedSignIn();

            // TIFF is expected to be uploaded as PNG with the red pixel intact, while BMP keeps
            // its own type.
            string tiffUrl = Share(MakeFile(".tif", ImageFormat.Tiff), o => o.Output());
            string bmpUrl = Share(MakeFile(".bmp", ImageFormat.Bmp), o => o.Output());

            Assert.EndsWith(".png", tiffUrl);
            using (var image = Image.FromStream(new MemoryStream(Download(tiffUrl))))
            {
                Assert.Equal(ImageFormat.Png, image.RawFormat);
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)image).GetPixel(5, 5).ToArgb());
            }
            Assert.EndsWith(".bmp", bmpUrl);
        }

        [Fact]
        public void VideoUploadsInTheBackgroundAndToasterOpensItsUrl()
        {
            RememberedSignIn();
            string video = MakeFile(".mp4");
            var console = new StringWriter();
            // Captures console output to check the host's progress and toaster lines.
            Console.SetOut(console);

            string url = Share(video, o => o.Output());
            // The opener can only be prepared once the URL is known, so it follows Share;
            // ToasterClicked then opens that URL.
            string mark = ExpectOpened(url);
            _output.ToasterClicked();

            Assert.True(_host.Completed);
            Assert.Contains("progress: 100%", console.ToString());
            Assert.Contains("toaster: Upload Complete: Link to your video is ready", console.ToString());
            Assert.Equal(File.ReadAllBytes(video), Download(url));
            WaitFor(mark);
        }

        [Fact]
        public void CancelOutputStopsTheVideoUpload()
        {
            RememberedSignIn();
            // The host cancels at the first progress report. The upload then never completes and
            // the clipboard still holds "before".
            _host.CancelAtFirstProgress = true;

            string clipboard = Share(MakeFile(".mp4"), o => o.Output());

            Assert.False(_host.Completed);
            Assert.Equal("before", clipboard);
        }

        [Fact]
        public void FirstFormSignsInBeforeTheFirstUploadAndRemembersIt()
        {
            // With no credentials and no created_snagit_folder, the first output is expected to
            // show FirstForm.
            Settings("");
            string url = Share(MakeFile(".png", ImageFormat.Png), o => o.Output(), form =>
            {
                Assert.IsType<FirstForm>(form);
                Ui.SignIn(form, ServerFixture.Email, "wrong");
                // A wrong password shows the error label and keeps the form open, so the same form
                // is signed in again with the right password.
                Assert.True(Ui.Find<Label>(form, "_loginErrorLabel").Visible);
                Assert.True(form.Visible);
                Ui.SignIn(form, ServerFixture.Email, ServerFixture.Password, true);
                return true;
            });

            Assert.StartsWith("http://", url);
            // Signing in with remember checked saves the email, remember_me True and an auth code.
            var settings = XElement.Load(_settingsFile);
            Assert.Equal(ServerFixture.Email, settings.Element("email").Attribute("value").Value);
            Assert.Equal("True", settings.Element("remember_me").Attribute("value").Value);
            Assert.NotEmpty(settings.Element("authcode").Attribute("value").Value);
        }

        [Fact]
        public void LoginFormAfterTheFirstUploadCancelUploadsNothingAndForgotPasswordOpensItsPage()
        {
            // With created_snagit_folder True but no credentials, the sign-in form is LoginForm
            // instead.
            Settings("<created_snagit_folder value=\"True\" />");
            string mark = ExpectOpened("http://screencast.com/redirect.ashx?target=resetpw");

            string clipboard = Share(MakeFile(".png", ImageFormat.Png), o => o.Output(), form =>
            {
                Assert.IsType<LoginForm>(form);
                // The link handler is private, so it is invoked by reflection with null sender and
                // null arguments.
                typeof(LoginForm).GetMethod("linkLabelForgot_LinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { null, null });
                Ui.Find<Button>(form, "_cancelButton").PerformClick();
                return true;
            });

            // Cancelling the login uploads nothing, so the clipboard keeps "before".
            Assert.Equal("before", clipboard);
            WaitFor(mark);
        }

        [Fact]
        public void ConnectIdTokenFileSignsInWithoutADialog()
        {
            Settings("");
            Directory.CreateDirectory(Path.Combine(_dir, "ObsaDex", "Screencast"));
            // A token file under XDG_CONFIG_HOME is expected to sign in with no form, since no
            // answers are passed, and to store an auth code in the settings.
            File.WriteAllText(Path.Combine(_dir, "ObsaDex", "Screencast", "token.xml"), "<token connectId=\"" + ServerFixture.ConnectId + "\" value=\"" + ServerFixture.Token + "\" />");

            Assert.StartsWith("http://", Share(MakeFile(".png", ImageFormat.Png), o => o.Output()));
            Assert.NotEmpty(XElement.Load(_settingsFile).Element("authcode").Attribute("value").Value);
        }

        /// <summary>Types a folder name in the options and presses create once the answer has returned.</summary>
        private static Func<Form, bool> CreateFolder(string title)
        {
            return form =>
            {
                Ui.Find<TextBox>(form, "_newFolderTextbox").Text = title;
                // The click is queued instead of performed at once. The message box it raises then
                // opens after this callback returns and goes to the next answer in the list.
                form.BeginInvoke(new Action(Ui.Find<Button>(form, "_createFolderButton").PerformClick));
                return true;
            };
        }

        [Fact]
        public void OptionsCreateAndPickAFolderAndClipboardTypeForTheNextOutput()
        {
            RememberedSignIn();
            string picture = MakeFile(".png", ImageFormat.Png);
            Share(picture, o => o.Output());

            // Four invalid names, each answered by its message box: empty, 256 characters (one
            // over the 255 limit), a name containing ':', and the existing default folder.
            Share(picture, o => o.SelectOutputMenuItem("4"),
                CreateFolder(""), Ui.MessageBox(text => Assert.Equal("Please enter the name of your Folder.", text)),
                CreateFolder(new string('x', 256)), Ui.MessageBox(text => Assert.Equal("The title of your folder" + Environment.NewLine + "can only be 255 characters long.", text)),
                CreateFolder("a:b"), Ui.MessageBox(text => Assert.StartsWith("Sorry, You cannot have backslash", text)),
                CreateFolder(DefaultFolder), Ui.MessageBox(text => Assert.Equal("Error: A folder with that name already exists.", text)),
                form =>
                {
                    // The first Share created the default folder, so the options open with it
                    // selected.
                    Assert.Equal(DefaultFolder, Ui.Find<ComboBox>(form, "_folderCombo").SelectedItem);
                    Ui.Find<TextBox>(form, "_newFolderTextbox").Text = "Work";
                    // "Work" is valid and raises no message box, so this click can run at once,
                    // before OK saves Work and Embed.
                    Ui.Find<Button>(form, "_createFolderButton").PerformClick();
                    Ui.Find<RadioButton>(form, "_embedRadio").Checked = true;
                    Ui.Find<Button>(form, "_okButton").PerformClick();
                    return true;
                });

            var settings = XElement.Load(_settingsFile);
            Assert.Equal("Work", settings.Element("default_folder").Attribute("value").Value);
            Assert.Equal("Embed", settings.Element("clipboard").Attribute("value").Value);
            // The saved Embed choice is expected to make the next plain Output put an iframe on
            // the clipboard.
            Assert.StartsWith("<iframe", Share(picture, o => o.Output()));
        }

        [Fact]
        public void OptionsSignInLinkOpensLoginFormAndCancelSavesNothing()
        {
            Settings("");

            Ui.Run(() => _host.Load().ShowPackageOptionsUI(),
                form =>
                {
                    Assert.True(Ui.Find<LinkLabel>(form, "_signInLink").Visible);
                    // Queued so the login form opens after this callback returns and is answered
                    // by the next callback.
                    form.BeginInvoke(new Action(() => typeof(OptionsForm).GetMethod("_signInLink_LinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { null, null })));
                    return true;
                },
                form =>
                {
                    // Line breaks in the title are normalised to Environment.NewLine before
                    // comparing.
                    Assert.Equal("Sign In" + Environment.NewLine + "to Screencast.com", form.Text.Replace("\r", "").Replace("\n", Environment.NewLine));
                    Ui.SignIn(form, ServerFixture.Email, ServerFixture.Password);
                    return true;
                },
                form =>
                {
                    Assert.Equal(ServerFixture.Email, Ui.Find<Label>(form, "_emailLabel").Text);
                    // Filtering for the default folder name must leave exactly one entry, so the
                    // folder is listed once.
                    Assert.Equal(new[] { DefaultFolder }, Ui.Find<ComboBox>(form, "_folderCombo").Items.Cast<string>().Where(t => t == DefaultFolder));
                    Ui.Find<RadioButton>(form, "_htmlRadio").Checked = true;
                    // Cancel must discard the Html choice made on the line above, which the check
                    // on the file confirms.
                    Ui.Find<Button>(form, "_cancelButton").PerformClick();
                    return true;
                });

            Assert.DoesNotContain("Html", File.ReadAllText(_settingsFile));
        }

        [Fact]
        public void ConnectionProblemAndServerErrorsAreShown()
        {
            // Picks a port different from the server's, expected to refuse the connection.
            int closedPort = new Uri(_server.ApiUrl).Port == 1 ? 2 : 1;
            Settings("<authcode value=\"x\" /><email value=\"" + ServerFixture.Email + "\" /><remember_me value=\"True\" />", "http://127.0.0.1:" + closedPort + "/api/rest.ashx");
            string picture = MakeFile(".png", ImageFormat.Png);

            Share(picture, o => o.Output(), Ui.MessageBox(text => Assert.Equal("There was a problem establishing a connection to the Screencast.com site. Please try again.", text)));

            // An auth code the server never issued gives a server error. The test expects the
            // message box and then an exception whose inner COMException carries HRESULT
            // 0x80004005.
            Settings("<authcode value=\"not-issued\" /><email value=\"" + ServerFixture.Email + "\" /><remember_me value=\"True\" />");
            var error = Assert.Throws<Exception>(() => Share(picture, o => o.Output(),
                Ui.MessageBox(text => Assert.Equal("Unable to upload the video to Screencast.com due to a problem", text))));
            Assert.Equal(unchecked((int)0x80004005), Assert.IsType<COMException>(error.InnerException).ErrorCode);
        }

        [Fact]
        public void ExceptionHandlerShowsTheTextOfTheCode()
        {
            // The disabled-user code shows "Error: " followed by the exception's own text.
            Ui.Run(() => ExceptionHandler.checkException(new ScreencastException(ScreencastException.ErrorCode.TheUserHasBeenDisabled, "Disabled."), false),
                Ui.MessageBox(text => Assert.Equal("Error: Disabled.", text)));
            // IncompleteRequest shows the general upload message instead of the exception's text.
            Ui.Run(() => ExceptionHandler.checkException(new ScreencastException(ScreencastException.ErrorCode.IncompleteRequest, "Cut."), false),
                Ui.MessageBox(text => Assert.Equal("Unable to upload the video to Screencast.com due to a problem", text)));
        }

        [Fact]
        public void PackageSetupAndTerminateLeaveTheSettingsAlone()
        {
            Settings("");
            string before = File.ReadAllText(_settingsFile);

            // Package install, uninstall and component shutdown must leave the settings file
            // byte-for-byte as it was.
            new CPackage().Install();
            new CPackage().Uninstall();
            _host.Load().TerminateComponent(componentTerminateType.componentTerminateShutdown);

            Assert.Equal(before, File.ReadAllText(_settingsFile));
        }
    }
}
