using System;
using System.Threading;
using System.Windows.Forms;
using System.IO.Compression;

using SharpPcap;

namespace Firmware_uploader
{
    static class Program
    {
        [STAThread]
        static void Main()
        {

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Exceptions on the UI thread are shown to the user instead of terminating the
            // process.
            Application.ThreadException += new ThreadExceptionEventHandler(new ThreadExceptionHandler().ApplicationThreadException);
            Application.Run(new MainForm());

        }
        public class ThreadExceptionHandler
        {
            public void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
            {

                MessageBox.Show(e.Exception.Message, "An exception occured:", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // Shows a new form in a modal message loop of its own, as a second Application.Run
                // on this thread is not allowed, so the tool stays usable after an error.
                new MainForm().ShowDialog();
            }


        }
    }


}
