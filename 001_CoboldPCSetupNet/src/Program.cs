namespace CoboldPCSetup.Net
{
    static class Program
    {
        /// <summary>
        /// The main application entry point.
        /// </summary>
        [System.STAThread]
        static void Main(string[] args)
        {
            // elevate if the user is not with rights.
            if (!RunWithRights())
            {
                // The elevated copy receives the same arguments; this instance exits without
                // showing a form, including when elevation is cancelled.
                RunElevated(System.Windows.Forms.Application.ExecutablePath, args);
                return;
            }

            // Do we have a run directory (the 1st arg)? If so change the current directory.
            if (args.Length == 2)
                System.IO.Directory.SetCurrentDirectory(args[0]);

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            // Look for special switches
            int argi = 0;
            bool bAdmin = false;
            // Every argument is checked, including the folder and Form1 argument in the
            // two-argument form.
            while (args.Length > argi)
            {
                string arg = args[argi++];
                if ((arg.Equals("-a")) || (arg.Equals("/a")))        // Experienced user mode
                    bAdmin = true;
                if ((arg.Equals("-?")) || arg.Equals("/?"))
                {
                    System.Windows.Forms.MessageBox.Show("SetupCoboldPC2011.exe [options]\nOptions:\n" +
                        "   -? or /?\t\t\tto display this message\n" +
                        "   -a or /a\t\tfor experienced user mode\n" +
                        "   -remove_install_lock\tto remove the driver reinstall lock", "SetupCoboldPC2011",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    // Help ends the program even when other switches were given.
                    return;
                }
                if (arg.Equals("-remove_install_lock"))
                    RemoveInstallLock();
            }

            // Passes an empty string unless exactly two arguments were given.
            Form1 f = new Form1(args.Length == 2 ? args[1] : "");
            f.bAdminMode = bAdmin;
            // Must come after bAdminMode is set so the buttons reflect the mode.
            f.SetAdminButtons();
            System.Windows.Forms.Application.Run(f);
        }

        /// <summary>
        /// Removes the driver reinstall lock: the BlockHPDriverInstallation value under RunOnce.
        /// Called by the -remove_install_lock switch and by Form1's Remove install lock button.
        /// </summary>
        internal static void RemoveInstallLock()
        {
            // Opening HKLM for writing depends on the administrator check in Main.
            var runOnce = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true);
            var value = (string)runOnce.GetValue("BlockHPDriverInstallation");
            if (value != null)
            {
                runOnce.DeleteValue("BlockHPDriverInstallation");
            }
        }

        private static bool RunWithRights()
        {
            System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        private static void RunElevated(string fileName, string[] args)
        {
            // runas 
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                Verb = "runas",
                FileName = fileName,
                Arguments = string.Join(" ", System.Array.ConvertAll(args, QuoteArgument)),
            };

            try
            {
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // user pressed cancel in login dialog
            }
        }

        /// <summary>
        /// Quotes empty arguments and ones with spaces, tabs or quotes. Backslashes before a quote
        /// or at the end are doubled so they stay literal; a"b becomes "a\"b".
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return arg;
            string escaped = System.Text.RegularExpressions.Regex.Replace(arg, "(\\\\*)\"", "$1$1\\\"");
            escaped = System.Text.RegularExpressions.Regex.Replace(escaped, "(\\\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        public static bool IsUACEnabledOS()
        {
            int version = System.Environment.OSVersion.Version.Major;
            // Major version 6 or higher counts as a UAC system.
            return (version >= 6);
        }


    }
}
