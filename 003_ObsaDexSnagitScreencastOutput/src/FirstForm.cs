/*
 * Puts a splash picture above the inherited sign-in controls. Each control the base form created
 * is moved down by the picture's height and the client area grows by that height; the picture is
 * added only afterwards, so it stays at the top.
 */
namespace ObsaDex.Snagit.ScreencastOutput
{
    using System.Drawing;
    using System.Windows.Forms;
    using ObsaDex.Snagit.ScreencastOutput.Properties;

    /// <summary>
    /// The sign-in shown before the first upload: the sign-in form under the splash picture.
    /// </summary>
    public class FirstForm : LoginForm
    {
        #region Forms controls
        private PictureBox _splashPicture;
        #endregion

        public FirstForm() : base(false)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            _splashPicture = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)_splashPicture).BeginInit();
            SuspendLayout();
            // 
            // _splashPicture
            // 
            _splashPicture.Image = Resources.splashMain;
            _splashPicture.Location = new Point(0, 0);
            _splashPicture.Name = "_splashPicture";
            _splashPicture.Size = new Size(ClientSize.Width, _splashPicture.Image.Height);
            _splashPicture.SizeMode = PictureBoxSizeMode.CenterImage;
            _splashPicture.TabStop = false;
            // 
            // FirstForm
            // 
            foreach (Control control in Controls)
            {
                control.Top += _splashPicture.Height;
            }
            ClientSize = new Size(ClientSize.Width, ClientSize.Height + _splashPicture.Height);
            Controls.Add(_splashPicture);
            Name = "FirstForm";
            ((System.ComponentModel.ISupportInitialize)_splashPicture).EndInit();
            ResumeLayout(false);
        }
    }
}
