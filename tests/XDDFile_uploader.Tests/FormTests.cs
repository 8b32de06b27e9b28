/*
 * Drives MainForm and AboutBox as real windows. The first test saves the chosen adapter and the
 * found nodes from one MainForm and expects a second MainForm to restore them, and it needs an
 * adapter named lo. The second test runs the UI-thread exception handler inside Application.Run,
 * and a timer closes each window the handler opens and finally the first form. The third test
 * reads the About box texts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Firmware_uploader;
using Xunit;

namespace XDDFile_uploader.Tests
{
    /// <summary>
    /// The start and the About box, shown under X.
    /// </summary>
    public class FormTests
    {
        [Fact]
        public void StartListsEveryAdapterAndRestoresTheLastOne()
        {
            var names = NW.GetNetworkNames();
            Assert.Contains("lo", names);
            using (var first = new MainForm())
            {
                first.Show();
                var combo = (ComboBox)first.Controls.Find("adapterComboBox", true).Single();
                Assert.Equal(names, combo.Items.Cast<string>());
                combo.SelectedIndex = names.IndexOf("lo");
                // detectedNodes is private, so reflection reaches the list of found nodes; adding
                // to it takes the place of a scan.
                var nodes = (BindingList<MainForm.NodeInfo>)typeof(MainForm).GetField("detectedNodes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(first);
                nodes.Add(new MainForm.NodeInfo { ID = 3, ManufactDevName = "Plain node", Mac = "02:00:00:00:00:03" });
                first.WriteAutoloadInfotoXml();
            }
            using (var second = new MainForm())
            {
                second.Show();
                var combo = (ComboBox)second.Controls.Find("adapterComboBox", true).Single();
                Assert.Equal("lo", combo.SelectedItem);
                var grid = (DataGridView)second.Controls.Find("dataGridView1", true).Single();
                // The cells of the first row hold, in order, the ID, the device name and the MAC.
                Assert.Equal(new object[] { 3, "Plain node", "02:00:00:00:00:03" }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            }
        }

        [Fact]
        public void ErrorOnTheUIThreadOpensAFreshFormAndKeepsTheLoopRunning()
        {
            var closed = new List<string>();
            bool handled = false;
            using (var first = new MainForm())
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // Closes what the handler opens, the message box and then the fresh form, and once
                // the handler is done the first form, which ends the loop.
                timer.Tick += (s, e) =>
                {
                    // Any open form other than first must have come from the handler, so it is
                    // closed first.
                    var open = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != first);
                    // The timer only falls back to first once the handler has returned, and
                    // closing first ends Application.Run.
                    var form = open ?? (handled ? first : null);
                    if (form != null)
                    {
                        closed.Add(form.GetType().Name);
                        form.Close();
                    }
                };
                first.Shown += (s, e) =>
                {
                    timer.Start();
                    new Program.ThreadExceptionHandler().ApplicationThreadException(first, new ThreadExceptionEventArgs(new Exception("Failed")));
                    handled = true;
                };
                Application.Run(first);
            }
            Assert.True(handled);
            // The first closed entry is left unchecked; the next two are the fresh MainForm and
            // then first.
            Assert.Equal(new[] { "MainForm", "MainForm" }, closed.Skip(1));
        }

        [Fact]
        public void AboutShowsTitleAndVersion()
        {
            using (var about = new AboutBox())
            {
                about.Show();
                var texts = about.Controls.Cast<Control>().Select(c => c.Text).ToList();
                // The title comes from the assembly that holds AboutBox, not from this test
                // assembly.
                Assert.Contains("XDDFile_uploader", texts);
                Assert.Contains("Version " + typeof(MainForm).Assembly.GetName().Version, texts);
            }
        }
    }
}
