using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Firmware_uploader
{
    /// <summary>
    /// Shows the title, version, copyright, company and description attributes of this assembly.
    /// </summary>
    public class AboutBox : Form
    {
        private Label labelProductName;
        private Label labelVersion;
        private Label labelCopyright;
        private Label labelCompanyName;
        private TextBox textBoxDescription;
        private Button okButton;

        public AboutBox()
        {
            InitializeComponent();
            Assembly assembly = Assembly.GetExecutingAssembly();
            this.Text = "About " + AssemblyTitle(assembly);
            this.labelProductName.Text = AssemblyTitle(assembly);
            this.labelVersion.Text = "Version " + assembly.GetName().Version;
            this.labelCopyright.Text = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
            this.labelCompanyName.Text = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            this.textBoxDescription.Text = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
        }

        /// <summary>
        /// The title attribute, or the file name of the assembly when it has none.
        /// </summary>
        private static string AssemblyTitle(Assembly assembly)
        {
            string title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
            // An empty title counts as missing, so the caption never reads just "About ".
            return string.IsNullOrEmpty(title) ? assembly.GetName().Name : title;
        }

        /// <summary>
        /// Stacks the four labels 24 pixels apart above the read-only description box, with OK at
        /// the bottom right; AcceptButton lets Enter close the dialog with the button's
        /// DialogResult.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelProductName = new Label();
            this.labelVersion = new Label();
            this.labelCopyright = new Label();
            this.labelCompanyName = new Label();
            this.textBoxDescription = new TextBox();
            this.okButton = new Button();
            this.SuspendLayout();
            // 
            // labelProductName
            // 
            this.labelProductName.Location = new Point(12, 12);
            this.labelProductName.Name = "labelProductName";
            this.labelProductName.Size = new Size(360, 17);
            this.labelProductName.TabIndex = 0;
            // 
            // labelVersion
            // 
            this.labelVersion.Location = new Point(12, 36);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new Size(360, 17);
            this.labelVersion.TabIndex = 1;
            // 
            // labelCopyright
            // 
            this.labelCopyright.Location = new Point(12, 60);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new Size(360, 17);
            this.labelCopyright.TabIndex = 2;
            // 
            // labelCompanyName
            // 
            this.labelCompanyName.Location = new Point(12, 84);
            this.labelCompanyName.Name = "labelCompanyName";
            this.labelCompanyName.Size = new Size(360, 17);
            this.labelCompanyName.TabIndex = 3;
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Location = new Point(12, 108);
            this.textBoxDescription.Multiline = true;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.ReadOnly = true;
            this.textBoxDescription.ScrollBars = ScrollBars.Both;
            this.textBoxDescription.Size = new Size(360, 90);
            this.textBoxDescription.TabIndex = 4;
            this.textBoxDescription.TabStop = false;
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(297, 210);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "&OK";
            // 
            // AboutBox
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(384, 245);
            this.Controls.Add(this.labelProductName);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelCopyright);
            this.Controls.Add(this.labelCompanyName);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
