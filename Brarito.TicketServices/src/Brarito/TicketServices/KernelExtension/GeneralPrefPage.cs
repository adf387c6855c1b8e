/*
 * Shows the ticket proxy URL read-only and edits its call timeout. LoadValues copies both from
 * TicketServiceProxy.Instance, and SaveValues writes back only the timeout, once it parses as an
 * int.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brarito.KioskEngine.ComponentModel;
using Brarito.TicketServices.Proxy;

namespace Brarito.TicketServices.KernelExtension
{
    /// <summary>
    /// Preference page showing the ticket server URL that the engine's system configuration gives
    /// (TicketServicesURL, read-only here) and editing the call timeout on TicketServiceProxy.Instance.
    /// </summary>
    public class GeneralPrefPage : UserControl, IPreferencePageHost
    {
        private Label m_headerLabel;
        private TextBox m_urlTextBox;
        private TextBox m_timeoutTextBox;

        public GeneralPrefPage()
        {
            InitializeComponent();
        }

        #region IPreferencePageHost Members

        /// <summary>
        /// Stores the timeout when it is a whole number of milliseconds; otherwise the page stays
        /// open with the text as typed.
        /// </summary>
        public bool SaveValues(IPreferencePage preferencePage)
        {
            int timeout;
            // Int32.TryParse accepts surrounding spaces and negative numbers. " 3000 " stores
            // 3000, while "abc", "" or anything above 2147483647 fails and nothing is written.
            if (!Int32.TryParse(m_timeoutTextBox.Text, out timeout))
            {
                return false;
            }
            TicketServiceProxy.Instance.Timeout = timeout;
            return true;
        }

        public void LoadValues(IPreferencePage preferencePage)
        {
            // The URL box is read-only, which is why SaveValues has no URL to write back.
            m_urlTextBox.Text = TicketServiceProxy.Instance.Url;
            m_timeoutTextBox.Text = TicketServiceProxy.Instance.Timeout.ToString();
        }

        #endregion

        private void InitializeComponent()
        {
            this.m_headerLabel = new Label
            {
                Anchor = AnchorStyles.Top,
                BackColor = Color.DarkGoldenrod,
                Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0))),
                ForeColor = Color.White,
                Location = new Point(0, 0),
                Name = "m_headerLabel",
                Size = new Size(542, 38),
                Text = "  Ticket Services: General",
                TextAlign = ContentAlignment.MiddleLeft
            };
            this.m_urlTextBox = new TextBox { Location = new Point(140, 57), Name = "m_urlTextBox", ReadOnly = true, Size = new Size(380, 20) };
            this.m_timeoutTextBox = new TextBox { Location = new Point(140, 90), Name = "m_timeoutTextBox", Size = new Size(100, 20) };
            this.Controls.Add(this.m_headerLabel);
            this.Controls.Add(new Label { AutoSize = true, Location = new Point(19, 60), Text = "Ticket Services URL:" });
            this.Controls.Add(this.m_urlTextBox);
            this.Controls.Add(new Label { AutoSize = true, Location = new Point(19, 93), Text = "Timeout (ms):" });
            this.Controls.Add(this.m_timeoutTextBox);
            this.Name = "GeneralPrefPage";
            this.Size = new Size(542, 506);
        }
    }
}
