/*
 * Plugs a Screencast upload output into Snagit through COM. The host creates CScreencastCOMOutput
 * and passes itself in through InitializeComponent. It then hands over the preference and package
 * directories in SetComponentCategoryPreferences, which also loads the static Preferences and sets
 * the REST keys and API address. Output and the menu items all lead into DoOutput, which reloads
 * preferences and finds an account and auth code from a token file, the saved settings or a
 * LoginForm or FirstForm dialog. DoOutput then writes the selected document to a file and hands it
 * to an Uploader, which a field keeps so that CancelOutput and ToasterClicked can reach it later.
 * Preferences holds every setting as shared static state backed by one XML file, and
 * SetComponentCategoryPreferences must run first so that the file's path is known.
 */
namespace ObsaDex.Snagit.ScreencastOutput
{
    using System;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Xml;
    using Microsoft.Win32;
    using SNAGITLib;
    using ObsaDex.Screencast.Api;
    using ObsaDex.Screencast.Net.Rest;
    using ObsaDex.Snagit.ScreencastOutput.Properties;

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("672CDBDB-0270-4eb9-83EC-216377522D21")]
    public partial class CScreencastCOMOutput : MarshalByRefObject, IComponentInitialize, IComponentTerminate, IOutput2, IOutput, IOutputMenu,
        IPackageOptionsUI, IComponentWantsCategoryPreferences
    {
        #region FIELDS

        // HRESULT code.
        private const int E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// Replaced by each DoOutput call that gets past sign-in, and null until the first such
        /// call, so CancelOutput and ToasterClicked always act on the newest upload.
        /// </summary>
        private Uploader _uploader;

        /// <summary>
        /// Static, so every instance of this class shares the host pointer from the latest
        /// InitializeComponent call. The `as` cast leaves it null when the host object does not
        /// implement ISnagIt.
        /// </summary>
        private static ISnagIt _iSnagit;

        #endregion

        #region Constructors

        /// <summary>
        /// COM creates the class through its Guid, which needs this public parameterless
        /// constructor. All setup waits for InitializeComponent and
        /// SetComponentCategoryPreferences.
        /// </summary>
        public CScreencastCOMOutput()
        {
        }

        #endregion

        #region Events

        #region IComponentInitialize
        /// <summary>
        /// Called by the host application after it has instantiated the component.
        /// </summary> 
        /// <param name="obj">A COM pointer to the host application.</param>
        /// <param name="component">The component being initialized.</param>
        /// <param name="type">Indicates the type of initialization being performed.</param>
        // ReSharper disable once UnusedParameter.Global
        [ComVisible(true)]
        public void InitializeComponent(object obj, IComponent component, componentInitializeType type)
        {
            _iSnagit = obj as ISnagIt;
        }

        #endregion IComponentInitialize

        #region IComponentTerminate
        /// <summary>
        /// Called when the component is about to be removed.
        /// </summary>
        /// <param name="termType">Type of termination that is About to occur.</param>
        [ComVisible(true)]
        // ReSharper disable once UnusedParameter.Global
        public void TerminateComponent(componentTerminateType termType)
        {
            // No cleanup needed.
        }
        #endregion IComponentTerminate


        /// <summary>
        /// This function is used when the component needs category specific information (i.e. preferences directories, etc). 
        /// </summary>
        /// <param name="prefs"></param>
        // ReSharper disable once UnusedParameter.Global
        [ComVisible(true)]
        public void SetComponentCategoryPreferences(SnagItOutputPreferences prefs)
        {
            // Get preferences directory from component category object
            Preferences.PreferenceDirectory = prefs.PreferencesDir;
            // Runs after PreferenceDirectory is assigned, because that setter builds the settings
            // file path this read opens.
            Preferences.ReadXMLPrefs();

            // Get package directory from component category object.
            PackageDirectory = prefs.PackageDir;
            // The REST layer's static keys and address are set on each host call. The address used
            // below may already have been replaced by ReadXMLPrefs when the file holds an apiURL
            // value, so the read must come first.
            RestCall.ApiKey = ProgramSettings.ApiKey;
            RestCall.SecretKey = ProgramSettings.SecretKey;
            // Wraps the current ProgramSettings.ApiUrl in a provider that returns one fixed
            // address. The Uri constructor throws if the string is not absolute, which
            // EnsureFullURL guards against for values read from the file.
            ApiUrl.UrlProvider = new SnagitOutputUrlProvider(new Uri(ProgramSettings.ApiUrl));
        }

        #region IOutput

        /// <summary>
        /// Implements IOutput.Output using the clipboard type from the preferences.
        /// </summary> 
        /// 
        [ComVisible(true)]
        public void Output()
        {
            // ClipboardType is read here, before DoOutput reloads the file, so it holds the value
            // from the previous read.
            DoOutput(Preferences.ClipboardType);
        }

        #endregion IOutput

        #region IOutputMenu

        /// <summary>
        /// Implements IOutputMenu.GetOutputMenuData. This member is required.
        /// </summary>
        /// <returns></returns>
        [ComVisible(true)]
        public string GetOutputMenuData()
        {
            // Menu labels are localized resource strings placed straight into the XML label
            // attributes.
            string menuString = Resources.MENU_PUT_URL_CLIPBOARD;
            string menuStringEmbed = Resources.MENU_PUT_HTML_EMBED_CODE_CLIPBOARD;
            string menuStringHtml = Resources.MENU_PUT_HTML_WITH_THUMBNAIL_CLIPBOARD;
            string menuStringOptions = Resources.MENU_OPTIONS;

            // The ids here are the strings SelectOutputMenuItem switches on. Id 1 (URL) has no
            // case of its own there and falls to the Url default, and id 4 opens the options
            // dialog.
            string menu =
                "<menu> " +
                "<menuitem label=\"" + menuString + "\" id=\"1\" /> " +
                "<menuitem label=\"" + menuStringHtml + "\" id=\"2\" /> " +
                "<menuitem label=\"" + menuStringEmbed + "\" id=\"3\" />" +
                "<menuseparator /> " +
                "<menuitem label=\"" + menuStringOptions + "\" id=\"4\" />" +
                "</menu>";

            return menu;
        }

        /// <summary>
        /// Implements IOutputMenu.SelectOutputMenuItem. This member is required.
        /// </summary>
        /// <param name="id"></param>
        [ComVisible(true)]
        public void SelectOutputMenuItem(string id)
        {
            // The Options item never starts an upload.
            if (id == "4")
            {
                ShowPackageOptionsUI();
            }
            else
            {
                // Url is the starting value, so id 1 and any unmatched id upload with a URL on the
                // clipboard. For example, id "7" gives Url.
                Preferences.ClipboardEnum clipboardType = Preferences.ClipboardEnum.Url;

                switch (id)
                {
                    case "2":
                        clipboardType = Preferences.ClipboardEnum.Html;
                        break;
                    case "3":
                        clipboardType = Preferences.ClipboardEnum.Embed;
                        break;
                }

                // The menu choice applies to this one upload only and is not written to the saved
                // ClipboardType.
                DoOutput(clipboardType);
            }
        }

        #endregion IOutputMenu

        #region IPackageOptions

        /// <summary>
        /// Implements IPackageOptions.ShowPackageOptionsUI. This member is required.
        /// </summary>
        [ComVisible(true)]
        public void ShowPackageOptionsUI()
        {
            User user = new User();
            // A token file for the current user takes precedence over the e-mail stored in
            // preferences.
            AccountIdentifier account = OAuthTokenLoader.GetAccountIdentifierFromFile(user);

            if (account == null)
            {
                // With no token file, the account falls back to the saved e-mail, which is empty
                // after a reset to defaults.
                account = new AccountIdentifier(Preferences.Email, AccountIdentifier.IdentifierType.Email);
            }
            else
            {
                // A fresh auth code for the token account is fetched and saved before the form
                // opens, so the form and later uploads read the new value.
                Preferences.AuthCode = Helpers.GetAuthCode(account);
                Preferences.WriteXMLPrefs();
            }
            // The host's top-level window handle becomes the dialog's owner when a host pointer
            // exists; otherwise IntPtr.Zero is passed.
            using (OptionsForm optionF = new OptionsForm(account, user, _iSnagit != null ? (IntPtr)_iSnagit.TopLevelHWnd : IntPtr.Zero))
            {
                optionF.ShowDialog();
            }
        }

        #endregion IPackageOptions

        #region IOutput2

        /// <summary>
        /// Implements IOutput2.CancelOutput.This member is required.
        /// </summary>
        [ComVisible(true)]
        public void CancelOutput()
        {
            // Does nothing before the first upload has been created.
            if (_uploader != null)
            {
                _uploader.CancelUpload();
            }
        }

        /// <summary>
        /// Implements IOutput2.ToasterClicked. This member is required.
        /// </summary>
        [ComVisible(true)]
        public void ToasterClicked()
        {
            // Relies on DoOutput having run, since that is the only place _uploader is assigned.
            _uploader.ShowUrl();
        }

        #endregion IOutput2

        #endregion Events

        #region Methods

        /// <summary>
        /// Resolves credentials first and only then touches the host document. It reloads
        /// preferences, picks an account (token file first, then the saved e-mail) and gets an auth
        /// code unless a remembered one exists. It then exports the document and starts the upload.
        /// A cancelled dialog or an empty code returns early, with no upload and no error for the
        /// host.
        /// </summary>
        private void DoOutput(Preferences.ClipboardEnum clipboardType)
        {
            // Reloaded so that values saved by the options or login forms since the last call take
            // effect.
            Preferences.ReadXMLPrefs();
            string email = Preferences.Email;
            string authCode = Preferences.AuthCode;
            // A token file account wins; otherwise an e-mail account is built from the saved
            // address.
            AccountIdentifier account = OAuthTokenLoader.GetAccountIdentifierFromFile(new User()) ?? new AccountIdentifier(email, AccountIdentifier.IdentifierType.Email);
            // The saved code is reused only when RememberMe is true and the code is non-empty.
            // Every other case gets a new code here.
            if (!Preferences.RememberMe || String.IsNullOrEmpty(Preferences.AuthCode))
            {
                // A token file account gets its code from the service without a dialog, and the
                // code is saved at once.
                if (account.Type == AccountIdentifier.IdentifierType.ConnectId)
                {
                    Preferences.AuthCode = authCode = Helpers.GetAuthCode(account);
                    Preferences.WriteXMLPrefs();
                }
                else
                {
                    // CreatedSnagitFolder decides which dialog appears: LoginForm when it is true,
                    // FirstForm otherwise. Cancelling either one returns without uploading.
                    if (Preferences.CreatedSnagitFolder)
                    {
                        using (LoginForm loginF = new LoginForm(false))
                        {
                            if (loginF.ShowDialog() != DialogResult.OK)
                                return;
                            email = loginF.Email;
                            authCode = loginF.AuthCode;
                        }
                    }
                    else
                    {
                        using (FirstForm f = new FirstForm())
                        {
                            if (f.ShowDialog() != DialogResult.OK)
                                return;
                            email = f.Email;
                            authCode = f.AuthCode;
                        }
                    }

                    // The e-mail entered in the dialog replaces the earlier account for this
                    // upload.
                    account = new AccountIdentifier(email, AccountIdentifier.IdentifierType.Email);
                }
            }

            // An empty code, for example from a LoginForm closed by Cancel, ends the call without
            // uploading.
            if (string.IsNullOrEmpty(authCode))
            {
                return;
            }

            // A new Uploader is created for every call, and the previous one is no longer
            // reachable through the field.
            _uploader = new Uploader(account, authCode);

            // Both checks read the host's selected document. A document of any other type fails
            // both and leads to the COM error below.
            var isVideo = _iSnagit.SelectedDocument.DocumentType == snagDocumentType.snagDocumentTypeVideo;
            var isImage = _iSnagit.SelectedDocument.DocumentType == snagDocumentType.snagDocumentTypeImage;
            // Short-circuiting picks one exporter: a video tries only the MP4 export and an image
            // only the image save. If the matching export gives no path, or the type is neither,
            // the host receives E_FAIL with the general error text.
            if ((!(isVideo && GetVideoFilePath(out var filePath))) && (!(isImage && GetImageFilePath(out filePath))))
            {
                throw new COMException(Resources.ERROR_GENERAL, E_FAIL);
            }

            var extension = Path.GetExtension(filePath);

            // An image type that counts as viewable but is missing from GetExtensionForFileType
            // gives a temp name with no extension and ends here.
            if (string.IsNullOrEmpty(extension))
            {
                throw new COMException(Resources.ERROR_GENERAL, E_FAIL);
            }

            // The comparison is case-insensitive, so ".GIF" also matches. A GIF is uploaded as an
            // image and does not get the async output below.
            if (extension.ToLower() == ".gif")
            {
                isVideo = false;
            }

            // Only video uploads receive the host's async output interface; the cast yields null
            // when the host lacks it.
            if (isVideo)
            {
                _uploader.SetAsyncOutput(_iSnagit as ISnagItAsyncOutput);
            }

            // Every upload gets the status reporter. The flag is true only when the host
            // implements ISnagIt2 and reports that the call came from the editor.
            _uploader.SetStatusReporter(
                _iSnagit as ISnagitStatusReporterOutput,
                _iSnagit is ISnagIt2 snagit2 && snagit2.IsFromEditor);
            // Receives the clipboard choice and the video flag after the GIF override.
            _uploader.Upload(filePath, clipboardType, isVideo);
        }

        /// <summary>
        /// Asks a video document to put an MP4 file path into filePath. When the document is not a
        /// video document, the null-conditional skips the call and the empty string yields false.
        /// </summary>
        private bool GetVideoFilePath(out string filePath)
        {
            filePath = string.Empty;
            (_iSnagit.SelectedDocument as ISnagItVideoDocument)?.GetFile(
                ref filePath,
                snagVideoFileType.snagVideoFileTypeMP4,
                null);
            return !string.IsNullOrEmpty(filePath);
        }

        /// <summary>
        /// Returns false only when the selected document is not an image document. Otherwise it
        /// saves to a new temp file named by a fresh Guid, so repeated uploads write distinct
        /// files.
        /// </summary>
        private bool GetImageFilePath(out string filePath)
        {
            // A viewable type is kept and any other is saved as PNG, to a new temp file.
            filePath = string.Empty;
            var imageDoc = _iSnagit.SelectedDocument as ISnagItImageDocument;
            if (imageDoc == null)
            {
                return false;
            }
            // For example, a TIFF document is not viewable, so it is saved as PNG under a .png
            // name, while a JPEG keeps its type and gets .jpg.
            snagImageFileType fileType = IsViewableImageType(imageDoc.ImageFileType) ? imageDoc.ImageFileType : snagImageFileType.snagImageFileTypePNG;
            filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + GetExtensionForFileType(fileType));
            // The host writes the file; the returned path points to that new copy, not to the
            // document's own file.
            imageDoc.SaveImage(filePath, fileType);
            return true;
        }

        /// <summary>
        /// Maps an image type to the extension used in the temp file name. An unlisted type returns
        /// null, which the string concatenation in GetImageFilePath treats as empty.
        /// </summary>
        private static string GetExtensionForFileType(snagImageFileType imageFileType)
        {
            switch (imageFileType)
            {
                case snagImageFileType.snagImageFileTypeBMP:
                    return ".bmp";
                case snagImageFileType.snagImageFileTypeGIF:
                    return ".gif";
                case snagImageFileType.snagImageFileTypeJPEG:
                    return ".jpg";
                case snagImageFileType.snagImageFileTypePNG:
                    return ".png";
                case snagImageFileType.snagImageFileTypeTIFF:
                    return ".tif";
                case snagImageFileType.snagImageFileTypeEMF:
                    return ".emf";
                case snagImageFileType.snagImageFileTypeEPS:
                    return ".eps";
                case snagImageFileType.snagImageFileTypeWMF:
                    return ".wmf";
                case snagImageFileType.snagImageFileTypeTarga:
                    return ".tga";
                case snagImageFileType.snagImageFileTypeSUN:
                    return ".ras";
                case snagImageFileType.snagImageFileTypeOS2:
                    return ".os2";
                case snagImageFileType.snagImageFileTypeWin95:
                    return ".wfx";
                case snagImageFileType.snagImageFileTypePSD:
                    return ".psd";
                case snagImageFileType.snagImageFileTypeICO:
                    return ".ico";
                case snagImageFileType.snagImageFileTypeCUR:
                    return ".cur";
                case snagImageFileType.snagImageFileTypePDF:
                    return ".pdf";
                case snagImageFileType.snagImageFileTypeSNAG:
                    return ".snag";
                case snagImageFileType.snagImageFileTypeMHT:
                    return ".mht";
                case snagImageFileType.snagImageFileTypeWPG:
                    return ".wpg";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Checks whether the image type can be viewed directly.
        /// </summary>
        /// <param name="imageFileType"></param>
        /// <returns></returns>
        private static bool IsViewableImageType(snagImageFileType imageFileType)
        {
            // Lists the types that are converted to PNG. Every other value, including BMP, GIF,
            // JPEG and PNG, counts as viewable and is uploaded in its own format.
            switch (imageFileType)
            {
                case snagImageFileType.snagImageFileTypeCUR:
                case snagImageFileType.snagImageFileTypeEMF:
                case snagImageFileType.snagImageFileTypeEPS:
                case snagImageFileType.snagImageFileTypeICO:
                case snagImageFileType.snagImageFileTypeMHT:
                case snagImageFileType.snagImageFileTypeOS2:
                case snagImageFileType.snagImageFileTypePDF:
                case snagImageFileType.snagImageFileTypePSD:
                case snagImageFileType.snagImageFileTypeSUN:
                case snagImageFileType.snagImageFileTypeSNAG:
                case snagImageFileType.snagImageFileTypeTarga:
                case snagImageFileType.snagImageFileTypeTIFF:
                case snagImageFileType.snagImageFileTypeWin95:
                case snagImageFileType.snagImageFileTypeWMF:
                case snagImageFileType.snagImageFileTypeWPG:
                    return false;
                default:
                    return true;
            }
        }

        #endregion Methods

        #region Properties
        /// <summary>
        /// Where the output's package is.
        /// </summary>
        public static String PackageDirectory { get; private set; }

        #endregion Properties
    }

    /// <summary>
    /// Second COM class, registered under its own Guid, for package setup. Both install hooks have
    /// empty bodies, so installing or removing the package runs no code of this class.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("2A235D7E-0358-40e2-B51A-DE22F8F5C50D")]
    public class CPackage : MarshalByRefObject, IPackageSetup
    {
        public CPackage()
        {
        }

        #region IPackageSetup Implementation

        /// <summary>
        /// Called after the file and Registry setup is complete during package install.
        /// </summary>
        [ComVisible(true)]
        // ReSharper disable once UnusedMember.Global
        public void Install()
        {
        }

        /// <summary>
        /// Called after the file and Registry changes will be removed during package uninstall.
        /// </summary>
        [ComVisible(true)]
        // ReSharper disable once UnusedMember.Global
        public void Uninstall()
        {
        }

        #endregion IPackageSetup Implementation
    }

    /// <summary>
    /// Modal e-mail and password dialog used by DoOutput. It closes with OK only after the service
    /// has accepted the credentials and filled Email and AuthCode.
    /// </summary>
    public class LoginForm : Form
    {

        #region Designer Generated Code
        private System.ComponentModel.IContainer components;
        #endregion

        #region Forms controls
        private TextBox _passwordTextbox;
        private TextBox _emailTextbox;
        private Button _sendButton;
        private Label _emailLabel;
        private Label _passwordLabel;
        private CheckBox _rememberCheck;
        private GroupBox _groupBox;
        private Label _loginErrorLabel;
        private Button _cancelButton;
        private LinkLabel _forgotPassLabel;
        #endregion

        /// <summary>
        /// Stay null until a successful sign-in fills them or Cancel sets them to empty.
        /// </summary>
        public string Email { get; private set; }
        public string AuthCode { get; private set; }

        /// <summary>
        /// createdFromOptions only changes the title and button text to the sign-in wording; the
        /// sign-in steps are the same.
        /// </summary>
        public LoginForm(bool createdFromOptions)
        {
            InitializeComponent();
            if (createdFromOptions)
            {
                this.Text = Resources.SIGN_IN_TO_SCREENCAST;
                _sendButton.Text = Resources.SIGN_IN;
            }
        }

        /// <summary>
        /// Sealed override of Text, so the constructor's assignment calls a member that no subclass
        /// can replace.
        /// </summary>
        public sealed override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        private void _sendButton_Click(object sender, EventArgs e)
        {
            try
            {
                string authCode;
                // LoginCorrect fetches the code from the service; false means the service denied
                // access.
                if (LoginCorrect(out authCode))
                {
                    AuthCode = authCode;
                    Email = _emailTextbox.Text;
                    // With the box checked, a second auth code is requested with the password and
                    // stored together with the e-mail and RememberMe.
                    if (_rememberCheck.Checked)
                    {
                        Preferences.RememberMe = true;
                        Preferences.Email = Email;
                        Preferences.AuthCode = Helpers.GetAuthCode(new AccountIdentifier(Email, AccountIdentifier.IdentifierType.Email), _passwordTextbox.Text);
                    }
                    // Written even when the box is unchecked, saving whatever the static values
                    // hold at that moment.
                    Preferences.WriteXMLPrefs();
                    // Setting DialogResult on a modal form closes it, and ShowDialog in DoOutput
                    // then returns OK.
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    _loginErrorLabel.Visible = true;
                    // None keeps the dialog open after a failed sign-in; the send button has no
                    // DialogResult of its own, since setting one closes a modal form at once.
                    DialogResult = DialogResult.None;
                }
            }
            catch (ScreencastException ex)
            {
                // AccessDenied can still arrive from the remember-me call, which LoginCorrect does
                // not cover, and it shows the same inline error.
                if (ex.Code == ScreencastException.ErrorCode.AccessDenied)
                {
                    _loginErrorLabel.Visible = true;
                }
                else if (ex.Code == ScreencastException.ErrorCode.IncompleteRequest)
                {
                    MessageBox.Show(Resources.ERROR_OCCURED_WHILE_CONNECTING_SCREENCAST, Resources.TITLE_ERROR);
                }
                else
                {
                    // Other codes go to the shared handler. The dialog stays open because
                    // DialogResult is left unchanged.
                    ExceptionHandler.checkException(ex, false);
                }
            }
            catch (WebException)
            {
                // A network failure shows a message and leaves the dialog open for another
                // attempt.
                MessageBox.Show(Resources.ERROR_CONNECTION_PROBLEM, Resources.TITLE_ERROR);
            }
        }

        /// <summary>
        /// A wrong e-mail or password (AccessDenied) is turned into false here. Any other failure
        /// reaches the ScreencastException and WebException handlers in _sendButton_Click.
        /// </summary>
        private bool LoginCorrect(out string authCode)
        {
            // Reloads settings before the request so the REST address from the file is already in
            // ProgramSettings.
            Preferences.ReadXMLPrefs();
            authCode = String.Empty;
            try
            {
                AccountIdentifier account = new AccountIdentifier(_emailTextbox.Text, AccountIdentifier.IdentifierType.Email);
                authCode = Helpers.GetAuthCode(account, _passwordTextbox.Text);
                // Hides the error label again when a success follows an earlier failure.
                _loginErrorLabel.Visible = false;
                return true;
            }
            catch (ScreencastException ex) when (ex.Code == ScreencastException.ErrorCode.AccessDenied)
            {
                return false;
            }
        }

        private void linkLabelForgot_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Reloaded so that the link uses the redirect base from the file, or the default when
            // none is stored.
            Preferences.ReadXMLPrefs();
            System.Diagnostics.Process.Start(Preferences.ForgotPassword.AbsoluteUri);
        }

        /// <summary>
        /// Selecting all text on focus lets the user type a new value over the old one.
        /// </summary>
        private void TextBox_Enter(object sender, EventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        /// <summary>
        /// The button's DialogResult of Cancel closes the dialog; this handler only clears the
        /// outputs.
        /// </summary>
        private void _cancelButton_Click(object sender, EventArgs e)
        {
            Email = String.Empty;
            AuthCode = String.Empty;
        }

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer Generated Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            _passwordTextbox = new System.Windows.Forms.TextBox();
            _emailTextbox = new System.Windows.Forms.TextBox();
            _sendButton = new System.Windows.Forms.Button();
            _emailLabel = new System.Windows.Forms.Label();
            _passwordLabel = new System.Windows.Forms.Label();
            _rememberCheck = new System.Windows.Forms.CheckBox();
            _groupBox = new System.Windows.Forms.GroupBox();
            _loginErrorLabel = new System.Windows.Forms.Label();
            _cancelButton = new System.Windows.Forms.Button();
            _forgotPassLabel = new System.Windows.Forms.LinkLabel();
            _groupBox.SuspendLayout();
            SuspendLayout();
            // 
            // _passwordTextbox
            // 
            resources.ApplyResources(_passwordTextbox, "_passwordTextbox");
            _passwordTextbox.Name = "_passwordTextbox";
            _passwordTextbox.Enter += new System.EventHandler(TextBox_Enter);
            // 
            // _emailTextbox
            // 
            resources.ApplyResources(_emailTextbox, "_emailTextbox");
            _emailTextbox.Name = "_emailTextbox";
            _emailTextbox.Enter += new System.EventHandler(TextBox_Enter);
            // 
            // _sendButton
            // 
            resources.ApplyResources(_sendButton, "_sendButton");
            _sendButton.Name = "_sendButton";
            _sendButton.UseVisualStyleBackColor = true;
            _sendButton.Click += new System.EventHandler(this._sendButton_Click);
            // 
            // _emailLabel
            // 
            resources.ApplyResources(_emailLabel, "_emailLabel");
            _emailLabel.Name = "_emailLabel";
            // 
            // _passwordLabel
            // 
            resources.ApplyResources(_passwordLabel, "_passwordLabel");
            _passwordLabel.Name = "_passwordLabel";
            // 
            // _rememberCheck
            // 
            resources.ApplyResources(_rememberCheck, "_rememberCheck");
            _rememberCheck.Name = "_rememberCheck";
            _rememberCheck.UseVisualStyleBackColor = true;
            // 
            // _groupBox
            // 
            resources.ApplyResources(_groupBox, "_groupBox");
            _groupBox.Controls.Add(_loginErrorLabel);
            _groupBox.Controls.Add(_passwordLabel);
            _groupBox.Controls.Add(_emailLabel);
            _groupBox.Controls.Add(_emailTextbox);
            _groupBox.Controls.Add(_passwordTextbox);
            _groupBox.Name = "_groupBox";
            _groupBox.TabStop = false;
            // 
            // _loginErrorLabel
            // 
            resources.ApplyResources(_loginErrorLabel, "_loginErrorLabel");
            _loginErrorLabel.ForeColor = System.Drawing.Color.Red;
            _loginErrorLabel.Name = "_loginErrorLabel";
            // 
            // _cancelButton
            // 
            resources.ApplyResources(_cancelButton, "_cancelButton");
            _cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _cancelButton.Name = "_cancelButton";
            _cancelButton.UseVisualStyleBackColor = true;
            _cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // _forgotPassLabel
            // 
            resources.ApplyResources(_forgotPassLabel, "_forgotPassLabel");
            _forgotPassLabel.ActiveLinkColor = System.Drawing.Color.Black;
            _forgotPassLabel.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            _forgotPassLabel.LinkColor = System.Drawing.Color.Blue;
            _forgotPassLabel.Name = "_forgotPassLabel";
            _forgotPassLabel.TabStop = true;
            _forgotPassLabel.VisitedLinkColor = System.Drawing.Color.Purple;
            _forgotPassLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelForgot_LinkClicked);
            // 
            // LoginForm
            // 
            AcceptButton = _sendButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = _cancelButton;
            Controls.Add(_forgotPassLabel);
            Controls.Add(_rememberCheck);
            Controls.Add(_cancelButton);
            Controls.Add(_groupBox);
            Controls.Add(_sendButton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            _groupBox.ResumeLayout(false);
            _groupBox.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion
    }

    /// <summary>
    /// This class provides settings for our program. Some can be read from a config file, 
    /// but others must be directly embedded into the source code.
    /// </summary>
    public static class ProgramSettings
    {
        /// <summary>
        /// Our API key, which identifies the application.
        /// This is NOT what a particular user uses to log into their account, 
        /// it is our APPLICATION'S API KEY.
        /// </summary> 
        public static String ApiKey
        {
            get
            {
                // Lower-cased on every read; SetComponentCategoryPreferences passes the result to
                // RestCall.ApiKey.
                return "YOUR-API-KEY".ToLower();
            }
        }

        /// <summary>
        /// This secret key is used along our api key and the account authCode to identify our 
        /// application to screencast. This is a secret identifier, just like the password, so this key
        /// will need to be secure.
        /// </summary> 
        public static String SecretKey
        {
            get
            {
                // Lower-cased on every read and passed to RestCall.SecretKey next to the API key.
                return "YOUR-SECRET-KEY".ToLower();
            }
        }

        /// <summary>
        /// Settable because ReadXMLPrefs replaces it with the file's apiURL value before
        /// SetComponentCategoryPreferences builds the URL provider from it.
        /// </summary>
        public static String ApiUrl { get; set; } = "https://www.screencast.com/api/rest.ashx";

        public static int MaxThumbnailSize { get; } = 100;
    }

    /// <summary>
    /// This class handles the input/output of the user preferences for the program.
    /// </summary>
    public static class Preferences
    {
        #region Constants
        /// <summary>
        /// Combined with PreferenceDirectory into _prefsPathWithFileName. Until the directory is
        /// set that path is null, File.Exists returns false, and ReadXMLPrefs keeps the defaults.
        /// </summary>
        private static readonly String _settingsFileName = "ScreencastOutputSettings.xml";
        private static string _prefsPathWithFileName; // _preferenceDirectory + _settingsFileName

        /// <summary>
        /// Default base for the help links. WriteXMLPrefs stores an empty redirect when the current
        /// value equals it, so only a custom base is kept in the file.
        /// </summary>
        private static readonly String _defaultRedirectPage = "http://screencast.com/redirect.ashx?target=";
        #endregion
        #region Fields

        private static String _preferencesDirectory;
        #endregion

        #region Properties

        /// <summary>
        /// Preferences directory. Used when reading or writing 
        /// preferences for the output package.
        /// Setting this property also sets the path of the settings file.
        /// </summary>
        public static String PreferenceDirectory
        {
            // The getter is private, so code outside this class can only assign the directory.
            private get { return _preferencesDirectory; }
            set
            {
                _preferencesDirectory = value;
                // Path.Combine throws on a null directory, so the host must supply one.
                _prefsPathWithFileName = Path.Combine(_preferencesDirectory, _settingsFileName);
            }
        }
        /// <summary>
        /// Authorization code for the Screencast account.
        /// </summary>
        public static String AuthCode { get; set; }

        /// <summary>
        /// The e-mail of the Screencast account.
        /// </summary>
        public static String Email { get; set; }

        /// <summary>
        /// This is the last folder used when uploading by this screencast component.
        /// </summary> 
        public static String DefaultFolder { get; set; }

        /// <summary>
        /// The base url of the server
        /// </summary>
        private static String ApiURL { get; set; }

        /// <summary>
        /// The base URL used when creating redirect links.
        /// </summary>
        private static String RedirectPage { get; set; }

        /// <summary>
        /// DoOutput reuses the saved AuthCode only while this is true.
        /// </summary>
        public static Boolean RememberMe { get; set; }

        /// <summary>
        /// This is a preference bool that indicates whether the prompting window is used.
        /// </summary> 
        public static Boolean PromptForFileName { get; set; }

        /// <summary>
        /// Whether the Snagit folder has been created; decides which sign-in form is shown.
        /// </summary> 
        public static Boolean CreatedSnagitFolder { get; set; }

        /// <summary>
        /// Whether to show the comment blurb in copied html.
        /// </summary>
        public static Boolean ShowComments { get; set; }

        /// <summary>
        /// Allow general public to post comments on this video.
        /// </summary>
        public static Boolean AllowCommentPosting { get; set; }

        /// <summary>
        /// Whether to notify about comments via e-mail.
        /// </summary>
        public static Boolean NotifyCommentsViaEmail { get; set; }

        /// <summary>
        ///  Whether to show the viewer on the video page.
        /// </summary>
        public static Boolean SendViewable { get; set; }

        /// <summary>
        /// What to put on the clipboard when the process is over.
        /// </summary> 
        public static ClipboardEnum ClipboardType { get; set; }

        /// <summary>
        /// Each link appends a fixed target name to RedirectPage, so ReadXMLPrefs must already have
        /// made that base absolute. This is why the forgot-password handler reloads first.
        /// </summary>
        public static Uri ForgotPassword => new Uri(RedirectPage + "resetpw");
        public static Uri TermsOfService => new Uri(RedirectPage + "tos");
        public static Uri PrivacyPolicy => new Uri(RedirectPage + "privacy");

        #endregion

        #region PublicMethods
        /// <summary>
        /// Resets every value to defaults and then applies what the file holds. A missing file
        /// leaves only defaults, and any failure resets to defaults again instead of throwing.
        /// Afterwards the API address is pushed into ProgramSettings and the redirect base is made
        /// absolute.
        /// </summary>
        public static void ReadXMLPrefs()
        {
            try
            {
                SetDefaults();
                if (!File.Exists(_prefsPathWithFileName))
                {
                    return;
                }

                // DTD processing is set to ignore and no resolver is given, so the reader loads no
                // external DTDs or entities.
                XMLPrefsIterator(new XmlTextReader(_prefsPathWithFileName) { XmlResolver = null, DtdProcessing = DtdProcessing.Ignore });

            }
            catch (Exception)
            {
                SetDefaults();
            }

            // An empty or missing apiURL leaves ProgramSettings.ApiUrl as it was.
            if (!String.IsNullOrEmpty(ApiURL))
            {
                ProgramSettings.ApiUrl = EnsureFullURL(ApiURL);
            }
            // An empty redirect value in the file goes back to the default base.
            RedirectPage = !String.IsNullOrEmpty(RedirectPage) ? EnsureFullURL(RedirectPage) : _defaultRedirectPage;
        }

        /// <summary>
        /// Rewrites the whole file from the current static values, creating the directory and file
        /// first if needed. An error while writing deletes the partly written file, so the next
        /// read falls back to defaults.
        /// </summary>
        public static void WriteXMLPrefs()
        {
            if (!Directory.Exists(PreferenceDirectory))
            {
                Directory.CreateDirectory(PreferenceDirectory);
            }
            if (!File.Exists(_prefsPathWithFileName))
            {
                // File.Create returns an open stream; closing it right away frees the file for the
                // writer below.
                File.Create(_prefsPathWithFileName).Close();
            }
            // The writer replaces the file's contents, so only the elements written below remain.
            var wtr = new XmlTextWriter(_prefsPathWithFileName, System.Text.Encoding.UTF8);

            try
            {
                wtr.Formatting = Formatting.Indented;
                wtr.WriteStartElement("output_config");

                wtr.WriteStartElement("authcode");
                wtr.WriteAttributeString("value", AuthCode);
                wtr.WriteEndElement();

                wtr.WriteStartElement("email");
                wtr.WriteAttributeString("value", Email);
                wtr.WriteEndElement();

                wtr.WriteStartElement("default_folder");
                wtr.WriteAttributeString("value", DefaultFolder);
                wtr.WriteEndElement();

                wtr.WriteStartElement("remember_me");
                wtr.WriteAttributeString("value", Convert.ToString(RememberMe));
                wtr.WriteEndElement();

                wtr.WriteStartElement("prompt_filename");
                wtr.WriteAttributeString("value", Convert.ToString(PromptForFileName));
                wtr.WriteEndElement();

                wtr.WriteStartElement("created_snagit_folder");
                wtr.WriteAttributeString("value", Convert.ToString(CreatedSnagitFolder));
                wtr.WriteEndElement();

                wtr.WriteStartElement("clipboard");
                wtr.WriteAttributeString("value", ClipboardType.ToString());
                wtr.WriteEndElement();

                wtr.WriteStartElement("show_comments");
                wtr.WriteAttributeString("value", Convert.ToString(ShowComments));
                wtr.WriteEndElement();

                wtr.WriteStartElement("allow_comment_posting");
                wtr.WriteAttributeString("value", Convert.ToString(AllowCommentPosting));
                wtr.WriteEndElement();

                wtr.WriteStartElement("notify_comments_via_email");
                wtr.WriteAttributeString("value", Convert.ToString(NotifyCommentsViaEmail));
                wtr.WriteEndElement();

                wtr.WriteStartElement("send_viewable");
                wtr.WriteAttributeString("value", Convert.ToString(SendViewable));
                wtr.WriteEndElement();

                wtr.WriteStartElement("apiURL");
                // ApiURL is set only from the file, so this writes back the value that was last
                // read.
                wtr.WriteAttributeString("value", ApiURL);
                wtr.WriteEndElement();

                wtr.WriteStartElement("redirect");
                wtr.WriteAttributeString("value", (RedirectPage == _defaultRedirectPage ? "" : RedirectPage));
                wtr.WriteEndElement();

                wtr.WriteEndElement();
                wtr.Close();
            }
            catch (Exception)
            {
                wtr.Close();
                File.Delete(_prefsPathWithFileName);
            }
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Leaves ApiURL untouched, so a value read earlier survives a reset and is applied again
        /// by ReadXMLPrefs.
        /// </summary>
        private static void SetDefaults()
        {
            AuthCode = String.Empty;
            Email = String.Empty;
            DefaultFolder = String.Empty;
            RememberMe = false;
            PromptForFileName = false;
            CreatedSnagitFolder = false;
            ClipboardType = ClipboardEnum.Url;
            ShowComments = true;
            AllowCommentPosting = true;
            NotifyCommentsViaEmail = false;
            SendViewable = true;
            RedirectPage = _defaultRedirectPage;
        }

        /// <summary>
        /// Get the values of screencast preferences.
        /// </summary>
        /// <param name="rdr">List of all preferences that the Screencast output plugin uses</param>
        private static void XMLPrefsIterator(XmlTextReader rdr)
        {
            // Elements with unknown names are skipped. A boolean value that Convert.ToBoolean
            // cannot parse throws, and the catch then resets everything to defaults, including
            // values already read. A missing attribute gives null, which Convert.ToBoolean turns
            // into false.
            try
            {
                while (rdr.Read())
                {
                    if (rdr.NodeType == XmlNodeType.Element)
                    {
                        switch (rdr.Name)
                        {
                            case "authcode":
                                {
                                    AuthCode = rdr.GetAttribute("value");
                                    break;
                                }
                            case "email":
                                {
                                    Email = rdr.GetAttribute("value");
                                    break;
                                }
                            case "default_folder":
                                {
                                    DefaultFolder = rdr.GetAttribute("value");
                                    break;
                                }
                            case "remember_me":
                                {
                                    RememberMe = Convert.ToBoolean(rdr.GetAttribute("value"));
                                    break;
                                }
                            case "prompt_filename":
                                {
                                    PromptForFileName = Convert.ToBoolean(rdr.GetAttribute("value"));
                                    break;
                                }
                            case "created_snagit_folder":
                                {
                                    CreatedSnagitFolder = Convert.ToBoolean(rdr.GetAttribute("value"));
                                    break;
                                }
                            case "clipboard":
                                {
                                    try
                                    {
                                        // An invalid or missing clipboard name falls back to Url
                                        // without discarding the other values, unlike a bad
                                        // boolean entry.
                                        ClipboardType = (ClipboardEnum)Enum.Parse(typeof(ClipboardEnum), rdr.GetAttribute("value"));
                                    }
                                    catch
                                    {
                                        ClipboardType = ClipboardEnum.Url;
                                    }
                                    break;
                                }
                            case "show_comments":
                                {
                                    ShowComments = Convert.ToBoolean(rdr.GetAttribute("value"));
                                    break;
                                }
                            case "allow_comment_posting":
                                {
                                    AllowCommentPosting = Convert.ToBoolean(rdr.GetAttribute("value"));
                                    break;
                                }
                            case "notify_comments_via_email":
                                {
                                    NotifyCommentsViaEmail = Convert.ToBoolean(rdr.GetAttribute("value"));
                                    break;
                                }
                            case "send_viewable":
                                {
                                    SendViewable = Convert.ToBoolean(rdr.GetAttribute("value"));
                                    break;
                                }
                            case "apiURL":
                                {
                                    ApiURL = rdr.GetAttribute("value");
                                    break;
                                }
                            case "redirect":
                                {
                                    RedirectPage = rdr.GetAttribute("value");
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception)
            {
                SetDefaults();
            }
            finally
            {
                // Closes the reader on both the success and the failure path, releasing the
                // settings file.
                rdr.Close();
            }

        }

        private static String EnsureFullURL(String url)
        {
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                url = "http://" + url;
            }

            return url;
        }
        #endregion

        #region Enums
        /// <summary>
        /// The file stores the names, for example "Html". The numeric values matter only for
        /// casting, with Url = 0 as the default.
        /// </summary>
        public enum ClipboardEnum
        {
            Url = 0,
            Embed,
            Html
        }
        #endregion
    }

    /// <summary>
    /// Returns the same fixed API Uri on every call. A later change to ProgramSettings.ApiUrl needs
    /// a new provider, as SetComponentCategoryPreferences creates on each call.
    /// </summary>
    public class SnagitOutputUrlProvider : ObsaDex.Net.Rest.IRestApiUrlProvider
    {
        private readonly Uri _api;

        public SnagitOutputUrlProvider(Uri apiLocation)
        {
            _api = apiLocation;
        }
        public Uri ProvideUrl()
        {
            return _api;
        }
    }


    /// <summary>
    /// Shows the message owned by a hidden top-most form created for this call, so the box appears
    /// above other windows. The form is disposed once the box closes.
    /// </summary>
    public static class TopMostMessageBox
    {
        public static void Show(string message, string title, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            using (var topMostForm = new Form())
            {
                topMostForm.TopMost = true;
                MessageBox.Show(topMostForm, message, title, buttons);
            }
        }
    }
}
