/*
 * Edits the reservation authorization settings held on the MerchantServicesProxy singleton: three
 * on/off flags and the authorize response to use. LoadValues fills the combo box with
 * AuthorizeResponse names and copies each current value into its control. Each change handler
 * writes its value straight back to the proxy, guarded by m_isLoaded. SaveValues returns true
 * without writing anything.
 */
using Brarito.KioskServices.Proxy;
using Brarito.KioskServices.Proxy.ComponentModel;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Brarito.KioskServices.KernelExtension
{
    public class ReservationAuthPreferencePage : UserControl, Brarito.KioskEngine.ComponentModel.IPreferencePageHost
    {
        /// <summary>
        /// False while LoadValues sets the controls. Setting Checked or SelectedIndex raises change
        /// events, and the handlers use this flag to avoid echoing the loaded values back to the
        /// proxy.
        /// </summary>
        private bool m_isLoaded;

        /// <summary>
        /// Constructs an instance of <see cref="ReservationAuthPreferencePage"/>.
        /// </summary>
        public ReservationAuthPreferencePage()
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
            m_isLoaded = false;

            // Cleared first so a repeated load does not list each name twice.
            m_authorizeResponseTypeComboBox.Items.Clear();
            foreach (string item in Enum.GetNames(typeof(AuthorizeResponse)))
            {
                m_authorizeResponseTypeComboBox.Items.Add(item);
            }
            
            m_liveCallCheckBox.Checked = MerchantServicesProxy.Instance.ResvAuthLiveCall;
            m_simulateServerBusyCheckBox.Checked = MerchantServicesProxy.Instance.ResvAuthSimulateServerBusyError;
            m_simulateCommunicationsFailureCheckBox.Checked = MerchantServicesProxy.Instance.ResvAuthSimulateCommunicationsFailure;
            
            // FindString returns the first item that begins with the text, ignoring case, or -1 if
            // none does. A result of -1 leaves nothing selected. The selection is made only after
            // the list has been filled, so the index matches the new items.
            m_authorizeResponseTypeComboBox.SelectedIndex = m_authorizeResponseTypeComboBox.FindString(MerchantServicesProxy.Instance.ResvAuthAuthorizeResponse.ToString());

            m_isLoaded = true;
        }

        // Event Handlers

        private void OnLiveCallCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            MerchantServicesProxy.Instance.ResvAuthLiveCall = m_liveCallCheckBox.Checked;
        }

        private void OnSimulateServerBusyCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            MerchantServicesProxy.Instance.ResvAuthSimulateServerBusyError = m_simulateServerBusyCheckBox.Checked;
        }

        private void OnSimulateCommunicationsFailureCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            MerchantServicesProxy.Instance.ResvAuthSimulateCommunicationsFailure = m_simulateCommunicationsFailureCheckBox.Checked;
        }

        /// <summary>
        /// Runs on SelectedIndexChanged, including when a change clears the selection.
        /// </summary>
        private void OnResponseTypeChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            // The box is a DropDownList filled only from AuthorizeResponse names, so the selected
            // text is always one of those names. Approved is passed as the second argument.
            MerchantServicesProxy.Instance.ResvAuthAuthorizeResponse = Brarito.Core.Enum<AuthorizeResponse>.ParseIgnoringCase(m_authorizeResponseTypeComboBox.SelectedItem.ToString(), AuthorizeResponse.Approved);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent here never assigns components, so this branch is skipped unless
            // it is set elsewhere.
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
            this.m_headerLabel = new System.Windows.Forms.Label();
            this.m_simulateServerBusyCheckBox = new System.Windows.Forms.CheckBox();
            this.m_simulateCommunicationsFailureCheckBox = new System.Windows.Forms.CheckBox();
            this.m_liveCallCheckBox = new System.Windows.Forms.CheckBox();
            this.m_authorizeResponseTypeComboBox = new System.Windows.Forms.ComboBox();
            this.m_responseTypeLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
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
            this.m_headerLabel.TabIndex = 37;
            this.m_headerLabel.Text = "  Kiosk Services: Reservation Authentication";
            this.m_headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_simulateServerBusyCheckBox
            // 
            this.m_simulateServerBusyCheckBox.AutoSize = true;
            this.m_simulateServerBusyCheckBox.Location = new System.Drawing.Point(18, 101);
            this.m_simulateServerBusyCheckBox.Name = "m_simulateServerBusyCheckBox";
            this.m_simulateServerBusyCheckBox.Size = new System.Drawing.Size(126, 17);
            this.m_simulateServerBusyCheckBox.TabIndex = 40;
            this.m_simulateServerBusyCheckBox.Text = "Simulate Server Busy";
            this.m_simulateServerBusyCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateServerBusyCheckBox.CheckedChanged += new System.EventHandler(this.OnSimulateServerBusyCheckChanged);
            // 
            // m_simulateCommunicationsFailureCheckBox
            // 
            this.m_simulateCommunicationsFailureCheckBox.AutoSize = true;
            this.m_simulateCommunicationsFailureCheckBox.Location = new System.Drawing.Point(18, 78);
            this.m_simulateCommunicationsFailureCheckBox.Name = "m_simulateCommunicationsFailureCheckBox";
            this.m_simulateCommunicationsFailureCheckBox.Size = new System.Drawing.Size(180, 17);
            this.m_simulateCommunicationsFailureCheckBox.TabIndex = 39;
            this.m_simulateCommunicationsFailureCheckBox.Text = "Simulate Communications Failure";
            this.m_simulateCommunicationsFailureCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateCommunicationsFailureCheckBox.CheckedChanged += new System.EventHandler(this.OnSimulateCommunicationsFailureCheckChanged);
            // 
            // m_liveCallCheckBox
            // 
            this.m_liveCallCheckBox.AutoSize = true;
            this.m_liveCallCheckBox.Location = new System.Drawing.Point(18, 55);
            this.m_liveCallCheckBox.Name = "m_liveCallCheckBox";
            this.m_liveCallCheckBox.Size = new System.Drawing.Size(66, 17);
            this.m_liveCallCheckBox.TabIndex = 38;
            this.m_liveCallCheckBox.Text = "Live Call";
            this.m_liveCallCheckBox.UseVisualStyleBackColor = true;
            this.m_liveCallCheckBox.CheckedChanged += new System.EventHandler(this.OnLiveCallCheckChanged);
            // 
            // m_authorizeResponseTypeComboBox
            // 
            this.m_authorizeResponseTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_authorizeResponseTypeComboBox.FormattingEnabled = true;
            this.m_authorizeResponseTypeComboBox.Location = new System.Drawing.Point(156, 124);
            this.m_authorizeResponseTypeComboBox.Name = "m_authorizeResponseTypeComboBox";
            this.m_authorizeResponseTypeComboBox.Size = new System.Drawing.Size(284, 21);
            this.m_authorizeResponseTypeComboBox.TabIndex = 42;
            this.m_authorizeResponseTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnResponseTypeChanged);
            // 
            // m_responseTypeLabel
            // 
            this.m_responseTypeLabel.AutoSize = true;
            this.m_responseTypeLabel.Location = new System.Drawing.Point(18, 127);
            this.m_responseTypeLabel.Name = "m_responseTypeLabel";
            this.m_responseTypeLabel.Size = new System.Drawing.Size(132, 13);
            this.m_responseTypeLabel.TabIndex = 41;
            this.m_responseTypeLabel.Text = "Authorize Response Type:";
            // 
            // ReservationAuthPreferencePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_authorizeResponseTypeComboBox);
            this.Controls.Add(this.m_responseTypeLabel);
            this.Controls.Add(this.m_simulateServerBusyCheckBox);
            this.Controls.Add(this.m_simulateCommunicationsFailureCheckBox);
            this.Controls.Add(this.m_liveCallCheckBox);
            this.Controls.Add(this.m_headerLabel);
            this.Name = "ReservationAuthPreferencePage";
            this.Size = new System.Drawing.Size(542, 506);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_headerLabel;
        private System.Windows.Forms.CheckBox m_simulateServerBusyCheckBox;
        private System.Windows.Forms.CheckBox m_simulateCommunicationsFailureCheckBox;
        private System.Windows.Forms.CheckBox m_liveCallCheckBox;
        private System.Windows.Forms.ComboBox m_authorizeResponseTypeComboBox;
        private System.Windows.Forms.Label m_responseTypeLabel;
    }
}
