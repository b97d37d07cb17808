/*
 * A dialog that lists the report server instances from the Watcher property, one checkable row
 * each, pre-checked where the add-on's assembly is present. Applying walks the rows: checked rows
 * that are absent or Corrupted are installed, and unchecked rows that are present are uninstalled.
 * Each success is flagged in the InventoryWatcher property. Both properties must be set before the
 * form is shown, because Load and Apply read them without checks. The caller saves the inventory
 * after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GarteTo.SSRSExtension.Installer
{
    public enum InstallModeEnum
    { 
        Install,
        Uninstall
    }

    public class InstallWindow : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button op_Install;
        private System.Windows.Forms.Button op_Exit;
        private Label label1;
        private ListView listView1;
        private ColumnHeader nameColumnHeader;
        private ColumnHeader versionColumnHeader;
        private ColumnHeader sqlPathColumnHeader;
        private ColumnHeader statusColumnHeader;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.op_Install = new System.Windows.Forms.Button();
            this.op_Exit = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.listView1 = new System.Windows.Forms.ListView();
            this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.versionColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.sqlPathColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.statusColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // op_Install
            // 
            this.op_Install.Location = new System.Drawing.Point(540, 355);
            this.op_Install.Name = "op_Install";
            this.op_Install.Size = new System.Drawing.Size(105, 23);
            this.op_Install.TabIndex = 0;
            this.op_Install.Text = "Apply Changes";
            this.op_Install.UseVisualStyleBackColor = true;
            this.op_Install.Click += new System.EventHandler(this.op_Install_Click);
            // 
            // op_Exit
            // 
            this.op_Exit.Location = new System.Drawing.Point(459, 355);
            this.op_Exit.Name = "op_Exit";
            this.op_Exit.Size = new System.Drawing.Size(75, 23);
            this.op_Exit.TabIndex = 1;
            this.op_Exit.Text = "Cancel";
            this.op_Exit.UseVisualStyleBackColor = true;
            this.op_Exit.Click += new System.EventHandler(this.op_Exit_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(417, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Select the Reporting Service instances to install or uninstall XAML rendering ext" +
                "ension";
            // 
            // listView1
            // 
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumnHeader,
            this.statusColumnHeader,
            this.versionColumnHeader,
            this.sqlPathColumnHeader});
            this.listView1.Location = new System.Drawing.Point(16, 38);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(629, 311);
            this.listView1.TabIndex = 4;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // nameColumnHeader
            // 
            this.nameColumnHeader.Text = "Reporting Server Instance Name";
            this.nameColumnHeader.Width = 193;
            // 
            // versionColumnHeader
            // 
            this.versionColumnHeader.Text = "Version";
            this.versionColumnHeader.Width = 87;
            // 
            // sqlPathColumnHeader
            // 
            this.sqlPathColumnHeader.Text = "SQL Path";
            this.sqlPathColumnHeader.Width = 344;
            // 
            // statusColumnHeader
            // 
            this.statusColumnHeader.Text = "Status";
            this.statusColumnHeader.Width = 122;
            // 
            // InstallWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(657, 390);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.op_Exit);
            this.Controls.Add(this.op_Install);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "InstallWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GarteTo XAML Rendering Extension Installer";
            this.Load += new System.EventHandler(this.OnStartingUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public InstallWindow()
        {
            InitializeComponent();
        }

        public InstallModeEnum InstallMode { get; set; }
        public RsWatcher Watcher { get; set; }
        public InventoryWatcher InventoryWatcher { get; set; }

        /// <summary>
        /// Runs on Load. The sub-items must be added as Status, Version, SQL Path to match the
        /// column order given to AddRange, which differs from the order of the column fields.
        /// </summary>
        private void OnStartingUp(object sender, EventArgs e)
        {
            this.listView1.Items.Clear();
            try
            {
                // EndUpdate sits in the finally block so the list repaints even if building a row
                // throws.
                this.listView1.BeginUpdate();

                RsLitViewItem item;
                // Checked mirrors IsExtensionInstalled, so an untouched row means no change on
                // Apply, except that a row left checked while Corrupted is reinstalled.
                foreach (RsItem rsItem in this.Watcher.RsItems)
                {
                    //Create an instance for the listview item class with an template to the server object
                    item = new RsLitViewItem(){Text = rsItem.InstanceName, 
                                               Checked = rsItem.IsExtensionInstalled, 
                                               RsItem = rsItem};

                    item.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = rsItem.InstallStatus.ToString() });
                    item.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = rsItem.Version.ToString() });
                    item.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = rsItem.SqlPath });

                    this.listView1.Items.Add(item);
                }
            }            
            finally 
            {
                this.listView1.EndUpdate();
            }
        }

        private void op_Exit_Click(object sender, EventArgs e)
        {
            // Cancel also returns OK. The caller does not read the result and saves the inventory
            // either way.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Rows that are checked and already Installed are skipped, so applying twice doesn't copy
        /// files or add entries again. A false result from the helper only leaves that row's
        /// inventory flag unchanged.
        /// </summary>
        private void op_Install_Click(object sender, EventArgs e)
        {
            InstallerHelper helper = new InstallerHelper(this.InventoryWatcher.AssemblyPath);

            foreach (RsLitViewItem item in this.listView1.Items)
            {
                if (item.Checked)
                {
                    //check if the install status is corrupted or not installed
                    if (!item.RsItem.IsExtensionInstalled ||
                                item.RsItem.InstallStatus == ExtensionStatusEnum.Corrupted)
                        if (helper.Install(item.RsItem))
                            InventoryWatcher.SetInstallFlag(item.RsItem);
                }
                else
                {
                    if (item.RsItem.IsExtensionInstalled)
                        if (helper.Uninstall(item.RsItem))
                            InventoryWatcher.SetUninstallFlag(item.RsItem);
                }
            }

            MessageBox.Show ("Installation successfully completed.\r\n\r\nYou have to reboot SSRS to apply the changes.");

            // Reuses the Cancel handler to close the dialog with OK.
            this.op_Exit_Click(this, EventArgs.Empty);
        }
    }
}
