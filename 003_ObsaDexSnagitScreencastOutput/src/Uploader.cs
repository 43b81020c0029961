/*
 * Uploads one capture file to the account's default folder on Screencast.com and puts the URL, a
 * thumbnail link or the embed code on the clipboard. The caller builds an instance with an account
 * and auth code, can set an async output and a status reporter, and then calls Upload. Without an
 * async output the upload runs on the calling thread, and a Screencast error is rethrown as a
 * COMException. With one, the upload runs on a background STA thread that reports progress, can be
 * stopped by CancelUpload, and ends with OutputComplete. The uploaded Media is kept so that
 * ShowUrl can open it.
 */
namespace ObsaDex.Snagit.ScreencastOutput
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using SNAGITLib;
    using ObsaDex.Screencast.Api;
    using ObsaDex.Snagit.ScreencastOutput.Properties;

    /// <summary>
    /// Uploads one capture to the account's default folder, puts its link on the clipboard and tells
    /// the host. With an async output (videos) the upload runs in the background.
    /// </summary>
    public class Uploader
    {
        #region FIELDS

        /// <summary>
        /// 2 × 1024 × 1024 × 1024 = 2,147,483,648 bytes; the L suffix keeps the product in long,
        /// since it is one more than int.MaxValue.
        /// </summary>
        private const long MaxFileSize = 2L * 1024 * 1024 * 1024;

        private readonly User _user;
        /// <summary>
        /// Shared for the instance's lifetime: once CancelUpload is called, its token stays
        /// cancelled for every later UploadFile call here.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private ISnagItAsyncOutput _asyncOutput;
        private ISnagitStatusReporterOutput _statusReporter;
        private bool _isFromEditor;
        /// <summary>
        /// Set only when UploadFile returns, so ShowUrl needs a finished upload.
        /// </summary>
        private Media _media;

        #endregion

        public Uploader(AccountIdentifier account, string authCode)
        {
            _user = new User { Account = account, AuthCode = authCode };
        }

        #region Methods

        public void SetAsyncOutput(ISnagItAsyncOutput asyncOutput)
        {
            _asyncOutput = asyncOutput;
        }

        /// <summary>
        /// The toaster is used only when the output came from the editor; otherwise a message box
        /// tells that the upload is done.
        /// </summary>
        public void SetStatusReporter(ISnagitStatusReporterOutput statusReporter, bool isFromEditor)
        {
            _statusReporter = statusReporter;
            _isFromEditor = isFromEditor;
        }

        public void Upload(string filePath, Preferences.ClipboardEnum clipboardType, bool isVideo)
        {
            // The test is strictly greater, so a file of exactly 2 GiB passes; FileInfo.Length
            // throws FileNotFoundException for a missing file, and that is not caught here.
            if (new FileInfo(filePath).Length > MaxFileSize)
            {
                TopMostMessageBox.Show(Resources.ERROR_FILE_OVER_2GB, Resources.TITLE_ERROR);
                _asyncOutput?.OutputComplete(false);
                return;
            }

            // On this path a WebException ends at a message box and Upload returns normally, while
            // a ScreencastException reaches the caller as a COMException once its message is
            // shown.
            if (_asyncOutput == null)
            {
                try
                {
                    UploadAndShare(filePath, clipboardType);
                }
                catch (ScreencastException ex)
                {
                    ExceptionHandler.checkException(ex, true);
                }
                catch (WebException)
                {
                    TopMostMessageBox.Show(Resources.ERROR_CONNECTION_PROBLEM, Resources.TITLE_ERROR);
                }
                return;
            }

            // Nothing is thrown on the background thread: the message is shown and the host hears
            // that the output was not done.
            var thread = new Thread(() =>
            {
                // done stays false on cancel or on any caught error, so the host is told the
                // output failed.
                bool done = false;
                try
                {
                    UploadAndShare(filePath, clipboardType);
                    done = true;
                }
                catch (OperationCanceledException)
                {
                }
                catch (ScreencastException ex)
                {
                    ExceptionHandler.checkException(ex, false);
                }
                catch (WebException)
                {
                    // Once cancellation has been requested, a connection error is not shown.
                    if (!_cancel.IsCancellationRequested)
                    {
                        TopMostMessageBox.Show(Resources.ERROR_CONNECTION_PROBLEM, Resources.TITLE_ERROR);
                    }
                }
                _asyncOutput.OutputComplete(done);
            });
            // The clipboard needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        public void CancelUpload()
        {
            _cancel.Cancel();
        }

        /// <summary>
        /// Opens the uploaded media's page.
        /// </summary>
        public void ShowUrl()
        {
            System.Diagnostics.Process.Start(_media.Url);
        }

        private void UploadAndShare(string filePath, Preferences.ClipboardEnum clipboardType)
        {
            // Progress reaches the host only when an async output is set; on the synchronous path
            // the callback does nothing.
            _media = GetFolder().UploadFile(filePath, percent => _asyncOutput?.SetProgress(percent), _cancel.Token);

            string text = _media.Url;
            string message = Resources.LINK_READY;
            if (clipboardType == Preferences.ClipboardEnum.Html)
            {
                // {0} is the media URL used by both links, {1} the thumbnail URL sized by
                // MaxThumbnailSize, {2} the alt text and {3} the text of the second link.
                text = string.Format("<a href=\"{0}\"><img src=\"{1}\" alt=\"{2}\" /></a><br /><a href=\"{0}\">{3}</a>",
                    _media.Url, _media.GetThumbnailUrl(ProgramSettings.MaxThumbnailSize), Resources.HTML_SNAGIT_SCREEN_CAPTURE, Resources.HTML_CLICK_FOR_LARGER_IMAGE);
                message = Resources.THUMBNAIL_AND_LINK_READY;
            }
            else if (clipboardType == Preferences.ClipboardEnum.Embed)
            {
                text = _media.EmbedCode;
                message = Resources.EMBED_CODE_READY;
            }

            try
            {
                // A clipboard failure is shown but does not fail the upload; the ready message
                // below still follows.
                Clipboard.SetText(text);
            }
            catch (ExternalException)
            {
                TopMostMessageBox.Show(Resources.PROBLEM_ACCESING_CLIPBOARD, Resources.TITLE_ERROR);
            }

            if (_isFromEditor && _statusReporter != null)
            {
                _statusReporter.ShowToaster(Resources.UPLOADED_TOASTER_CAPTION, message);
            }
            else
            {
                TopMostMessageBox.Show(message, Resources.UPLOADED_TOASTER_CAPTION);
            }
        }

        /// <summary>
        /// The default folder, or the Snagit folder when none is set. A missing one is created, and
        /// the preferences then remember it.
        /// </summary>
        private Folder GetFolder()
        {
            string title = string.IsNullOrEmpty(Preferences.DefaultFolder) ? Resources.MY_LIBRARY_DEFAULT_FOLDER_NAME : Preferences.DefaultFolder;
            // Titles are matched exactly and case-sensitively, and the first of any repeated
            // titles is used.
            Folder folder = _user.GetFolders().FirstOrDefault(f => f.Title == title);
            if (folder == null)
            {
                string site = new Uri(ProgramSettings.ApiUrl).GetLeftPart(UriPartial.Authority);
                folder = _user.CreateFolder(title, string.Format(Resources.SNAGIT_FOLDER_DESCRIPTION, "<a href=\"" + site + "\">", site, "</a>"));
            }
            // The preferences are written only the first time or when the title used differs from
            // the saved one, as when the fallback name replaced an empty default.
            if (!Preferences.CreatedSnagitFolder || Preferences.DefaultFolder != title)
            {
                Preferences.CreatedSnagitFolder = true;
                Preferences.DefaultFolder = title;
                Preferences.WriteXMLPrefs();
            }
            return folder;
        }

        #endregion
    }
}
