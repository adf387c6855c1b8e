/*
 * A preferences page for the place-order call. It holds four check boxes, a response-code
 * drop-down listing every TicketsResponseCode name, and an order id text box, all bound to
 * TicketServiceProxy.Instance. LoadValues clears m_isLoaded, fills the controls from the proxy,
 * and then sets the flag again. The guarded handlers skip writes while the flag is false and
 * afterwards push each change to the proxy. The order id handler has no guard and stores any text
 * that parses as an Int32.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.TicketServices.Proxy;
using Brarito.TicketServices.Proxy.ComponentModel;

namespace Brarito.TicketServices.KernelExtension
{
    public class PlaceOrderPrefPage : UserControl, IPreferencePageHost
    {
        private bool m_isLoaded;
        private IContainer components;
        private Label m_headerLabel;
        private ComboBox m_ResponseCodeComboBox;
        private Label label1;
        private CheckBox m_simulateServerBusyCheckBox;
        private CheckBox m_simulateCommunicationsFailureCheckBox;
        private CheckBox m_liveCallCheckBox;
        private Label label2;
        private TextBox m_orderIdTextBox;
        private CheckBox m_simulateServerTimeoutCheckBox;

        public PlaceOrderPrefPage()
        {
            InitializeComponent();
        }

        #region IPreferencePageHost Members

        public bool SaveValues(IPreferencePage preferencePage)
        {
            return true;
        }

        public void LoadValues(IPreferencePage preferencePage)
        {
            // Reset first so that a repeated load does not trigger writes back to the proxy while
            // the controls are being refilled.
            m_isLoaded = false;

            m_liveCallCheckBox.Checked = TicketServiceProxy.Instance.LiveCallPlaceOrder;

            m_simulateServerBusyCheckBox.Checked = TicketServiceProxy.Instance.ServerBusyPlaceOrder;

            m_simulateCommunicationsFailureCheckBox.Checked = TicketServiceProxy.Instance.CommFailurePlaceOrder;

            m_simulateServerTimeoutCheckBox.Checked = TicketServiceProxy.Instance.ServerTimeoutPlaceOrder;

            // Assigning Text raises TextChanged, and that handler is unguarded. It parses the text
            // and stores the same number back; for example, 42 becomes "42" and then 42 again.
            m_orderIdTextBox.Text = TicketServiceProxy.Instance.PlaceOrderOrderId.ToString();

            // The list is cleared first so that repeated loads do not add each enum name twice.
            m_ResponseCodeComboBox.Items.Clear();
            foreach (string s in Enum.GetNames(typeof(TicketsResponseCode)))
            {
                m_ResponseCodeComboBox.Items.Add(s);
            }

            // FindString returns the first item that starts with the given text, ignoring case, or
            // -1 if none matches. An index of -1 leaves nothing selected.
            m_ResponseCodeComboBox.SelectedIndex = m_ResponseCodeComboBox.FindString(TicketServiceProxy.Instance.PlaceOrderResponseCode.ToString());

            m_isLoaded = true;
        }

        #endregion

        private void m_liveCallCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            TicketServiceProxy.Instance.LiveCallPlaceOrder = m_liveCallCheckBox.Checked;
        }

        private void m_simulateCommunicationsFailureCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            TicketServiceProxy.Instance.CommFailurePlaceOrder = m_simulateCommunicationsFailureCheckBox.Checked;
        }

        private void m_simulateServerBusyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            TicketServiceProxy.Instance.ServerBusyPlaceOrder = m_simulateServerBusyCheckBox.Checked;
        }

        private void m_simulateServerTimeoutCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            TicketServiceProxy.Instance.ServerTimeoutPlaceOrder = m_simulateServerTimeoutCheckBox.Checked;
        }

        private void m_ResponseCodeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            // While m_isLoaded is true, SelectedItem is one of the enum names. LoadValues clears
            // the flag before it can change the selection, and the DropDownList style stops the
            // user from clearing it.
            TicketServiceProxy.Instance.PlaceOrderResponseCode = Enum<TicketsResponseCode>.ParseIgnoringCase(m_ResponseCodeComboBox.SelectedItem.ToString(), TicketsResponseCode.Success);
        }

        /// <summary>
        /// Text that does not parse, such as "", "abc" or "3000000000" (beyond the Int32 range), is
        /// ignored, and the proxy keeps its last order id.
        /// </summary>
        private void m_orderIdTextBox_TextChanged(object sender, EventArgs e)
        {
            int result;
            if (Int32.TryParse(m_orderIdTextBox.Text, out result))
            {
                TicketServiceProxy.Instance.PlaceOrderOrderId = result;
            }
        }

        /// <summary>
        /// Disposes the designer container when called from Dispose(), then lets the base class
        /// dispose the child controls.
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
        /// The response box uses DropDownList, so only the names added by LoadValues can be chosen.
        /// The order id box is disabled, so its text is set only by LoadValues.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_headerLabel = new System.Windows.Forms.Label();
            this.m_ResponseCodeComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_simulateServerBusyCheckBox = new System.Windows.Forms.CheckBox();
            this.m_simulateCommunicationsFailureCheckBox = new System.Windows.Forms.CheckBox();
            this.m_liveCallCheckBox = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_orderIdTextBox = new System.Windows.Forms.TextBox();
            this.m_simulateServerTimeoutCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // m_headerLabel
            this.m_headerLabel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.m_headerLabel.BackColor = System.Drawing.Color.DarkGoldenrod;
            this.m_headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_headerLabel.ForeColor = System.Drawing.Color.White;
            this.m_headerLabel.Location = new System.Drawing.Point(0, 0);
            this.m_headerLabel.Name = "m_headerLabel";
            this.m_headerLabel.Size = new System.Drawing.Size(542, 38);
            this.m_headerLabel.TabIndex = 45;
            this.m_headerLabel.Text = "  Ticket Services: Place Order";
            this.m_headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // m_ResponseCodeComboBox
            this.m_ResponseCodeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ResponseCodeComboBox.FormattingEnabled = true;
            this.m_ResponseCodeComboBox.Location = new System.Drawing.Point(111, 155);
            this.m_ResponseCodeComboBox.Name = "m_ResponseCodeComboBox";
            this.m_ResponseCodeComboBox.Size = new System.Drawing.Size(329, 21);
            this.m_ResponseCodeComboBox.TabIndex = 48;
            this.m_ResponseCodeComboBox.SelectedIndexChanged += new System.EventHandler(this.m_ResponseCodeComboBox_SelectedIndexChanged);
            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 158);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(86, 13);
            this.label1.TabIndex = 47;
            this.label1.Text = "Response Code:";
            // m_simulateServerBusyCheckBox
            this.m_simulateServerBusyCheckBox.AutoSize = true;
            this.m_simulateServerBusyCheckBox.Location = new System.Drawing.Point(22, 103);
            this.m_simulateServerBusyCheckBox.Name = "m_simulateServerBusyCheckBox";
            this.m_simulateServerBusyCheckBox.Size = new System.Drawing.Size(126, 17);
            this.m_simulateServerBusyCheckBox.TabIndex = 55;
            this.m_simulateServerBusyCheckBox.Text = "Simulate Server Busy";
            this.m_simulateServerBusyCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateServerBusyCheckBox.CheckedChanged += new System.EventHandler(this.m_simulateServerBusyCheckBox_CheckedChanged);
            // m_simulateCommunicationsFailureCheckBox
            this.m_simulateCommunicationsFailureCheckBox.AutoSize = true;
            this.m_simulateCommunicationsFailureCheckBox.Location = new System.Drawing.Point(22, 80);
            this.m_simulateCommunicationsFailureCheckBox.Name = "m_simulateCommunicationsFailureCheckBox";
            this.m_simulateCommunicationsFailureCheckBox.Size = new System.Drawing.Size(180, 17);
            this.m_simulateCommunicationsFailureCheckBox.TabIndex = 54;
            this.m_simulateCommunicationsFailureCheckBox.Text = "Simulate Communications Failure";
            this.m_simulateCommunicationsFailureCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateCommunicationsFailureCheckBox.CheckedChanged += new System.EventHandler(this.m_simulateCommunicationsFailureCheckBox_CheckedChanged);
            // m_liveCallCheckBox
            this.m_liveCallCheckBox.AutoSize = true;
            this.m_liveCallCheckBox.Location = new System.Drawing.Point(22, 57);
            this.m_liveCallCheckBox.Name = "m_liveCallCheckBox";
            this.m_liveCallCheckBox.Size = new System.Drawing.Size(66, 17);
            this.m_liveCallCheckBox.TabIndex = 46;
            this.m_liveCallCheckBox.Text = "Live Call";
            this.m_liveCallCheckBox.UseVisualStyleBackColor = true;
            this.m_liveCallCheckBox.CheckedChanged += new System.EventHandler(this.m_liveCallCheckBox_CheckedChanged);
            // label2
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(55, 191);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 50;
            this.label2.Text = "Order ID:";
            // m_orderIdTextBox
            this.m_orderIdTextBox.Enabled = false;
            this.m_orderIdTextBox.Location = new System.Drawing.Point(111, 188);
            this.m_orderIdTextBox.Name = "m_orderIdTextBox";
            this.m_orderIdTextBox.Size = new System.Drawing.Size(132, 20);
            this.m_orderIdTextBox.TabIndex = 51;
            this.m_orderIdTextBox.TextChanged += new System.EventHandler(this.m_orderIdTextBox_TextChanged);
            // m_simulateServerTimeoutCheckBox
            this.m_simulateServerTimeoutCheckBox.AutoSize = true;
            this.m_simulateServerTimeoutCheckBox.Location = new System.Drawing.Point(22, 126);
            this.m_simulateServerTimeoutCheckBox.Name = "m_simulateServerTimeoutCheckBox";
            this.m_simulateServerTimeoutCheckBox.Size = new System.Drawing.Size(141, 17);
            this.m_simulateServerTimeoutCheckBox.TabIndex = 56;
            this.m_simulateServerTimeoutCheckBox.Text = "Simulate Server Timeout";
            this.m_simulateServerTimeoutCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateServerTimeoutCheckBox.CheckedChanged += new System.EventHandler(this.m_simulateServerTimeoutCheckBox_CheckedChanged);
            // PlaceOrderPrefPage
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_simulateServerTimeoutCheckBox);
            this.Controls.Add(this.m_orderIdTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_ResponseCodeComboBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_simulateServerBusyCheckBox);
            this.Controls.Add(this.m_simulateCommunicationsFailureCheckBox);
            this.Controls.Add(this.m_liveCallCheckBox);
            this.Controls.Add(this.m_headerLabel);
            this.Name = "PlaceOrderPrefPage";
            this.Size = new System.Drawing.Size(542, 506);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
