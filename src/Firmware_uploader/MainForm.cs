/*
 * Lets a user pick a network adapter, scan a POWERLINK network for nodes, and download one node's
 * XDD device description to a file. Adapter names come from NW when the form loads. A scan runs on
 * identifyWorker: it polls node IDs through PowerLinkCom and hands each node that answers back to
 * the UI thread with ReportProgress, which adds it to detectedNodes; the grid shows that list
 * through theBindingSource. An upload copies the chosen row's ID and MAC into fields, saves the
 * adapter and node list to isolated storage for the next start, and then runs theBackgroundWorker,
 * which checks the MAC and fetches the file text. The buttons are disabled while a worker runs and
 * enabled again in its completion handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Drawing;
using System.Threading;
using System.IO.IsolatedStorage;

namespace Firmware_uploader
{
    public class MainForm : Form
    {
        /// <summary>
        /// Help file name passed to Help.ShowHelp with no directory.
        /// </summary>
        private const string helpFile = "POWERLINK_XDD-File_Uploader.chm";

        /// <summary>
        /// Adapter index, node ID and MAC are copied from the controls on the UI thread before a
        /// worker starts, so the DoWork handlers read these fields and not the controls.
        /// </summary>
        private int deviceIndex;
        private int nodeId;
        private string MacAdress;

        private IContainer components;
        private ComboBox adapterComboBox;
        private Label label1;
        private Label label2;
        private GroupBox networkGroupBox;
        private Button uploadButton;
        private StatusStrip theStatusStrip;
        private ToolStripProgressBar theToolStripProgressBar;
        private ToolStripStatusLabel theToolStripStatusLabel;
        private BackgroundWorker theBackgroundWorker;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private Button scanButton;
        private BackgroundWorker identifyWorker;
        private DataGridView dataGridView1;
        private BindingSource theBindingSource;
        private Button StopScanButton;
        private Label label4;
        private ContextMenuStrip contextMenuStrip1;
        private SaveFileDialog theSaveFileDialog;
        private ErrorProvider errorProvider1;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Column3;
        private ToolStripMenuItem viewHelpToolStripMenuItem;

        /// <summary>
        /// Row type for the grid and element type for the autoload XML. The grid columns bind to
        /// these property names, and XmlSerializer writes public read/write properties, so renaming
        /// one breaks both the binding and files saved earlier.
        /// </summary>
        public class NodeInfo
        {
            public int ID { get; set; }
            public string ManufactDevName { get; set; }
            public string Mac { get; set; }
        }

        /// <summary>
        /// Root object serialized to AutoloadInformation.xml: the adapter name shown in the combo
        /// box plus the node list from the last scan.
        /// </summary>
        public class AutoloadContainer
        {
            public NodeInfo[] Nodes { get; set; } //Has to be an array.
            public string AdapterInfo { get; set; }
        }
        /// <summary>
        /// BindingList raises change notifications, so the grid updates when nodes are added or
        /// cleared. It is changed only from UI-thread handlers.
        /// </summary>
        private BindingList<NodeInfo> detectedNodes = new BindingList<NodeInfo>();

        /// <summary>
        /// Filled by the upload worker and read by its completion handler, which runs after DoWork
        /// finishes.
        /// </summary>
        string fileName = "";
        string ResultString = "";
        /// <summary>
        /// Holds the parsed XDD document; the placeholder element is replaced once parsing
        /// succeeds.
        /// </summary>
        XElement root = new XElement("ERROR");

        public MainForm()
        {
            InitializeComponent();
            //Stopscanbutton should be disabled at start.
            this.StopScanButton.Enabled = false;
        }

        /// <summary>
        /// Fills the adapter list and then tries to restore the last adapter and node list. A
        /// missing XML file ends the restore through FileNotFoundException; an unreadable one comes
        /// back as null.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            List<string> adapterNames = new List<string>();
            try
            {
                adapterNames = NW.GetNetworkNames();
            }
            catch (DllNotFoundException ex)
            {
                MessageBox.Show(ex.Message + "\n Please install it in order to run this program." , "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
            // Binds the grid to the live node list before any nodes are restored, so restored rows
            // appear at once.
            theBindingSource.DataSource = detectedNodes;
            foreach (string s in adapterNames)
            {
                adapterComboBox.Items.Add(s);
            }

            AutoloadContainer autoload;

            try
            {
                autoload = GetAutoloadInfoFromXml();
            }
            catch (FileNotFoundException)
            {
                //Indicating no XML file is present. Just return. 
                return; 
            }

            if (autoload == null) return;

            // FindString returns -1 when the saved adapter name is no longer present, and index -1
            // leaves the combo box with no selection.
            adapterComboBox.SelectedIndex = adapterComboBox.FindString(autoload.AdapterInfo);
            foreach (var p in autoload.Nodes)
            {
                detectedNodes.Add(p);
            }
        }

        /// <summary>
        /// Called from worker threads, either directly or through PowerLinkCom's OnProgressUpdate
        /// event. Invoke runs the update on the UI thread and blocks the caller until it is done.
        /// The value must stay within the progress bar's range.
        /// </summary>
        private void TheProgressUpdate(int value, string status)
        {
            this.Invoke(new Action(() =>
            {
                theToolStripProgressBar.Value = value;
                theToolStripStatusLabel.Text = status;
            }));
        }

        private void uploadButton_Click(object sender, EventArgs e)
        {
            // Current is null when the bound list is empty, which is the no-node case checked
            // below.
            NodeInfo selected = (NodeInfo)theBindingSource.Current;
            if (adapterComboBox.SelectedIndex == -1) //Nothing selected in adapterComboBox
            {
                MessageBox.Show("No Network Adapter Selected.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (selected == null) //Nothing selected in dataGridView1
            {
                MessageBox.Show("No node selected. Please scan your network and select a node.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            nodeId = selected.ID;
            MacAdress = selected.Mac;
            uploadButton.Enabled = false;
            scanButton.Enabled = false;
            adapterComboBox.Enabled = false;
            StopScanButton.Enabled = false;
            // Saves the adapter and the current node list before the upload, so the next start can
            // restore them without a new scan.
            WriteAutoloadInfotoXml();
            deviceIndex = adapterComboBox.SelectedIndex;
            theToolStripStatusLabel.Text = "Starting upload";
            theToolStripProgressBar.Value = 0;
            theBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Reads the autoload file from the machine-level isolated store. FileMode.Open lets
        /// FileNotFoundException reach the caller when no file exists, while XML that XmlSerializer
        /// cannot read gives InvalidOperationException, turned into null.
        /// </summary>
        private AutoloadContainer GetAutoloadInfoFromXml()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AutoloadContainer));
            //Get the iso store!
            using (IsolatedStorageFile store = IsolatedStorageFile.GetMachineStoreForDomain())
            {
                //Then read the file we depict by "Open"
                using (var isoStream = new IsolatedStorageFileStream("AutoloadInformation.xml", FileMode.Open, store))
                {
                    using (var reader = new StreamReader(isoStream))
                    {
                        try
                        {
                            return (AutoloadContainer) serializer.Deserialize(reader);
                        }
                        catch (InvalidOperationException)
                        {
                            return null; 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. It confirms the node by MAC, downloads the XDD text into
        /// ResultString, parses it, and takes the suggested file name from it. An early return
        /// leaves fileName and ResultString as they were, and the completion handler then sees a
        /// progress value below 100.
        /// </summary>
        private void theBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var powerLinkDevice = new PowerLinkCom(deviceIndex, nodeId);

            //Listen for progress update
            powerLinkDevice.OnProgressUpdate += new PowerLinkCom.ProgressUpdate(this.TheProgressUpdate);

            string receivedMac;
            try
            {
                // The MAC returned here is compared with the MAC stored in the selected grid row.
                // A mismatch means a different device, or none, now answers at that node ID.
                receivedMac = powerLinkDevice.SendAndReceiveIdentRequest((byte)nodeId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "An exception occured:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                powerLinkDevice.CloseDevice();
                return;
            }


            if (!MacAdress.Equals(receivedMac))
            {
                MessageBox.Show("The node does not exist on the network. Please scan the network to see all avalible nodes.", "Error:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                powerLinkDevice.CloseDevice();
                return;
            }
            try
            {
                ResultString = powerLinkDevice.ReceiveXDDFile();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "An exception occured:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                powerLinkDevice.CloseDevice();
            }

            try
            {
                root = XElement.Parse(ResultString);
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                // Reads the fileName attribute of ProfileBody under ISO15745Profile, both in the
                // document's default namespace. If either element or the attribute is absent, the
                // chain throws NullReferenceException and the fixed name below is used.
                fileName = root.Element(root.GetDefaultNamespace() + "ISO15745Profile").
                    Element(root.GetDefaultNamespace() + "ProfileBody").Attribute("fileName").Value;
            }
            catch (NullReferenceException)
            {
                fileName = "PowerLink.xdd";
            }

        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends. Success is judged only by the progress bar
        /// reading 100, which comes from PowerLinkCom progress reports during the transfer. The
        /// suggested name pre-fills the save dialog, and the text written is ResultString exactly
        /// as received.
        /// </summary>
        private void theBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            theSaveFileDialog.FileName = fileName;

            if (theToolStripProgressBar.Value != 100) //Transfer was cancled
            {
                theToolStripProgressBar.Value = 0;
                theToolStripStatusLabel.Text = "Transfer Aborted";
            }
            else if (theSaveFileDialog.ShowDialog(this) == DialogResult.OK) //Transfer sucessfull / Complete
            {
                fileName = theSaveFileDialog.FileName;
                File.WriteAllText(fileName, ResultString);
                theToolStripStatusLabel.Text = "File Saved";
            }
            else //Transfer sucessfull -- no Save information sent
            {
                theToolStripStatusLabel.Text = "File NOT Saved!";
            }
            uploadButton.Enabled = true;
            scanButton.Enabled = true;
            adapterComboBox.Enabled = true;
            StopScanButton.Enabled = false;

        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var aboutBox = new AboutBox();
            aboutBox.ShowDialog(this);
            
        }

        /// <summary>
        /// Starts a scan on identifyWorker. The progress bar switches to Marquee because the scan
        /// has no known end; the completion handler switches it back.
        /// </summary>
        private void scanButton_Click(object sender, EventArgs e)
        {
            if(adapterComboBox.SelectedIndex == -1)//No networkadapter selected
            {
                MessageBox.Show("No Network Adapter Selected", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            uploadButton.Enabled = false;
            adapterComboBox.Enabled = false;
            scanButton.Enabled = false;
            StopScanButton.Enabled = true;
            
            deviceIndex = adapterComboBox.SelectedIndex;
            

            detectedNodes.Clear(); //Clear detected Nodes;
            theToolStripStatusLabel.Text = "Scanning...";
            theToolStripProgressBar.Style = ProgressBarStyle.Marquee;
            try
            {
                // RunWorkerAsync throws InvalidOperationException while the worker is still busy.
                identifyWorker.RunWorkerAsync();
            }
            catch (InvalidOperationException)
            {
                MessageBox.Show("The thread was still working, please try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Runs on a worker thread. It first checks for other traffic on the network, resets the
        /// nodes, sends SoA frames and an initial ident request, and then polls node IDs.
        /// </summary>
        private void identifyWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            // nodes[i] records that node ID i+1 has been found, so each node is reported only once
            // across repeated passes.
            var nodes = new bool[240];
            string info;
            var powerLinkDevice = new PowerLinkCom(deviceIndex);
            TheProgressUpdate(0, "Checking network");
            //Check traffic on network
            try
            {
                var trafficOnNetwork = powerLinkDevice.CheckTrafficOnNetwork(5.0);
                if (trafficOnNetwork)
                {
                     MessageBox.Show("Traffic detected on network. Make sure that no other Managing Node is connected, and that there is no non-POWERLINK traffic on the network.", "An exception occured:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                     powerLinkDevice.CloseDevice();
                     return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "An exception occured:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                powerLinkDevice.CloseDevice();
                return;
            }
            
            TheProgressUpdate(0, "Resetting network");
            powerLinkDevice.SendNMTResetNode();
                
            //Wait 15 sec
            Thread.Sleep(15000);
                        
            //Send 56 empty SoA frames
            for(int j = 0; j < 56; j++)
            {
                powerLinkDevice.SendEmptySoA();
            }
            //Send first ident request with dest-node = 0 to trigger sync between CNs
            try
            {
                powerLinkDevice.SendAndReceiveIdentRequest(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "An exception occured:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                powerLinkDevice.CloseDevice();
                return;
            }

            int progress = 0;
            byte i = 0;

            // The loop has no end condition. It stops only when the user cancels (checked after
            // each request) or when a request throws, which breaks out to CloseDevice. Worked
            // example: i = 0 polls node 1; when i++ reaches 239, i goes back to 0, so IDs 1 to 239
            // are polled again and again.
            while (true)
            {
                if (!nodes[i])
                {
                    TheProgressUpdate(progress, "Scanning node ID " + (i + 1));
                    try
                    {
                        info = powerLinkDevice.SendAndReceiveIdentRequest((byte) (i + 1));
                    } 
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "An exception occured:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    }

                    //If cancel button is pressed, clode connection to device -- return
                    if (worker.CancellationPending)
                    {
                        powerLinkDevice.CloseDevice();
                        return;
                    }
                    // An empty reply means no node answered at this ID; otherwise the reply is the
                    // MAC stored in NodeInfo.Mac.
                    if (info != string.Empty)
                    {
                        TheProgressUpdate(progress, "Fetching info from node " + (i + 1));
                        string theName;
                        try
                        {
                            theName = powerLinkDevice.GetManufactDevName((byte)(i + 1));
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, "An exception occured:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }    
                       
                        // The percentage argument is not used. The NodeInfo travels in UserState
                        // to the ProgressChanged handler, which runs on the UI thread.
                        worker.ReportProgress(0, new NodeInfo()
                        {
                            ID = i + 1,
                            ManufactDevName = theName,
                            Mac = info,
                        });                
                        nodes[i] = true;
                    }
                }
                
                i++;
                if (i == 239)
                {
                    i = 0; //When we have progressed through theArray, start from 0 again.
                }
                
            }
            powerLinkDevice.CloseDevice();
        }

        /// <summary>
        /// Adds each discovered node on the UI thread, where it is safe to change the bound list.
        /// </summary>
        private void identifyWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var nodeInfo = (NodeInfo)e.UserState;

            detectedNodes.Add(nodeInfo);

        }

        /// <summary>
        /// Overwrites AutoloadInformation.xml in the machine-level isolated store
        /// (FileMode.Create). SelectedItem must not be null, which the upload path ensures by
        /// checking SelectedIndex first.
        /// </summary>
        public void WriteAutoloadInfotoXml()
        {
            var serializer = new XmlSerializer(typeof(AutoloadContainer));
            var autoload = new AutoloadContainer()
            {
                AdapterInfo = adapterComboBox.SelectedItem.ToString(),
                Nodes = detectedNodes.ToArray(),
                };

            //Find an store
            using (IsolatedStorageFile store = IsolatedStorageFile.GetMachineStoreForDomain())
            {
                //Our isolated storagestream 
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("AutoloadInformation.xml", FileMode.Create, store))
                {
                    //And write away: 
                    serializer.Serialize(stream, autoload);
                }
            }
        }


        /// <summary>
        /// Only sets CancellationPending; the scan loop sees it after its next ident request
        /// returns and then closes the device.
        /// </summary>
        private void StopScanbutton_Click(object sender, EventArgs e)
        {
                identifyWorker.CancelAsync();
        }

        /// <summary>
        /// e.Error holds any exception that escaped identifyWorker_DoWork. The rest puts the
        /// controls back in the idle state: the progress bar returns from Marquee to Blocks, and
        /// Stop is disabled.
        /// </summary>
        private void identifyWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Ensure that the tread is not busy.
            do { } while (identifyWorker.IsBusy);
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "An exception occured:", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            theToolStripStatusLabel.Text = "Scan stopped";
            uploadButton.Enabled = true;
            adapterComboBox.Enabled = true;
            scanButton.Enabled = true;
            theToolStripProgressBar.Style = ProgressBarStyle.Blocks;
            theToolStripProgressBar.Value = 0;
            StopScanButton.Enabled = false;
        }

        /// <summary>
        /// Any exception from ShowHelp is discarded, so failing to open the help file leaves the
        /// form as it was.
        /// </summary>
        private void viewHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Help.ShowHelp(this, helpFile);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as the menu item: F1 on the form opens the help file and ignores any exception.
        /// </summary>
        private void MainForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            try
            {
                Help.ShowHelp(this, helpFile);
            }
            catch
            {
            }
        }

        /// <summary>
        /// components owns the binding source, context menu and error provider created with it in
        /// InitializeComponent, so disposing it releases them with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and applies layout and text from the form's resources. The grid has
        /// AutoGenerateColumns off, and its three columns bind to ID, ManufactDevName and Mac.
        /// identifyWorker is set up for progress and cancellation; theBackgroundWorker has neither,
        /// so an upload cannot be stopped from the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.adapterComboBox = new ComboBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.networkGroupBox = new GroupBox();
            this.label4 = new Label();
            this.StopScanButton = new Button();
            this.dataGridView1 = new DataGridView();
            this.Column1 = new DataGridViewTextBoxColumn();
            this.Column2 = new DataGridViewTextBoxColumn();
            this.Column3 = new DataGridViewTextBoxColumn();
            this.theBindingSource = new BindingSource(this.components);
            this.scanButton = new Button();
            this.uploadButton = new Button();
            this.theStatusStrip = new StatusStrip();
            this.theToolStripProgressBar = new ToolStripProgressBar();
            this.theToolStripStatusLabel = new ToolStripStatusLabel();
            this.theBackgroundWorker = new BackgroundWorker();
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.viewHelpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.identifyWorker = new BackgroundWorker();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.theSaveFileDialog = new SaveFileDialog();
            this.errorProvider1 = new ErrorProvider(this.components);
            this.networkGroupBox.SuspendLayout();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((ISupportInitialize)(this.theBindingSource)).BeginInit();
            this.theStatusStrip.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            ((ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // adapterComboBox
            // 
            this.adapterComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.errorProvider1.SetError(this.adapterComboBox, resources.GetString("adapterComboBox.Error"));
            this.adapterComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.adapterComboBox, "adapterComboBox");
            this.adapterComboBox.Name = "adapterComboBox";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.errorProvider1.SetError(this.label2, resources.GetString("label2.Error"));
            this.label2.Name = "label2";
            // 
            // networkGroupBox
            // 
            resources.ApplyResources(this.networkGroupBox, "networkGroupBox");
            this.networkGroupBox.Controls.Add(this.label4);
            this.networkGroupBox.Controls.Add(this.StopScanButton);
            this.networkGroupBox.Controls.Add(this.dataGridView1);
            this.networkGroupBox.Controls.Add(this.scanButton);
            this.networkGroupBox.Controls.Add(this.adapterComboBox);
            this.networkGroupBox.Controls.Add(this.label1);
            this.networkGroupBox.Controls.Add(this.label2);
            this.networkGroupBox.Name = "networkGroupBox";
            this.networkGroupBox.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.errorProvider1.SetError(this.label4, resources.GetString("label4.Error"));
            this.label4.Name = "label4";
            // 
            // StopScanButton
            // 
            resources.ApplyResources(this.StopScanButton, "StopScanButton");
            this.StopScanButton.Name = "StopScanButton";
            this.StopScanButton.UseVisualStyleBackColor = true;
            this.StopScanButton.Click += new EventHandler(this.StopScanbutton_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.AutoGenerateColumns = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3});
            this.dataGridView1.DataSource = this.theBindingSource;
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // 
            // Column1
            // 
            this.Column1.DataPropertyName = "ID";
            resources.ApplyResources(this.Column1, "Column1");
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Column2
            // 
            this.Column2.DataPropertyName = "ManufactDevName";
            resources.ApplyResources(this.Column2, "Column2");
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            // 
            // Column3
            // 
            this.Column3.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.Column3.DataPropertyName = "Mac";
            resources.ApplyResources(this.Column3, "Column3");
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            // 
            // theBindingSource
            // 
            this.theBindingSource.DataSource = typeof(NodeInfo);
            // 
            // scanButton
            // 
            resources.ApplyResources(this.scanButton, "scanButton");
            this.scanButton.Name = "scanButton";
            this.scanButton.UseVisualStyleBackColor = true;
            this.scanButton.Click += new EventHandler(this.scanButton_Click);
            // 
            // uploadButton
            // 
            resources.ApplyResources(this.uploadButton, "uploadButton");
            this.errorProvider1.SetError(this.uploadButton, resources.GetString("uploadButton.Error"));
            this.uploadButton.Name = "uploadButton";
            this.uploadButton.UseVisualStyleBackColor = true;
            this.uploadButton.Click += new EventHandler(this.uploadButton_Click);
            // 
            // theStatusStrip
            // 
            this.theStatusStrip.Items.AddRange(new ToolStripItem[] {
            this.theToolStripProgressBar,
            this.theToolStripStatusLabel});
            resources.ApplyResources(this.theStatusStrip, "theStatusStrip");
            this.theStatusStrip.Name = "theStatusStrip";
            this.theStatusStrip.SizingGrip = false;
            // 
            // theToolStripProgressBar
            // 
            this.theToolStripProgressBar.Name = "theToolStripProgressBar";
            resources.ApplyResources(this.theToolStripProgressBar, "theToolStripProgressBar");
            // 
            // theToolStripStatusLabel
            // 
            resources.ApplyResources(this.theToolStripStatusLabel, "theToolStripStatusLabel");
            this.theToolStripStatusLabel.Name = "theToolStripStatusLabel";
            // 
            // theBackgroundWorker
            // 
            this.theBackgroundWorker.DoWork += new DoWorkEventHandler(this.theBackgroundWorker_DoWork);
            this.theBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.theBackgroundWorker_RunWorkerCompleted);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.helpToolStripMenuItem});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.viewHelpToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // viewHelpToolStripMenuItem
            // 
            this.viewHelpToolStripMenuItem.Name = "viewHelpToolStripMenuItem";
            resources.ApplyResources(this.viewHelpToolStripMenuItem, "viewHelpToolStripMenuItem");
            this.viewHelpToolStripMenuItem.Click += new EventHandler(this.viewHelpToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // identifyWorker
            // 
            this.identifyWorker.WorkerReportsProgress = true;
            this.identifyWorker.WorkerSupportsCancellation = true;
            this.identifyWorker.DoWork += new DoWorkEventHandler(this.identifyWorker_DoWork);
            this.identifyWorker.ProgressChanged += new ProgressChangedEventHandler(this.identifyWorker_ProgressChanged);
            this.identifyWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.identifyWorker_RunWorkerCompleted);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            resources.ApplyResources(this.errorProvider1, "errorProvider1");
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.theStatusStrip);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.uploadButton);
            this.Controls.Add(this.networkGroupBox);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Load += new EventHandler(this.MainForm_Load);
            this.HelpRequested += new HelpEventHandler(this.MainForm_HelpRequested);
            this.networkGroupBox.ResumeLayout(false);
            this.networkGroupBox.PerformLayout();
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            ((ISupportInitialize)(this.theBindingSource)).EndInit();
            this.theStatusStrip.ResumeLayout(false);
            this.theStatusStrip.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
