namespace CoboldPCSetup.Net
{
    /// <summary>
    /// The setup program's main window: installs the setup file named on the command line and,
    /// in experienced user mode, removes the driver reinstall lock.
    /// </summary>
    class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Experienced user mode (-a or /a); SetAdminButtons shows its buttons.
        /// </summary>
        public bool bAdminMode;

        /// <summary>
        /// The setup file to start, relative to the run directory; "" when none was given.
        /// </summary>
        string setupFile;

        internal PFCButton installButton;
        internal PFCButton removeInstallLockButton;
        internal PFCButton exitButton;

        public Form1(string setupFile)
        {
            this.setupFile = setupFile;
            InitializeComponent();
            // Nothing to install without a setup file.
            installButton.Enabled = setupFile.Length > 0;
        }

        private void InitializeComponent()
        {
            installButton = new PFCButton();
            removeInstallLockButton = new PFCButton();
            exitButton = new PFCButton();
            SuspendLayout();

            installButton.Location = new System.Drawing.Point(12, 12);
            installButton.Size = new System.Drawing.Size(200, 30);
            installButton.Text = "&Install";
            installButton.Click += new System.EventHandler(installButton_Click);

            removeInstallLockButton.Location = new System.Drawing.Point(12, 48);
            removeInstallLockButton.Size = new System.Drawing.Size(200, 30);
            removeInstallLockButton.Text = "&Remove install lock";
            removeInstallLockButton.Visible = false;
            removeInstallLockButton.Click += new System.EventHandler(removeInstallLockButton_Click);

            exitButton.Location = new System.Drawing.Point(12, 84);
            exitButton.Size = new System.Drawing.Size(200, 30);
            exitButton.Text = "E&xit";
            exitButton.Click += new System.EventHandler(exitButton_Click);

            // 9 point rather than the 8.25 default: smaller text gets no hotkey underline from
            // Mono's drawing library.
            Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            ClientSize = new System.Drawing.Size(224, 126);
            Controls.Add(installButton);
            Controls.Add(removeInstallLockButton);
            Controls.Add(exitButton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "SetupCoboldPC2011";
            ResumeLayout(false);
        }

        /// <summary>
        /// Shows the experienced user buttons in admin mode and hides them otherwise.
        /// </summary>
        public void SetAdminButtons()
        {
            removeInstallLockButton.Visible = bAdminMode;
        }

        private void installButton_Click(object sender, System.EventArgs e)
        {
            // Main made the run directory current, so the full path resolves against it.
            System.Diagnostics.Process.Start(System.IO.Path.GetFullPath(setupFile));
        }

        private void removeInstallLockButton_Click(object sender, System.EventArgs e)
        {
            Program.RemoveInstallLock();
        }

        private void exitButton_Click(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
