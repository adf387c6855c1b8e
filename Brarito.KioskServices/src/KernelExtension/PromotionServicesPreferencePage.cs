/*
 * Edits the promotion settings held on the PromotionServicesProxy singleton: three on/off flags
 * and a list of promotion code entries. LoadValues fills both combo boxes with enum names, copies
 * the flags into check boxes, and parses each pipe-delimited entry into a four-column list view
 * row. Each check box handler writes its flag straight back to the proxy. Add and Remove change
 * the list view first and then call SavePromoCodes, which rebuilds every entry from the rows and
 * replaces the proxy's whole list. No value waits for SaveValues to be written.
 */
using Brarito.KioskServices.Proxy;
using Brarito.KioskServices.Proxy.ComponentModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Brarito.KioskServices.KernelExtension
{
    public class PromotionServicesPreferencePage : UserControl, Brarito.KioskEngine.ComponentModel.IPreferencePageHost
    {
        /// <summary>
        /// False while LoadValues sets the controls. Setting Checked raises CheckedChanged, and the
        /// handlers use this flag to avoid writing the just-loaded values back to the proxy. It is
        /// also false until the first load, so any toggle made before then is ignored.
        /// </summary>
        private bool m_isLoaded;

        /// <summary>
        /// Constructs an instance of <see cref="PromotionServicesPreferencePage"/>.
        /// </summary>
        public PromotionServicesPreferencePage()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Saves the form values into the page.
        /// </summary>
        /// <param name="preferencePage">The page to save to.</param>
        /// <returns>true if saved.</returns>
        public bool SaveValues(Brarito.KioskEngine.ComponentModel.IPreferencePage preferencePage)
        {
            return true;
        }

        /// <summary>
        /// Loads the form values from the page.
        /// </summary>
        /// <param name="preferencePage">The page to load from.</param>
        public void LoadValues(Brarito.KioskEngine.ComponentModel.IPreferencePage preferencePage)
        {
            // Cleared first so that a repeated load also mutes the handlers.
            m_isLoaded = false;

            // Items are cleared before filling so a second load does not list every name twice.
            m_responseTypeComboBox.Items.Clear();
            foreach (string item in Enum.GetNames(typeof(PromotionValidationResponse)))
            {
                m_responseTypeComboBox.Items.Add(item);
            }
            
            m_promoIntentComboBox.Items.Clear();
            foreach (string item in Enum.GetNames(typeof(PromotionIntentCode)))
            {
                m_promoIntentComboBox.Items.Add(item);
            }

            // OnAdd reads SelectedItem from both boxes, and this selection is what gives it a
            // value. Before the first load both boxes are empty and SelectedItem is null.
            m_responseTypeComboBox.SelectedIndex = 0;
            m_promoIntentComboBox.SelectedIndex = 0;

            m_liveCallCheckBox.Checked = PromotionServicesProxy.Instance.LiveCall;
            m_simulateServerBusyCheckBox.Checked = PromotionServicesProxy.Instance.SimulateServerBusyError;
            m_simulateCommunicationsFailureCheckBox.Checked = PromotionServicesProxy.Instance.SimulateCommunicationsFailure;

            // Suspends redrawing while all rows are rebuilt.
            m_promoCodeListView.BeginUpdate();
            m_promoCodeListView.Items.Clear();
            foreach (string item in PromotionServicesProxy.Instance.PromoCodes)
            {
                // RemoveEmptyEntries drops empty fields, so an entry with fewer than four
                // non-empty fields is skipped. For example, "A||X|Y" yields three tokens and is
                // not listed. The last three fields never hold '|', so any fields before them
                // belong to a code that holds '|'.
                string[] tokens = item.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length >= 4)
                {
                    // All but the last three tokens are rejoined as the code. For example,
                    // "A|B|10|X|Y" gives five tokens, so the code is "A|B", the amount is "10",
                    // the intent is "X" and the response is "Y".
                    ListViewItem lvItem = new ListViewItem(string.Join("|", tokens, 0, tokens.Length - 3));
                    lvItem.SubItems.Add(tokens[tokens.Length - 3]);
                    lvItem.SubItems.Add(tokens[tokens.Length - 2]);
                    lvItem.SubItems.Add(tokens[tokens.Length - 1]);

                    m_promoCodeListView.Items.Add(lvItem);
                }
            }
            m_promoCodeListView.EndUpdate();

            m_isLoaded = true;
        }

        // Event Handlers

        private void OnAdd(object sender, EventArgs e)
        {
            // Clears earlier marks so that only the current failure is shown.
            m_errorProvider.SetError(m_codeTextBox, string.Empty);
            m_errorProvider.SetError(m_amountTextBox, string.Empty);

            // Only emptiness is checked, so a code made only of spaces passes. The designer caps
            // the length at 64.
            if (string.IsNullOrEmpty(m_codeTextBox.Text))
            {
                m_errorProvider.SetError(m_codeTextBox, "Promotion Code is a required value.");
                return;
            }

            decimal amount;
            // The parsed amount is used only as a check. The row stores the text as typed, and
            // TryParse uses the current culture.
            if (string.IsNullOrEmpty(m_amountTextBox.Text) || !decimal.TryParse(m_amountTextBox.Text, out amount))
            {
                m_errorProvider.SetError(m_amountTextBox, "Amount is a required value; it must be a valid decimal value.");
                return;
            }

            // Subitem order must match the column order and the field order that SavePromoCodes
            // writes.
            ListViewItem item = new ListViewItem(m_codeTextBox.Text);
            item.SubItems.Add(m_amountTextBox.Text);
            item.SubItems.Add(m_promoIntentComboBox.SelectedItem.ToString());
            item.SubItems.Add(m_responseTypeComboBox.SelectedItem.ToString());

            m_promoCodeListView.Items.Add(item);

            // Nothing checks for an existing code, so the same code can be added twice. The whole
            // list is saved after every add.
            SavePromoCodes();

            // The combo selections are kept, so several codes with the same intent and response
            // can be entered one after another.
            m_codeTextBox.Clear();
            m_amountTextBox.Clear();
            m_codeTextBox.Focus();
        }

        private void OnRemove(object sender, EventArgs e)
        {
            if (m_promoCodeListView.SelectedItems.Count == 0)
            {
                return;
            }

            foreach (ListViewItem item in m_promoCodeListView.SelectedItems)
            {
                m_promoCodeListView.Items.Remove(item);
            }

            // Reached only when at least one row was removed, so the proxy is rewritten only when
            // the list changed.
            SavePromoCodes();
        }

        private void OnSelectedPromoCodeChanged(object sender, EventArgs e)
        {
            // The designer starts the button disabled, and it stays enabled only while a row is
            // selected.
            m_removeButton.Enabled = (m_promoCodeListView.SelectedItems.Count > 0);
        }

        private void OnLiveCallCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            PromotionServicesProxy.Instance.LiveCall = m_liveCallCheckBox.Checked;
        }

        private void OnSimulateServerBusyCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            PromotionServicesProxy.Instance.SimulateServerBusyError = m_simulateServerBusyCheckBox.Checked;
        }

        private void OnSimulateCommunicationsFailureCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            PromotionServicesProxy.Instance.SimulateCommunicationsFailure = m_simulateCommunicationsFailureCheckBox.Checked;
        }

        /// <summary>
        /// Produces one "code|amount|intent|response" string per row, in list view order.
        /// LoadValues reverses this by taking the last three fields.
        /// </summary>
        private void SavePromoCodes()
        {
            List<string> promoCodes = new List<string>();
            foreach (ListViewItem item in m_promoCodeListView.Items)
            {
                // SubItems[0] is the row's own text, which holds the code.
                promoCodes.Add(string.Format("{0}|{1}|{2}|{3}", item.SubItems[0].Text, item.SubItems[1].Text, item.SubItems[2].Text, item.SubItems[3].Text));
            }
            // The proxy's list is replaced, not merged. Removing the last row stores an empty
            // array.
            PromotionServicesProxy.Instance.PromoCodes = promoCodes.ToArray();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_amountTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_simulateServerBusyCheckBox = new System.Windows.Forms.CheckBox();
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_simulateCommunicationsFailureCheckBox = new System.Windows.Forms.CheckBox();
            this.m_removeButton = new System.Windows.Forms.Button();
            this.m_addButton = new System.Windows.Forms.Button();
            this.m_responseTypeComboBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_codeTextBox = new System.Windows.Forms.TextBox();
            this.m_codeColumnHeader = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_promoCodeListView = new System.Windows.Forms.ListView();
            this.m_amountColumnHeader = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_promoIntentColumnHeader = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_responseTypeColumnHeader = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_liveCallCheckBox = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_promoIntentComboBox = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.m_headerLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_amountTextBox
            // 
            this.m_amountTextBox.Location = new System.Drawing.Point(114, 164);
            this.m_amountTextBox.Name = "m_amountTextBox";
            this.m_amountTextBox.Size = new System.Drawing.Size(80, 20);
            this.m_amountTextBox.TabIndex = 6;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(64, 168);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(46, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "Amount:";
            // 
            // m_simulateServerBusyCheckBox
            // 
            this.m_simulateServerBusyCheckBox.AutoSize = true;
            this.m_simulateServerBusyCheckBox.Location = new System.Drawing.Point(28, 100);
            this.m_simulateServerBusyCheckBox.Name = "m_simulateServerBusyCheckBox";
            this.m_simulateServerBusyCheckBox.Size = new System.Drawing.Size(126, 17);
            this.m_simulateServerBusyCheckBox.TabIndex = 2;
            this.m_simulateServerBusyCheckBox.Text = "Simulate Server Busy";
            this.m_simulateServerBusyCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateServerBusyCheckBox.CheckedChanged += new System.EventHandler(this.OnSimulateServerBusyCheckChanged);
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // m_simulateCommunicationsFailureCheckBox
            // 
            this.m_simulateCommunicationsFailureCheckBox.AutoSize = true;
            this.m_simulateCommunicationsFailureCheckBox.Location = new System.Drawing.Point(28, 77);
            this.m_simulateCommunicationsFailureCheckBox.Name = "m_simulateCommunicationsFailureCheckBox";
            this.m_simulateCommunicationsFailureCheckBox.Size = new System.Drawing.Size(180, 17);
            this.m_simulateCommunicationsFailureCheckBox.TabIndex = 1;
            this.m_simulateCommunicationsFailureCheckBox.Text = "Simulate Communications Failure";
            this.m_simulateCommunicationsFailureCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateCommunicationsFailureCheckBox.CheckedChanged += new System.EventHandler(this.OnSimulateCommunicationsFailureCheckChanged);
            // 
            // m_removeButton
            // 
            this.m_removeButton.Enabled = false;
            this.m_removeButton.Location = new System.Drawing.Point(21, 469);
            this.m_removeButton.Name = "m_removeButton";
            this.m_removeButton.Size = new System.Drawing.Size(75, 23);
            this.m_removeButton.TabIndex = 12;
            this.m_removeButton.Text = "Remove";
            this.m_removeButton.UseVisualStyleBackColor = true;
            this.m_removeButton.Click += new System.EventHandler(this.OnRemove);
            // 
            // m_addButton
            // 
            this.m_addButton.Location = new System.Drawing.Point(380, 216);
            this.m_addButton.Name = "m_addButton";
            this.m_addButton.Size = new System.Drawing.Size(75, 23);
            this.m_addButton.TabIndex = 9;
            this.m_addButton.Text = "Add";
            this.m_addButton.UseVisualStyleBackColor = true;
            this.m_addButton.Click += new System.EventHandler(this.OnAdd);
            // 
            // m_responseTypeComboBox
            // 
            this.m_responseTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_responseTypeComboBox.FormattingEnabled = true;
            this.m_responseTypeComboBox.Location = new System.Drawing.Point(114, 216);
            this.m_responseTypeComboBox.Name = "m_responseTypeComboBox";
            this.m_responseTypeComboBox.Size = new System.Drawing.Size(260, 21);
            this.m_responseTypeComboBox.TabIndex = 8;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(23, 219);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(85, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Response Type:";
            // 
            // m_codeTextBox
            // 
            this.m_codeTextBox.Location = new System.Drawing.Point(114, 139);
            this.m_codeTextBox.MaxLength = 64;
            this.m_codeTextBox.Name = "m_codeTextBox";
            this.m_codeTextBox.Size = new System.Drawing.Size(148, 20);
            this.m_codeTextBox.TabIndex = 4;
            // 
            // m_codeColumnHeader
            // 
            this.m_codeColumnHeader.Text = "Code";
            this.m_codeColumnHeader.Width = 115;
            // 
            // m_promoCodeListView
            // 
            this.m_promoCodeListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_codeColumnHeader,
            this.m_amountColumnHeader,
            this.m_promoIntentColumnHeader,
            this.m_responseTypeColumnHeader});
            this.m_promoCodeListView.FullRowSelect = true;
            this.m_promoCodeListView.Location = new System.Drawing.Point(21, 267);
            this.m_promoCodeListView.Name = "m_promoCodeListView";
            this.m_promoCodeListView.Size = new System.Drawing.Size(499, 196);
            this.m_promoCodeListView.TabIndex = 11;
            this.m_promoCodeListView.UseCompatibleStateImageBehavior = false;
            this.m_promoCodeListView.View = System.Windows.Forms.View.Details;
            this.m_promoCodeListView.SelectedIndexChanged += new System.EventHandler(this.OnSelectedPromoCodeChanged);
            // 
            // m_amountColumnHeader
            // 
            this.m_amountColumnHeader.Text = "Amount";
            this.m_amountColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_amountColumnHeader.Width = 75;
            // 
            // m_promoIntentColumnHeader
            // 
            this.m_promoIntentColumnHeader.Text = "Intent";
            this.m_promoIntentColumnHeader.Width = 130;
            // 
            // m_responseTypeColumnHeader
            // 
            this.m_responseTypeColumnHeader.Text = "Response Type";
            this.m_responseTypeColumnHeader.Width = 150;
            // 
            // m_liveCallCheckBox
            // 
            this.m_liveCallCheckBox.AutoSize = true;
            this.m_liveCallCheckBox.Location = new System.Drawing.Point(28, 54);
            this.m_liveCallCheckBox.Name = "m_liveCallCheckBox";
            this.m_liveCallCheckBox.Size = new System.Drawing.Size(66, 17);
            this.m_liveCallCheckBox.TabIndex = 0;
            this.m_liveCallCheckBox.Text = "Live Call";
            this.m_liveCallCheckBox.UseVisualStyleBackColor = true;
            this.m_liveCallCheckBox.CheckedChanged += new System.EventHandler(this.OnLiveCallCheckChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(75, 142);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Code:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 250);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Promotion Codes:";
            // 
            // m_promoIntentComboBox
            // 
            this.m_promoIntentComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_promoIntentComboBox.FormattingEnabled = true;
            this.m_promoIntentComboBox.Location = new System.Drawing.Point(114, 189);
            this.m_promoIntentComboBox.Name = "m_promoIntentComboBox";
            this.m_promoIntentComboBox.Size = new System.Drawing.Size(260, 21);
            this.m_promoIntentComboBox.TabIndex = 13;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(23, 197);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(70, 13);
            this.label5.TabIndex = 14;
            this.label5.Text = "Promo Intent:";
            // 
            // m_headerLabel
            // 
            this.m_headerLabel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.m_headerLabel.BackColor = System.Drawing.Color.DarkCyan;
            this.m_headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_headerLabel.ForeColor = System.Drawing.Color.White;
            this.m_headerLabel.Location = new System.Drawing.Point(0, 0);
            this.m_headerLabel.Name = "m_headerLabel";
            this.m_headerLabel.Size = new System.Drawing.Size(542, 38);
            this.m_headerLabel.TabIndex = 42;
            this.m_headerLabel.Text = "  Kiosk Services: Promotion Authorization";
            this.m_headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PromotionServicesPreferencePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_headerLabel);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.m_promoIntentComboBox);
            this.Controls.Add(this.m_amountTextBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_simulateServerBusyCheckBox);
            this.Controls.Add(this.m_simulateCommunicationsFailureCheckBox);
            this.Controls.Add(this.m_removeButton);
            this.Controls.Add(this.m_addButton);
            this.Controls.Add(this.m_responseTypeComboBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_codeTextBox);
            this.Controls.Add(this.m_promoCodeListView);
            this.Controls.Add(this.m_liveCallCheckBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "PromotionServicesPreferencePage";
            this.Size = new System.Drawing.Size(542, 506);
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Holds the error provider, so Dispose releases it through this container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox m_amountTextBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox m_simulateServerBusyCheckBox;
        private System.Windows.Forms.ErrorProvider m_errorProvider;
        private System.Windows.Forms.CheckBox m_simulateCommunicationsFailureCheckBox;
        private System.Windows.Forms.Button m_removeButton;
        private System.Windows.Forms.Button m_addButton;
        private System.Windows.Forms.ComboBox m_responseTypeComboBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox m_codeTextBox;
        private System.Windows.Forms.ListView m_promoCodeListView;
        private System.Windows.Forms.ColumnHeader m_codeColumnHeader;
        private System.Windows.Forms.ColumnHeader m_amountColumnHeader;
        private System.Windows.Forms.ColumnHeader m_responseTypeColumnHeader;
        private System.Windows.Forms.CheckBox m_liveCallCheckBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox m_promoIntentComboBox;
        private System.Windows.Forms.ColumnHeader m_promoIntentColumnHeader;
        private System.Windows.Forms.Label m_headerLabel;
    }
}
