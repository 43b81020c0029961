/*
 * Shows which account is signed in and offers a sign-in link, the default folder choice with
 * folder creation, and the clipboard format, all kept in the static Preferences. The constructor
 * loads the saved preferences and shows the account state. Folders are fetched from the server
 * only once the form is on screen, and again after a successful sign-in. OK reloads the
 * preferences file, then writes the folder and clipboard choice back; Cancel has no handler and
 * writes nothing.
 */
namespace ObsaDex.Snagit.ScreencastOutput
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Windows.Forms;
    using ObsaDex.Screencast.Api;
    using ObsaDex.Snagit.ScreencastOutput.Properties;

    /// <summary>
    /// The output's options: the account, the default folder and what goes on the clipboard.
    /// </summary>
    public class OptionsForm : Form
    {
        #region Designer Generated Code
        private System.ComponentModel.IContainer components;
        #endregion

        #region Forms controls
        private GroupBox _accountGroupBox;
        private Label _emailLabel;
        private LinkLabel _signInLink;
        private GroupBox _folderGroupBox;
        private ComboBox _folderCombo;
        private TextBox _newFolderTextbox;
        private Button _createFolderButton;
        private GroupBox _clipboardGroupBox;
        private RadioButton _urlRadio;
        private RadioButton _htmlRadio;
        private RadioButton _embedRadio;
        private Button _okButton;
        private Button _cancelButton;
        private ToolTip _toolTip;
        #endregion

        private readonly User _user;
        private readonly IntPtr _owner;

        /// <summary>
        /// The account comes from the caller, but the auth code is always taken from the saved
        /// preferences, so an AuthCode already set on the given user is overwritten.
        /// </summary>
        public OptionsForm(AccountIdentifier account, User user, IntPtr owner)
        {
            InitializeComponent();
            _owner = owner;
            _user = user;
            // Must run before the AuthCode and ClipboardType reads below, which take their values
            // from the loaded preferences.
            Preferences.ReadXMLPrefs();
            _user.Account = account;
            _user.AuthCode = Preferences.AuthCode;
            _urlRadio.Text = Resources.MENU_PUT_URL_CLIPBOARD;
            _htmlRadio.Text = Resources.MENU_PUT_HTML_WITH_THUMBNAIL_CLIPBOARD;
            _embedRadio.Text = Resources.MENU_PUT_HTML_EMBED_CODE_CLIPBOARD;
            // Exactly one radio is checked for each of the three known values; with any other
            // value none is checked, and OK then saves Url, the fallback of its choice.
            _urlRadio.Checked = Preferences.ClipboardType == Preferences.ClipboardEnum.Url;
            _htmlRadio.Checked = Preferences.ClipboardType == Preferences.ClipboardEnum.Html;
            _embedRadio.Checked = Preferences.ClipboardType == Preferences.ClipboardEnum.Embed;
            _signInLink.Text = Resources.SIGN_IN;
            _createFolderButton.Image = Resources.newFolder;
            _toolTip.SetToolTip(_createFolderButton, Resources.TOOL_TIP_CREATE_NEW_FOLDER);
            // Sets only the sign-in state here; the folder list waits for the Shown event, so the
            // form is visible while folders load.
            ShowAccount();
        }

        /// <summary>
        /// The host's window owns the dialog when its handle is given.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                if (_owner != IntPtr.Zero)
                {
                    createParams.Parent = _owner;
                }
                return createParams;
            }
        }

        /// <summary>
        /// Both a non-empty auth code and a non-empty identifier are needed; if either is missing,
        /// the email is hidden, the sign-in link is shown and folder creation is disabled.
        /// </summary>
        private bool SignedIn => !String.IsNullOrEmpty(_user.AuthCode) && !String.IsNullOrEmpty(_user.Account.Identifier);

        private void ShowAccount()
        {
            _emailLabel.Text = _user.Account.Identifier;
            _emailLabel.Visible = SignedIn;
            _signInLink.Visible = !SignedIn;
            _newFolderTextbox.Enabled = _createFolderButton.Enabled = SignedIn;
        }

        /// <summary>
        /// Fills the folder list, showing LOADING_DOT_DOT while the account's folders load.
        /// </summary>
        private void LoadFolders()
        {
            _folderCombo.Items.Clear();
            // Signed out, the list stays empty, so SelectedItem is null and OK keeps the saved
            // default folder.
            if (!SignedIn)
            {
                return;
            }
            // The placeholder is selected and Update repaints the combo at once, because
            // GetFolders below runs on this UI thread and nothing else repaints until it returns.
            _folderCombo.Items.Add(Resources.LOADING_DOT_DOT);
            _folderCombo.SelectedIndex = 0;
            _folderCombo.Update();
            try
            {
                string[] titles = _user.GetFolders().Select(f => f.Title).ToArray();
                _folderCombo.Items.Clear();
                _folderCombo.Items.AddRange(titles);
                // A saved DefaultFolder that is not among the titles, or is null, leaves nothing
                // selected.
                _folderCombo.SelectedItem = Preferences.DefaultFolder;
            }
            catch (ScreencastException ex)
            {
                // Both catches remove the placeholder so it can never be saved as the default
                // folder on OK.
                _folderCombo.Items.Clear();
                ExceptionHandler.checkException(ex, false);
            }
            catch (WebException)
            {
                _folderCombo.Items.Clear();
                TopMostMessageBox.Show(Resources.ERROR_CONNECTION_PROBLEM, Resources.TITLE_ERROR);
            }
        }

        private void OptionsForm_Shown(object sender, EventArgs e)
        {
            LoadFolders();
        }

        private void _signInLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (var loginForm = new LoginForm(true))
            {
                // Only an OK result changes anything; the returned email becomes the account
                // identifier, and the folders are reloaded for that account.
                if (loginForm.ShowDialog(this) == DialogResult.OK)
                {
                    _user.Account = new AccountIdentifier(loginForm.Email, AccountIdentifier.IdentifierType.Email);
                    _user.AuthCode = loginForm.AuthCode;
                    ShowAccount();
                    LoadFolders();
                }
            }
        }

        private void _createFolderButton_Click(object sender, EventArgs e)
        {
            string title = _newFolderTextbox.Text;
            // The checks run in order and only the first failing one is shown: empty, then over
            // 255 characters, then a character from \ / * : ? " < > |. For example, a
            // 300-character title with a colon reports only the length rule.
            if (title.Length == 0)
            {
                TopMostMessageBox.Show(Resources.MUST_ENTER_FOLDER, Resources.TITLE_ERROR);
            }
            else if (title.Length > 255)
            {
                TopMostMessageBox.Show(string.Format(Resources.FOLDER_TITLE_CONSTRAINTS, Environment.NewLine), Resources.FOLDER_TITLE_CONSTRAINTS_TITLE);
            }
            else if (title.IndexOfAny(new[] { '\\', '/', '*', ':', '?', '"', '<', '>', '|' }) >= 0)
            {
                TopMostMessageBox.Show(Resources.INVALID_FILENAME_TEXT, Resources.INVALID_FILENAME_TITLE);
            }
            else
            {
                try
                {
                    // The title returned by CreateFolder is added and selected, not the typed
                    // text, and the textbox is cleared only on success, so after an error the text
                    // stays for another try.
                    _folderCombo.SelectedIndex = _folderCombo.Items.Add(_user.CreateFolder(title, String.Empty).Title);
                    _newFolderTextbox.Clear();
                }
                catch (ScreencastException ex)
                {
                    ExceptionHandler.checkException(ex, false);
                }
                catch (WebException)
                {
                    TopMostMessageBox.Show(Resources.ERROR_CONNECTION_PROBLEM, Resources.TITLE_ERROR);
                }
            }
        }

        /// <summary>
        /// Also runs on Enter, since this button is the AcceptButton; the dialog then closes with
        /// OK.
        /// </summary>
        private void _okButton_Click(object sender, EventArgs e)
        {
            // Reloading first keeps what the sign-in form saved.
            Preferences.ReadXMLPrefs();
            // With no selection, as after a signed-out or failed load, the saved default folder is
            // kept.
            if (_folderCombo.SelectedItem != null)
            {
                Preferences.DefaultFolder = (string)_folderCombo.SelectedItem;
            }
            Preferences.ClipboardType = _htmlRadio.Checked ? Preferences.ClipboardEnum.Html
                : _embedRadio.Checked ? Preferences.ClipboardEnum.Embed : Preferences.ClipboardEnum.Url;
            Preferences.WriteXMLPrefs();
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
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
            _accountGroupBox = new System.Windows.Forms.GroupBox();
            _emailLabel = new System.Windows.Forms.Label();
            _signInLink = new System.Windows.Forms.LinkLabel();
            _folderGroupBox = new System.Windows.Forms.GroupBox();
            _folderCombo = new System.Windows.Forms.ComboBox();
            _newFolderTextbox = new System.Windows.Forms.TextBox();
            _createFolderButton = new System.Windows.Forms.Button();
            _clipboardGroupBox = new System.Windows.Forms.GroupBox();
            _urlRadio = new System.Windows.Forms.RadioButton();
            _htmlRadio = new System.Windows.Forms.RadioButton();
            _embedRadio = new System.Windows.Forms.RadioButton();
            _okButton = new System.Windows.Forms.Button();
            _cancelButton = new System.Windows.Forms.Button();
            _toolTip = new System.Windows.Forms.ToolTip(components);
            _accountGroupBox.SuspendLayout();
            _folderGroupBox.SuspendLayout();
            _clipboardGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // _accountGroupBox
            // 
            resources.ApplyResources(_accountGroupBox, "_accountGroupBox");
            _accountGroupBox.Controls.Add(_emailLabel);
            _accountGroupBox.Controls.Add(_signInLink);
            _accountGroupBox.Name = "_accountGroupBox";
            _accountGroupBox.TabStop = false;
            // 
            // _emailLabel
            // 
            resources.ApplyResources(_emailLabel, "_emailLabel");
            _emailLabel.Name = "_emailLabel";
            // 
            // _signInLink
            // 
            resources.ApplyResources(_signInLink, "_signInLink");
            _signInLink.Name = "_signInLink";
            _signInLink.TabStop = true;
            _signInLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._signInLink_LinkClicked);
            // 
            // _folderGroupBox
            // 
            resources.ApplyResources(_folderGroupBox, "_folderGroupBox");
            _folderGroupBox.Controls.Add(_folderCombo);
            _folderGroupBox.Controls.Add(_newFolderTextbox);
            _folderGroupBox.Controls.Add(_createFolderButton);
            _folderGroupBox.Name = "_folderGroupBox";
            _folderGroupBox.TabStop = false;
            // 
            // _folderCombo
            // 
            resources.ApplyResources(_folderCombo, "_folderCombo");
            _folderCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            _folderCombo.Name = "_folderCombo";
            // 
            // _newFolderTextbox
            // 
            resources.ApplyResources(_newFolderTextbox, "_newFolderTextbox");
            _newFolderTextbox.Name = "_newFolderTextbox";
            // 
            // _createFolderButton
            // 
            resources.ApplyResources(_createFolderButton, "_createFolderButton");
            _createFolderButton.Name = "_createFolderButton";
            _createFolderButton.UseVisualStyleBackColor = true;
            _createFolderButton.Click += new System.EventHandler(this._createFolderButton_Click);
            // 
            // _clipboardGroupBox
            // 
            resources.ApplyResources(_clipboardGroupBox, "_clipboardGroupBox");
            _clipboardGroupBox.Controls.Add(_urlRadio);
            _clipboardGroupBox.Controls.Add(_htmlRadio);
            _clipboardGroupBox.Controls.Add(_embedRadio);
            _clipboardGroupBox.Name = "_clipboardGroupBox";
            _clipboardGroupBox.TabStop = false;
            // 
            // _urlRadio
            // 
            resources.ApplyResources(_urlRadio, "_urlRadio");
            _urlRadio.Name = "_urlRadio";
            _urlRadio.UseVisualStyleBackColor = true;
            // 
            // _htmlRadio
            // 
            resources.ApplyResources(_htmlRadio, "_htmlRadio");
            _htmlRadio.Name = "_htmlRadio";
            _htmlRadio.UseVisualStyleBackColor = true;
            // 
            // _embedRadio
            // 
            resources.ApplyResources(_embedRadio, "_embedRadio");
            _embedRadio.Name = "_embedRadio";
            _embedRadio.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            resources.ApplyResources(_okButton, "_okButton");
            _okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            _okButton.Name = "_okButton";
            _okButton.UseVisualStyleBackColor = true;
            _okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _cancelButton
            // 
            resources.ApplyResources(_cancelButton, "_cancelButton");
            _cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _cancelButton.Name = "_cancelButton";
            _cancelButton.UseVisualStyleBackColor = true;
            // 
            // OptionsForm
            // 
            AcceptButton = _okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = _cancelButton;
            Controls.Add(_accountGroupBox);
            Controls.Add(_folderGroupBox);
            Controls.Add(_clipboardGroupBox);
            Controls.Add(_okButton);
            Controls.Add(_cancelButton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "OptionsForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            Shown += new System.EventHandler(this.OptionsForm_Shown);
            _accountGroupBox.ResumeLayout(false);
            _folderGroupBox.ResumeLayout(false);
            _folderGroupBox.PerformLayout();
            _clipboardGroupBox.ResumeLayout(false);
            _clipboardGroupBox.PerformLayout();
            ResumeLayout(false);

        }
        #endregion
    }
}
