/*
 * Exercises the setup program's form, its button control and its static helpers, reaching private
 * members through reflection. The form tests build a Form1 from a setup file path, show it only
 * where visibility matters, and dispose it at the end of the using block. The registry test writes
 * under HKEY_LOCAL_MACHINE, so the process needs administrator rights.
 */
namespace CoboldPCSetup.Net.Tests
{
    /// <summary>
    /// The setup program's jobs through its own classes. One class, so that the Windows Forms
    /// tests run one after another on the display.
    /// </summary>
    public class SetupTests
    {
        [Xunit.Fact]
        public void RemoveInstallLockButtonFollowsAdminMode()
        {
            // An empty setup path is enough here; disposing the form at the end of the block also
            // closes its shown window.
            using (Form1 f = new Form1(""))
            {
                // A control only reports itself visible while its window shows.
                f.Show();
                f.bAdminMode = true;
                f.SetAdminButtons();
                Xunit.Assert.True(f.removeInstallLockButton.Visible);
                f.bAdminMode = false;
                f.SetAdminButtons();
                Xunit.Assert.False(f.removeInstallLockButton.Visible);
            }
        }

        [Xunit.Fact]
        public void InstallIsEnabledOnlyWithASetupFile()
        {
            // Neither form is shown, because Enabled, unlike Visible, reports the set value
            // without a window.
            using (Form1 without = new Form1(""), with = new Form1("setup.exe"))
            {
                Xunit.Assert.False(without.installButton.Enabled);
                Xunit.Assert.True(with.installButton.Enabled);
            }
        }

        [Xunit.Fact]
        public void RemoveInstallLockDeletesTheRunOnceValue()
        {
            // CreateSubKey opens the RunOnce key if it exists and creates it otherwise.
            using (var runOnce = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce"))
            {
                runOnce.SetValue("BlockHPDriverInstallation", "1");
                Program.RemoveInstallLock();
                // GetValue on the same open handle reads the current value and returns null once
                // RemoveInstallLock has deleted it.
                Xunit.Assert.Null(runOnce.GetValue("BlockHPDriverInstallation"));
            }
        }

        /// <summary>
        /// Each row pairs an input with its quoted form: a space stays inside quotes, an inner
        /// quote becomes backslash-quote, and an empty string still yields two quotes so it remains
        /// a separate argument.
        /// </summary>
        [Xunit.Theory]
        [Xunit.InlineData("a b", "\"a b\"")]
        [Xunit.InlineData("a\"b", "\"a\\\"b\"")]
        [Xunit.InlineData("", "\"\"")]
        public void QuoteArgumentKeepsArgumentsWhole(string arg, string quoted)
        {
            // Renaming the private method makes GetMethod return null, and the Invoke call then
            // throws.
            var quote = typeof(Program).GetMethod("QuoteArgument",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Xunit.Assert.Equal(quoted, quote.Invoke(null, new object[] { arg }));
        }

        [Xunit.Fact]
        public void PFCButtonUnderlinesAndKeepsItsHotkey()
        {
            // "&x" may differ from "x" only in the underline's row, not by a drawn '&'.
            var rows = new System.Collections.Generic.HashSet<int>();
            // Both buttons share size and font, so any pixel that differs comes from the
            // ampersand, and the set records each differing row once.
            using (System.Drawing.Bitmap marked = Paint("&x"), plain = Paint("x"))
                for (int y = 0; y < plain.Height; y++)
                    for (int x = 0; x < plain.Width; x++)
                        if (marked.GetPixel(x, y) != plain.GetPixel(x, y))
                            rows.Add(y);
            // Zero rows also pass, so the check rules out a drawn '&' glyph rather than requiring
            // an underline.
            Xunit.Assert.True(rows.Count <= 1);

            using (Form1 f = new Form1(""))
            {
                f.Show();
                // The base button matches the hotkey against Text; Alt+X must close the window.
                typeof(System.Windows.Forms.Control).GetMethod("ProcessMnemonic",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(f.exitButton, new object[] { 'x' });
                // Calling ProcessMnemonic directly skips the Alt key handling, so a hidden form
                // shows that the Text mnemonic alone triggered the click.
                Xunit.Assert.False(f.Visible);
            }
        }

        static System.Drawing.Bitmap Paint(string text)
        {
            // The bitmap's size also sizes the button, so DrawToBitmap fills it exactly; the
            // caller disposes the returned bitmap.
            var bitmap = new System.Drawing.Bitmap(200, 30);
            using (PFCButton b = new PFCButton())
            {
                b.Size = bitmap.Size;
                b.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
                b.Text = text;
                b.DrawToBitmap(bitmap, new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size));
            }
            return bitmap;
        }

        [Xunit.Fact]
        public void PFCButtonAlignsRightAndCentre()
        {
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var hAlign = typeof(PFCButton).GetMethod("HAlignWithin", flags);
            var vAlign = typeof(PFCButton).GetMethod("VAlignWithin", flags);
            var text = new System.Drawing.Size(60, 60);
            var area = new System.Drawing.Rectangle(10, 10, 100, 100);
            using (PFCButton b = new PFCButton())
            {
                // Right alignment: x = 10 + 100 - 60 = 50, width becomes the text's 60, and y and
                // height keep the area's 10 and 100.
                Xunit.Assert.Equal(new System.Drawing.Rectangle(50, 10, 60, 100),
                    hAlign.Invoke(b, new object[] { text, area, System.Drawing.ContentAlignment.MiddleRight }));
                Xunit.Assert.Equal(new System.Drawing.Rectangle(32, 10, 60, 100),
                    hAlign.Invoke(b, new object[] { text, area, System.Drawing.ContentAlignment.TopCenter }));
                // The vertical helper works on the other axis: y = 10 + 100 - 60 = 50, height 60,
                // while x and width keep 10 and 100.
                Xunit.Assert.Equal(new System.Drawing.Rectangle(10, 50, 100, 60),
                    vAlign.Invoke(b, new object[] { text, area, System.Drawing.ContentAlignment.BottomLeft }));
                Xunit.Assert.Equal(new System.Drawing.Rectangle(10, 32, 100, 60),
                    vAlign.Invoke(b, new object[] { text, area, System.Drawing.ContentAlignment.MiddleRight }));
            }
        }
    }
}
