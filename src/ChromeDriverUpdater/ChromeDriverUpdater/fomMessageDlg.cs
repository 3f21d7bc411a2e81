/*
 * Shows a modal message box built by hand: a system icon, the message text and an OK button, in a
 * window that sizes itself to its contents.
 */
using System.Drawing;
using System.Windows.Forms;

namespace JaneFreeRider {
    public class fomMessageDlg : Form {
        public static void Show(string message, MessageBoxIcon icon) {
            // Hand and Stop share Error's value, and Exclamation and Asterisk share the values of
            // Warning and Information, so they match too; None gives null and leaves the picture
            // empty.
            var systemIcon = icon == MessageBoxIcon.Error ? SystemIcons.Error
                : icon == MessageBoxIcon.Warning ? SystemIcons.Warning
                : icon == MessageBoxIcon.Question ? SystemIcons.Question
                : icon == MessageBoxIcon.Information ? SystemIcons.Information : null;
            using (var dlg = new fomMessageDlg()) {
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(56, 48) };
                dlg.Controls.Add(new PictureBox { Image = systemIcon?.ToBitmap(), Location = new Point(12, 12), Size = new Size(32, 32) });
                dlg.Controls.Add(new Label { Text = message, AutoSize = true, Location = new Point(56, 20) });
                dlg.Controls.Add(ok);
                // AcceptButton makes Enter press OK, whose DialogResult closes the form.
                dlg.AcceptButton = ok;
                dlg.Text = "ChromeDriverUpdater";
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterScreen;
                // GrowAndShrink fits the window to the label, however long the message is.
                dlg.AutoSize = true;
                dlg.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                dlg.Padding = new Padding(12);
                // Blocks until the user closes the dialog; the using block then disposes it.
                dlg.ShowDialog();
            }
        }
    }
}
