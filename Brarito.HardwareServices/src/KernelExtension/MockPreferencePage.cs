/*
 * Keeps a list of mock scripts and shows it in a list view with a toolbar for adding, editing,
 * removing, activating, clearing, importing and exporting. The m_scripts list holds the data.
 * Every handler changes that list and then calls RefreshList, which rebuilds the list view from
 * it. Each row's Tag holds the same Script object, so selection handlers work on the list entry
 * directly. LoadValues and SaveValues move the list to and from the "MockScripts" preference as an
 * array of per-script JSON strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Brarito.KioskEngine.ComponentModel;
using Brarito.Core;
using Brarito.HardwareServices.KernelExtension.Properties;

namespace Brarito.HardwareServices.KernelExtension
{
    public class MockPreferencePage : UserControl, IPreferencePageHost
    {
        /// <summary>
        /// Holds the data behind the list view. Rows are rebuilt from it and never read back, so a
        /// change made only to a row is lost on the next refresh.
        /// </summary>
        private readonly List<Script> m_scripts = new List<Script>();
        /// <summary>
        /// Set while RefreshList is rebuilding, so a nested call during the rebuild returns at
        /// once.
        /// </summary>
        private bool m_isRefreshing;
        private System.ComponentModel.IContainer components;
        private ToolStrip m_toolStrip;
        private ToolStripButton m_addToolStripButton;
        private ToolStripButton m_refreshToolStripButton;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton m_removeToolStripButton;
        private ToolStripButton m_clearToolStripButton;
        private ColumnHeader m_scriptNameColumnHeader;
        private ColumnHeader m_scenarioNameColumnHeader;
        private ColumnHeader m_runTimeColumnHeader;
        private ListView m_listView;
        private ColumnHeader m_scriptSizeColumnHeader;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton m_exportToolStripButton;
        private ToolStripButton m_importToolStripButton;
        private ToolStripButton m_editToolStripButton;
        private ToolStripButton m_makeActiveToolStripButton;
        private Label m_headerLabel;

        /// <summary>
        /// Creates a new instance of the <see cref="MockPreferencePage"/> type.
        /// </summary>
        public MockPreferencePage()
        {
            InitializeComponent();
        }

        #region IPreferencePageHost Members

        /// <summary>
        /// Saves the values.
        /// </summary>
        /// <param name="preferencePage">The preference page.</param>
        public bool SaveValues(IPreferencePage preferencePage)
        {
            // Each script is serialized on its own, so the stored value is a string array and not
            // one JSON document. Save never fails, so the method always returns true.
            var scripts = new List<string>();
            foreach (var script in m_scripts)
            {
                scripts.Add(script.ToJson());
            }
            preferencePage.SetValue("MockScripts", scripts.ToArray());

            return true;
        }

        /// <summary>
        /// Loads the values.
        /// </summary>
        /// <param name="preferencePage">The preference page.</param>
        public void LoadValues(IPreferencePage preferencePage)
        {
            // Clearing first makes a load replace the list rather than append to it. A missing key
            // falls back to the empty array, which leaves the list empty.
            m_scripts.Clear();
            var scripts = preferencePage.GetValue("MockScripts", new string[0]);
            foreach (var script in scripts)
            {
                m_scripts.Add(script.ToObject<Script>());
            }
            RefreshList();
        }

        #endregion

        private void OnSelectedScenarioChanged(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one item is selected, and index 0 is always that
            // item.
            m_removeToolStripButton.Enabled = m_listView.SelectedItems.Count > 0;
            m_editToolStripButton.Enabled = m_listView.SelectedItems.Count > 0;
            m_makeActiveToolStripButton.Enabled = m_listView.SelectedItems.Count > 0;

            if (m_listView.SelectedItems.Count > 0)
            {
                var script = m_listView.SelectedItems[0].Tag as Script;
                if (script != null)
                {
                    m_makeActiveToolStripButton.Checked = script.IsActive;
                }
            }
        }

        private void OnAdd(object sender, EventArgs e)
        {
            ScriptEditorForm form = new ScriptEditorForm();
            form.ShowDialog();

            // The script is added whenever these three fields are non-empty, whatever way the
            // dialog closed. Code may be empty.
            if (!string.IsNullOrEmpty(form.ScriptName)
                && !string.IsNullOrEmpty(form.ScenarioName)
                && !string.IsNullOrEmpty(form.RunTime))
            {
                m_scripts.Add(new Script { Name = form.ScriptName, Scenario = form.ScenarioName, RunTime = form.RunTime, Code = form.Code });
                RefreshList();
            }
            form.Dispose();
        }

        private void OnRemove(object sender, EventArgs e)
        {
            if (m_listView.SelectedItems.Count == 0)
            {
                return;
            }
            var script = m_listView.SelectedItems[0].Tag as Script;
            if (script == null)
            {
                return;
            }
            // Remove matches by reference, so another script with identical values stays in the
            // list.
            m_scripts.Remove(script);
            RefreshList();
        }

        private void OnClear(object sender, EventArgs e)
        {
            m_scripts.Clear();
            RefreshList();
        }

        private void OnMakeActive(object sender, EventArgs e)
        {
            // Reads the first selected item without checking the count, and so depends on this
            // button being enabled only while an item is selected.
            var script = m_listView.SelectedItems[0].Tag as Script;
            if (script == null)
            {
                return;
            }
            // Clears the flag on every script with the same Name, the selected one included,
            // before setting it. With two "Printer" scripts for scenarios A and B, activating B
            // turns A off, while scripts with other names keep their flags.
            foreach (var item in m_scripts)
            {
                if (item.Name == script.Name)
                {
                    item.IsActive = false;
                }
            }
            script.IsActive = true;
            m_makeActiveToolStripButton.Checked = true;
            RefreshList();
        }

        private void OnExport(object sender, EventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = "Mock scripts (*.json)|*.json|All files (*.*)|*.*", DefaultExt = "json" };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The whole list is written as one JSON array, unlike SaveValues, which stores one
                // string per script.
                File.WriteAllText(dialog.FileName, m_scripts.ToJson());
            }
        }

        private void OnImport(object sender, EventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Mock scripts (*.json)|*.json|All files (*.*)|*.*" };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // Imported scripts are appended to the current list, so importing the same file
                // twice gives duplicates.
                m_scripts.AddRange(File.ReadAllText(dialog.FileName).ToObject<List<Script>>());
                RefreshList();
            }
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void OnItemActivate(object sender, EventArgs e)
        {
            if (m_listView.SelectedItems.Count == 0)
            {
                return;
            }

            var script = m_listView.SelectedItems[0].Tag as Script;
            if (script == null)
            {
                return;
            }

            ScriptEditorForm form = new ScriptEditorForm();
            form.ScriptName = script.Name;
            form.ScenarioName = script.Scenario;
            form.RunTime = script.RunTime;
            form.Code = script.Code;
            // Edits are copied back only on OK. The list is refreshed either way.
            if (form.ShowDialog() == DialogResult.OK)
            {
                script.Name = form.ScriptName;
                script.Scenario = form.ScenarioName;
                script.RunTime = form.RunTime;
                script.Code = form.Code;
            }
            form.Dispose();
            RefreshList();
        }

        private void RefreshList()
        {
            if (m_isRefreshing)
            {
                return;
            }
            try
            {
                m_isRefreshing = true;
                m_listView.SuspendLayout();
                m_listView.BeginUpdate();
                // Rows are rebuilt from scratch. Scenario comes first in each row because that is
                // the first column added to the list view.
                m_listView.Items.Clear();
                foreach (var script in m_scripts)
                {
                    var item = new ListViewItem(script.Scenario) { Tag = script };
                    item.SubItems.Add(script.Name);
                    item.SubItems.Add(script.RunTime);
                    // The size is the character count of Code, passed through FormatAsByteSize.
                    item.SubItems.Add(script.Code.Length.FormatAsByteSize());
                    // Active scripts are highlighted in yellow, and the rest use the list's own
                    // background.
                    item.BackColor = script.IsActive ? Color.Yellow : m_listView.BackColor;
                    m_listView.Items.Add(item);
                }
                m_listView.EndUpdate();
                m_listView.ResumeLayout();
                // Clear is enabled only while there is at least one row.
                m_clearToolStripButton.Enabled = m_listView.Items.Count > 0;
            }
            finally
            {
                // Resetting the flag in finally keeps later refreshes working even if building a
                // row throws.
                m_isRefreshing = false;
            }
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_toolStrip = new ToolStrip();
            this.m_refreshToolStripButton = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.m_addToolStripButton = new ToolStripButton();
            this.m_removeToolStripButton = new ToolStripButton();
            this.m_editToolStripButton = new ToolStripButton();
            this.m_makeActiveToolStripButton = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.m_clearToolStripButton = new ToolStripButton();
            this.m_exportToolStripButton = new ToolStripButton();
            this.m_importToolStripButton = new ToolStripButton();
            this.m_scriptNameColumnHeader = new ColumnHeader();
            this.m_scenarioNameColumnHeader = new ColumnHeader();
            this.m_runTimeColumnHeader = new ColumnHeader();
            this.m_listView = new ListView();
            this.m_scriptSizeColumnHeader = new ColumnHeader();
            this.m_headerLabel = new Label();
            this.m_toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_headerLabel
            // 
            this.m_headerLabel.Location = new System.Drawing.Point(0, 0);
            this.m_headerLabel.Name = "m_headerLabel";
            this.m_headerLabel.Size = new System.Drawing.Size(542, 38);
            this.m_headerLabel.TabIndex = 7;
            this.m_headerLabel.Text = "  Hardware Service: Mock Settings";
            this.m_headerLabel.BackColor = System.Drawing.Color.Gold;
            this.m_headerLabel.ForeColor = System.Drawing.Color.Black;
            this.m_headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_headerLabel.Anchor = ((AnchorStyles)((AnchorStyles.Top)));
            this.m_headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_toolStrip
            // 
            this.m_toolStrip.CanOverflow = false;
            this.m_toolStrip.Dock = DockStyle.None;
            this.m_toolStrip.Items.AddRange(new ToolStripItem[] {
            this.m_refreshToolStripButton,
            this.toolStripSeparator1,
            this.m_addToolStripButton,
            this.m_removeToolStripButton,
            this.m_editToolStripButton,
            this.m_makeActiveToolStripButton,
            this.toolStripSeparator2,
            this.m_clearToolStripButton,
            this.m_exportToolStripButton,
            this.m_importToolStripButton});
            this.m_toolStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
            this.m_toolStrip.Location = new System.Drawing.Point(0, 38);
            this.m_toolStrip.Name = "m_toolStrip";
            this.m_toolStrip.Size = new System.Drawing.Size(197, 23);
            this.m_toolStrip.TabIndex = 0;
            this.m_toolStrip.Text = "toolStrip1";
            // 
            // m_refreshToolStripButton
            // 
            this.m_refreshToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_refreshToolStripButton.Image = Resources.Refresh;
            this.m_refreshToolStripButton.ImageTransparentColor = Color.Magenta;
            this.m_refreshToolStripButton.Name = "m_refreshToolStripButton";
            this.m_refreshToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.m_refreshToolStripButton.Text = "Refresh";
            this.m_refreshToolStripButton.Click += OnRefresh;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 23);
            // 
            // m_addToolStripButton
            // 
            this.m_addToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_addToolStripButton.Image = Resources.Plus;
            this.m_addToolStripButton.ImageTransparentColor = Color.Magenta;
            this.m_addToolStripButton.Name = "m_addToolStripButton";
            this.m_addToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.m_addToolStripButton.Text = "Add Script Scenario";
            this.m_addToolStripButton.Click += OnAdd;
            // 
            // m_removeToolStripButton
            // 
            this.m_removeToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_removeToolStripButton.Enabled = false;
            this.m_removeToolStripButton.Image = Resources.Minus;
            this.m_removeToolStripButton.ImageTransparentColor = Color.Magenta;
            this.m_removeToolStripButton.Name = "m_removeToolStripButton";
            this.m_removeToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.m_removeToolStripButton.Text = "Remove";
            this.m_removeToolStripButton.Click += OnRemove;
            // 
            // m_editToolStripButton
            // 
            this.m_editToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_editToolStripButton.Enabled = false;
            this.m_editToolStripButton.Image = Resources.Edit;
            this.m_editToolStripButton.ImageTransparentColor = Color.Magenta;
            this.m_editToolStripButton.Name = "m_editToolStripButton";
            this.m_editToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.m_editToolStripButton.Text = "Edit";
            this.m_editToolStripButton.Click += OnItemActivate;
            // 
            // m_makeActiveToolStripButton
            // 
            this.m_makeActiveToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_makeActiveToolStripButton.Enabled = false;
            this.m_makeActiveToolStripButton.Image = Resources.Execute;
            this.m_makeActiveToolStripButton.ImageTransparentColor = Color.Magenta;
            this.m_makeActiveToolStripButton.Name = "m_makeActiveToolStripButton";
            this.m_makeActiveToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.m_makeActiveToolStripButton.Text = "Make Active";
            this.m_makeActiveToolStripButton.Click += OnMakeActive;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 23);
            // 
            // m_clearToolStripButton
            // 
            this.m_clearToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_clearToolStripButton.Enabled = false;
            this.m_clearToolStripButton.Image = Resources.Clean;
            this.m_clearToolStripButton.ImageTransparentColor = Color.Magenta;
            this.m_clearToolStripButton.Name = "m_clearToolStripButton";
            this.m_clearToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.m_clearToolStripButton.Text = "Clear List";
            this.m_clearToolStripButton.Click += OnClear;
            // 
            // m_exportToolStripButton
            // 
            this.m_exportToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_exportToolStripButton.Image = Resources.SaveAs;
            this.m_exportToolStripButton.ImageTransparentColor = Color.Magenta;
            this.m_exportToolStripButton.Name = "m_exportToolStripButton";
            this.m_exportToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.m_exportToolStripButton.Text = "Export";
            this.m_exportToolStripButton.Click += OnExport;
            // 
            // m_importToolStripButton
            // 
            this.m_importToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_importToolStripButton.Image = Resources.Open;
            this.m_importToolStripButton.ImageTransparentColor = Color.Magenta;
            this.m_importToolStripButton.Name = "m_importToolStripButton";
            this.m_importToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.m_importToolStripButton.Text = "Import";
            this.m_importToolStripButton.Click += OnImport;
            // 
            // m_scriptNameColumnHeader
            // 
            this.m_scriptNameColumnHeader.Text = "Script Name";
            this.m_scriptNameColumnHeader.Width = 150;
            // 
            // m_scenarioNameColumnHeader
            // 
            this.m_scenarioNameColumnHeader.Text = "Scenario Name";
            this.m_scenarioNameColumnHeader.Width = 150;
            // 
            // m_runTimeColumnHeader
            // 
            this.m_runTimeColumnHeader.Text = "Run time";
            // 
            // m_listView
            // 
            this.m_listView.Columns.AddRange(new ColumnHeader[] {
            this.m_scenarioNameColumnHeader,
            this.m_scriptNameColumnHeader,
            this.m_runTimeColumnHeader,
            this.m_scriptSizeColumnHeader});
            this.m_listView.FullRowSelect = true;
            this.m_listView.HideSelection = false;
            this.m_listView.Location = new System.Drawing.Point(0, 64);
            this.m_listView.MultiSelect = false;
            this.m_listView.Name = "m_listView";
            this.m_listView.Size = new System.Drawing.Size(542, 442);
            this.m_listView.TabIndex = 1;
            this.m_listView.UseCompatibleStateImageBehavior = false;
            this.m_listView.View = View.Details;
            this.m_listView.ItemActivate += OnItemActivate;
            this.m_listView.SelectedIndexChanged += OnSelectedScenarioChanged;
            // 
            // m_scriptSizeColumnHeader
            // 
            this.m_scriptSizeColumnHeader.Text = "Size (bytes)";
            this.m_scriptSizeColumnHeader.Width = 110;
            // 
            // MockPreferencePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_headerLabel);
            this.Controls.Add(this.m_listView);
            this.Controls.Add(this.m_toolStrip);
            this.Name = "MockPreferencePage";
            this.Size = new System.Drawing.Size(542, 506);
            this.m_toolStrip.ResumeLayout(false);
            this.m_toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// These public fields are what ToJson and ToObject turn into text and back, both for the
        /// preference strings and for exported files.
        /// </summary>
        private sealed class Script
        {
            public bool IsActive;
            public string Name;
            public string Scenario;
            public string RunTime;
            public string Code;
        }
    }
}
