/*
 * Holds the gift card authorization simulation settings kept on the MerchantServicesProxy
 * singleton and lets a user edit them on a preference page. The constructor lays out the controls
 * with PageLayout and fills both drop-down lists with enum member names. LoadValues copies each
 * proxy value into its control, turning enums and integers into text. SaveValues does the reverse.
 * It parses the two integer fields first and writes nothing to the proxy unless both parse, so one
 * bad entry leaves every setting as it was. The page keeps no copy of the values; the proxy
 * instance is the only state the two methods share.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy;
using Brarito.KioskServices.Proxy.ComponentModel;

namespace Brarito.KioskServices.KernelExtension
{
    /// <summary>
    /// The gift card authorization settings of MerchantServicesProxy (the GC* settings and the
    /// simulated gift card summary). LoadValues fills the controls and SaveValues writes them back,
    /// refusing disc or game limits that are not whole numbers.
    /// </summary>
    public class GiftCardAuthPreferencePage : UserControl, IPreferencePageHost
    {
        /// <summary>
        /// Keeps one message per text box. SaveValues uses the message both to flag the field on
        /// screen and as its pass or fail test.
        /// </summary>
        private readonly ErrorProvider m_errorProvider = new ErrorProvider();
        private readonly CheckBox m_liveCallCheckBox = new CheckBox { Text = "Live Call" };
        private readonly CheckBox m_simulateCommunicationsFailureCheckBox = new CheckBox { Text = "Simulate Communications Failure" };
        private readonly CheckBox m_simulateServerBusyCheckBox = new CheckBox { Text = "Simulate Server Busy" };
        /// <summary>
        /// DropDownList style lets the user pick only a listed name, so SelectedItem is either one
        /// of the enum names or null.
        /// </summary>
        private readonly ComboBox m_authorizeResponseTypeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox m_existsCheckBox = new CheckBox { Text = "Gift Card Exists" };
        private readonly ComboBox m_statusComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox m_balanceTextBox = new TextBox();
        private readonly TextBox m_maxDiscsTextBox = new TextBox();
        private readonly TextBox m_maxGamesTextBox = new TextBox();

        public GiftCardAuthPreferencePage()
        {
            PageLayout.AddHeader(this, "  Kiosk Services: Gift Card Authorization");
            PageLayout.AddRow(this, 0, null, m_liveCallCheckBox);
            PageLayout.AddRow(this, 1, null, m_simulateCommunicationsFailureCheckBox);
            PageLayout.AddRow(this, 2, null, m_simulateServerBusyCheckBox);
            PageLayout.AddRow(this, 3, "Authorize Response Type:", m_authorizeResponseTypeComboBox);
            PageLayout.AddRow(this, 4, null, m_existsCheckBox);
            PageLayout.AddRow(this, 5, "Gift Card Status:", m_statusComboBox);
            PageLayout.AddRow(this, 6, "Balance:", m_balanceTextBox);
            PageLayout.AddRow(this, 7, "Max Discs:", m_maxDiscsTextBox);
            PageLayout.AddRow(this, 8, "Max Games:", m_maxGamesTextBox);
            // The items are the names of the same enums whose ToString() text LoadValues selects,
            // so any defined member finds its matching entry.
            m_authorizeResponseTypeComboBox.Items.AddRange(Enum.GetNames(typeof(GCAuthorizeResponse)));
            m_statusComboBox.Items.AddRange(Enum.GetNames(typeof(GiftCardStatus)));
            // Ties the error icons to this page as their container control.
            m_errorProvider.ContainerControl = this;
            Size = new Size(542, 320);
        }

        /// <summary>
        /// The preferencePage argument is not used; every value is read from
        /// MerchantServicesProxy.Instance.
        /// </summary>
        public void LoadValues(IPreferencePage preferencePage)
        {
            m_liveCallCheckBox.Checked = MerchantServicesProxy.Instance.GCLiveCall;
            m_simulateCommunicationsFailureCheckBox.Checked = MerchantServicesProxy.Instance.GCSimulateCommunicationsFailure;
            m_simulateServerBusyCheckBox.Checked = MerchantServicesProxy.Instance.GCSimulateServerBusyError;
            m_authorizeResponseTypeComboBox.SelectedItem = MerchantServicesProxy.Instance.GCAuthorizeResponse.ToString();
            m_existsCheckBox.Checked = MerchantServicesProxy.Instance.Exists;
            m_statusComboBox.SelectedItem = MerchantServicesProxy.Instance.GCStatusType.ToString();
            // Balance is a string on the proxy, copied with no check here or in SaveValues.
            m_balanceTextBox.Text = MerchantServicesProxy.Instance.Balance;
            m_maxDiscsTextBox.Text = MerchantServicesProxy.Instance.MaxDiscs.ToString();
            m_maxGamesTextBox.Text = MerchantServicesProxy.Instance.MaxGames.ToString();
        }

        /// <summary>
        /// Returns false before any write when either limit fails int.TryParse. For example, "12"
        /// and "abc" clear the discs error, set the games error and return false, so no proxy value
        /// changes. Empty text, decimals such as "2.5" and values beyond the int range also fail.
        /// "-3" and " 5 " parse and are stored.
        /// </summary>
        public bool SaveValues(IPreferencePage preferencePage)
        {
            int maxDiscs, maxGames;
            // Both fields are parsed before the decision, so each shows or clears its own error in
            // one pass. Setting string.Empty removes an error left from an earlier failed save.
            m_errorProvider.SetError(m_maxDiscsTextBox, int.TryParse(m_maxDiscsTextBox.Text, out maxDiscs) ? string.Empty : "Max discs must be a valid integer value.");
            m_errorProvider.SetError(m_maxGamesTextBox, int.TryParse(m_maxGamesTextBox.Text, out maxGames) ? string.Empty : "Max games must be a valid integer value.");
            // The pass or fail test reads back the error texts instead of keeping the two TryParse
            // results.
            if (m_errorProvider.GetError(m_maxDiscsTextBox).Length > 0 || m_errorProvider.GetError(m_maxGamesTextBox).Length > 0)
                return false;
            MerchantServicesProxy.Instance.GCLiveCall = m_liveCallCheckBox.Checked;
            MerchantServicesProxy.Instance.GCSimulateCommunicationsFailure = m_simulateCommunicationsFailureCheckBox.Checked;
            MerchantServicesProxy.Instance.GCSimulateServerBusyError = m_simulateServerBusyCheckBox.Checked;
            // A null selection casts to a null string without an exception. What it parses to is
            // left to ParseIgnoringCase, with Approved passed as the default.
            MerchantServicesProxy.Instance.GCAuthorizeResponse = Enum<GCAuthorizeResponse>.ParseIgnoringCase((string)m_authorizeResponseTypeComboBox.SelectedItem, GCAuthorizeResponse.Approved);
            MerchantServicesProxy.Instance.Exists = m_existsCheckBox.Checked;
            MerchantServicesProxy.Instance.GCStatusType = Enum<GiftCardStatus>.ParseIgnoringCase((string)m_statusComboBox.SelectedItem, GiftCardStatus.None);
            MerchantServicesProxy.Instance.Balance = m_balanceTextBox.Text;
            // maxDiscs and maxGames are reached only after both TryParse calls succeeded, so they
            // hold the parsed numbers.
            MerchantServicesProxy.Instance.MaxDiscs = maxDiscs;
            MerchantServicesProxy.Instance.MaxGames = maxGames;
            return true;
        }
    }
}
