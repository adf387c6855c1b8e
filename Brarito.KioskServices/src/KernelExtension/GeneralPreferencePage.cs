/*
 * Builds a settings page in code and moves values between its controls and two proxy singletons.
 * The constructor adds a header and one row per setting through PageLayout, with m_rows giving
 * each row its slot. LoadValues copies the current proxy values in. SaveValues first checks the
 * timeout and, only if it is valid, writes every control back, calling the protocol and timeout
 * setters only when their values differ.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.ComponentModel;
using Brarito.KioskServices.Proxy;

namespace Brarito.KioskServices.KernelExtension
{
    /// <summary>
    /// The "Store" page: the store settings of StoreServicesProxy and the connection settings of
    /// KioskServicesProxy. LoadValues fills the controls from the proxies and SaveValues writes
    /// them back, refusing a timeout that is not a positive whole number.
    /// </summary>
    public class GeneralPreferencePage : UserControl, IPreferencePageHost
    {
        /// <summary>
        /// Next free row index. AddRow uses it and then increments it, so rows appear in the order
        /// the constructor adds them.
        /// </summary>
        private int m_rows;
        private readonly ErrorProvider m_errorProvider = new ErrorProvider();
        private readonly TextBox m_urlTextBox = new TextBox();
        /// <summary>
        /// DropDownList limits the choice to the listed enum names, which SaveValues turns back
        /// into a KioskServicesProtocol with Enum.Parse.
        /// </summary>
        private readonly ComboBox m_protocolComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox m_timeoutTextBox = new TextBox();
        private readonly TextBox m_storeNumberTextBox = new TextBox();
        private readonly CheckBox m_liveCallCheckBox = new CheckBox { Text = "Live Call" };
        private readonly CheckBox m_standAloneCheckBox = new CheckBox { Text = "Stand Alone" };
        private readonly TextBox m_environmentTextBox = new TextBox();
        private readonly TextBox m_applicationTextBox = new TextBox();
        private readonly TextBox m_rebootTimeTextBox = new TextBox();
        private readonly CheckBox m_runInitialSyncCheckBox = new CheckBox { Text = "Run Initial Sync" };
        private readonly TextBox m_initialSyncTypeTextBox = new TextBox();

        public GeneralPreferencePage()
        {
            PageLayout.AddHeader(this, "  Kiosk Services: General");
            AddRow("Kiosk Services URL:", m_urlTextBox);
            AddRow("Protocol:", m_protocolComboBox);
            AddRow("Timeout (milliseconds):", m_timeoutTextBox);
            AddRow("Store Number:", m_storeNumberTextBox);
            // Check boxes carry their own text, so their rows have no label.
            AddRow(null, m_liveCallCheckBox);
            AddRow(null, m_standAloneCheckBox);
            AddRow("Environment:", m_environmentTextBox);
            AddRow("Application:", m_applicationTextBox);
            AddRow("Reboot Time (hh:mm):", m_rebootTimeTextBox);
            AddRow(null, m_runInitialSyncCheckBox);
            AddRow("Initial Sync Type:", m_initialSyncTypeTextBox);
            // The items are the enum member names, so LoadValues can select one by
            // Protocol.ToString().
            m_protocolComboBox.Items.AddRange(Enum.GetNames(typeof(KioskServicesProtocol)));
            m_errorProvider.ContainerControl = this;
            Size = new Size(542, 400);
        }

        private void AddRow(string label, Control control)
        {
            PageLayout.AddRow(this, m_rows++, label, control);
        }

        public void LoadValues(IPreferencePage preferencePage)
        {
            m_urlTextBox.Text = KioskServicesProxy.Instance.Url;
            m_protocolComboBox.SelectedItem = KioskServicesProxy.Instance.Protocol.ToString();
            // The timeout is shown as decimal text, which SaveValues parses back with
            // int.TryParse.
            m_timeoutTextBox.Text = KioskServicesProxy.Instance.Timeout.ToString();
            m_storeNumberTextBox.Text = StoreServicesProxy.Instance.StoreNumber;
            m_liveCallCheckBox.Checked = StoreServicesProxy.Instance.LiveCall;
            m_standAloneCheckBox.Checked = StoreServicesProxy.Instance.IsStandAlone;
            m_environmentTextBox.Text = StoreServicesProxy.Instance.Environment;
            m_applicationTextBox.Text = StoreServicesProxy.Instance.Application;
            m_rebootTimeTextBox.Text = StoreServicesProxy.Instance.RebootTime;
            m_runInitialSyncCheckBox.Checked = StoreServicesProxy.Instance.RunInitialSync;
            m_initialSyncTypeTextBox.Text = StoreServicesProxy.Instance.InitialSyncType;
        }

        public bool SaveValues(IPreferencePage preferencePage)
        {
            // The old error mark is cleared first, so a corrected timeout no longer shows it.
            m_errorProvider.SetError(m_timeoutTextBox, string.Empty);
            int timeout;
            // For example, "1500" passes, while "0", "-5", "abc" and an empty box fail. On failure
            // nothing is written to either proxy.
            if (!int.TryParse(m_timeoutTextBox.Text, out timeout) || timeout <= 0)
            {
                m_errorProvider.SetError(m_timeoutTextBox, "Timeout must be a positive integer value.");
                return false;
            }
            var protocol = (KioskServicesProtocol)Enum.Parse(typeof(KioskServicesProtocol), (string)m_protocolComboBox.SelectedItem);
            // The URL is written every time, unlike the two settings below it.
            KioskServicesProxy.Instance.Url = m_urlTextBox.Text;
            // Both setters register the remoting channel again, so they are only set on a change.
            if (KioskServicesProxy.Instance.Protocol != protocol)
                KioskServicesProxy.Instance.Protocol = protocol;
            if (KioskServicesProxy.Instance.Timeout != timeout)
                KioskServicesProxy.Instance.Timeout = timeout;
            // The store settings are copied as typed; the reboot time is not checked against
            // hh:mm.
            StoreServicesProxy.Instance.StoreNumber = m_storeNumberTextBox.Text;
            StoreServicesProxy.Instance.LiveCall = m_liveCallCheckBox.Checked;
            StoreServicesProxy.Instance.IsStandAlone = m_standAloneCheckBox.Checked;
            StoreServicesProxy.Instance.Environment = m_environmentTextBox.Text;
            StoreServicesProxy.Instance.Application = m_applicationTextBox.Text;
            StoreServicesProxy.Instance.RebootTime = m_rebootTimeTextBox.Text;
            StoreServicesProxy.Instance.RunInitialSync = m_runInitialSyncCheckBox.Checked;
            StoreServicesProxy.Instance.InitialSyncType = m_initialSyncTypeTextBox.Text;
            return true;
        }
    }

    /// <summary>Lays out the pages written without the designer: a header, then one labelled row a setting.</summary>
    internal static class PageLayout
    {
        /// <summary>
        /// The header spans the full 542-pixel page width and is 38 high, which leaves the first
        /// row at y 50 clear.
        /// </summary>
        public static void AddHeader(Control page, string text)
        {
            page.Controls.Add(new Label
            {
                Anchor = AnchorStyles.Top, BackColor = Color.DarkCyan, ForeColor = Color.White, Location = new Point(0, 0), Size = new Size(542, 38),
                Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold), Text = text, TextAlign = ContentAlignment.MiddleLeft
            });
        }

        public static void AddRow(Control page, int row, string label, Control control)
        {
            // Each row is 26 pixels below the last: row 0 sits at 50, and row 10, the last on the
            // General page, sits at 310.
            var top = 50 + row * 26;
            if (label != null)
                page.Controls.Add(new Label { AutoSize = true, Location = new Point(18, top + 3), Text = label });
            control.Location = new Point(170, top);
            // Every control, check boxes included, is 342 wide from x 170, so it ends at 512,
            // inside the 542-wide page.
            control.Width = 342;
            page.Controls.Add(control);
        }
    }
}
