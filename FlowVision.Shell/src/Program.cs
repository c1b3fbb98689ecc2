using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Cyvira.Infrastructure;
using Cyvira.Infrastructure.Encryption;
using Cyvira.Infrastructure.Exceptions;
using Cyvira.Infrastructure.Licensing;
using Cyvira.Infrastructure.Storage;

namespace FlowVision.Shell
{
    public static class Program
    {
        /// <summary>
        /// Checks the licence first; without a valid one the program ends. Then runs the main
        /// window, keeping its data in the user's data folder.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            var dataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FlowVision");
            if (!CheckLicence(Licences(dataDirectory), AskNameAndKey))
            {
                MessageBox.Show("FlowVision needs a valid licence to run.", "FlowVision", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            Application.ThreadException += (s, e) => ExceptionViewer.GlobalExceptionViewer.Show(e.Exception);
            Application.Run(ShellForm.Start(dataDirectory));
        }

        /// <summary>
        /// The licence kept in the data directory.
        /// </summary>
        public static LicenseService Licences(string dataDirectory)
        {
            return new LicenseService("FlowVision", new SHA1Encryptor("FlowVisionLic-IV", "FlowVision licence"), new StandardFileStore(dataDirectory));
        }

        /// <summary>
        /// True when the stored licence is valid. Else the name and key asked for (null when the
        /// user cancels) are registered, and the licence they make must be valid.
        /// </summary>
        public static bool CheckLicence(LicenseService licences, Func<Tuple<string, string>> askNameAndKey)
        {
            if (licences.IsLicenseValid)
                return true;
            var answer = askNameAndKey();
            if (answer == null)
                return false;
            try
            {
                licences.RegisterNewLicense(answer.Item1, answer.Item2);
            }
            catch (Exception ex)
            {
                DebugLogger.Log("The licence could not be registered:", ex);
                return false;
            }
            return licences.IsLicenseValid;
        }

        /// <summary>
        /// A small dialog asking the licence holder's name and key.
        /// </summary>
        private static Tuple<string, string> AskNameAndKey()
        {
            using (var form = new Form { Text = "FlowVision - Register", FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(360, 110) })
            {
                var name = new TextBox { Name = "name", Location = new Point(90, 12), Width = 255 };
                var key = new TextBox { Name = "key", Location = new Point(90, 42), Width = 255 };
                var ok = new Button { Text = "Register", DialogResult = DialogResult.OK, Location = new Point(189, 76) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(270, 76) };
                form.Controls.AddRange(new Control[] {
                    new Label { Text = "Name", Location = new Point(12, 15), AutoSize = true }, name,
                    new Label { Text = "Licence key", Location = new Point(12, 45), AutoSize = true }, key, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog() == DialogResult.OK ? Tuple.Create(name.Text, key.Text) : null;
            }
        }
    }
}
