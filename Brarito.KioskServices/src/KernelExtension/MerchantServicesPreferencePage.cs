/*
 * Shows the merchant services proxy's simulation and test settings as a preference page and writes
 * edits straight back to the shared MerchantServicesProxy.Instance singleton. LoadValues copies
 * every proxy value into the controls while m_isLoaded is false, so the change handlers fired by
 * that population return without writing anything back. After loading, each handler pushes its
 * control's value to the proxy at once. So SaveValues has nothing left to commit and just returns
 * true. LoadValues must run before user edits reach the proxy.
 */
namespace Brarito.KioskServices.KernelExtension
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using Core;
    using KioskEngine.ComponentModel;
    using Proxy.ComponentModel;

    public partial class MerchantServicesPreferencePage : UserControl, IPreferencePageHost
    {
        public MerchantServicesPreferencePage()
        {
            // Builds the controls; m_isLoaded stays false until LoadValues finishes, so no handler
            // writes to the proxy before then.
            this.InitializeComponent();
        }

        #region IPreferencePageHost Interface
        public bool SaveValues(IPreferencePage preferencePage)
        {
            // Edits were already applied to the proxy by the event handlers, so there is nothing
            // to persist here.
            return true;
        }

        public void LoadValues(IPreferencePage preferencePage)
        {
            // Reset on every call, so that a repeated load does not echo the values it is setting
            // back into the proxy.
            this.m_isLoaded = false;

            this.m_liveCallCheckBox.Checked = Proxy.MerchantServicesProxy.Instance.LiveCall;
            this.m_simulateServerBusyCheckBox.Checked = Proxy.MerchantServicesProxy.Instance.SimulateServerBusyError;
            this.m_maximumItemsTextBox.Text = Proxy.MerchantServicesProxy.Instance.MaximumShoppingCartItems.ToString();
            this.m_queueBasedRentalLimitCheckBox.Checked = Proxy.MerchantServicesProxy.Instance.EnableQueueBasedRentalLimit;
            this.m_enableOfflineBadCardListCheckBox.Checked = Proxy.MerchantServicesProxy.Instance.EnableOfflineBadCardList;
            this.m_enforceShoppingCartLimitCheckBox.Checked = Proxy.MerchantServicesProxy.Instance.EnforceShoppingCartItemLimit;
            this.m_simulateCommunicationsFailureCheckBox.Checked = Proxy.MerchantServicesProxy.Instance.SimulateCommunicationsFailure;

            // Cleared before refilling so that repeated loads do not duplicate the enum names.
            this.m_authorizeResponseTypeComboBox.Items.Clear();

            foreach (string item in Enum.GetNames(typeof(AuthorizeResponse)))
            {
                this.m_authorizeResponseTypeComboBox.Items.Add(item);
            }

            // FindString returns -1 when no item starts with the proxy's value, and an index of -1
            // leaves the combo box with no selection.
            this.m_authorizeResponseTypeComboBox.SelectedIndex = 
                this.m_authorizeResponseTypeComboBox.FindString(Proxy.MerchantServicesProxy.Instance.AuthorizeResponse.ToString());

            this.m_customerProfileCheckBox.Checked = Proxy.MerchantServicesProxy.Instance.HasCustomerProfile;
            this.m_cpFirstNameTextBox.Text = Proxy.MerchantServicesProxy.Instance.CPFirstName;
            this.m_cpLastNameTextBox.Text = Proxy.MerchantServicesProxy.Instance.CPLastName;
            this.m_EmailAddressTextBox.Text = Proxy.MerchantServicesProxy.Instance.EmailAddress;

            this.m_confirmationStatusComboBox.Items.Clear();

            foreach (string item in Enum.GetNames(typeof(ConfirmationStatus)))
            {
                this.m_confirmationStatusComboBox.Items.Add(item);
            }
            
            this.m_confirmationStatusComboBox.SelectedIndex =
                this.m_confirmationStatusComboBox.FindString(Proxy.MerchantServicesProxy.Instance.ConfirmationStatus.ToString());

            // The list box is rebuilt from the proxy's offers, so it always starts as an exact
            // copy of the proxy's list.
            this.m_offersListBox.Items.Clear();
            
            foreach (string item in Proxy.MerchantServicesProxy.Instance.UserOffers)
            {
                this.m_offersListBox.Items.Add(item);
            }

            // From here on, each control change is written to the proxy immediately.
            this.m_isLoaded = true;
        }
        #endregion

        #region Event Handlers
        private void OnLiveCallCheckChanged(object sender, EventArgs e)
        {
            // Make sure the controls are loaded...
            if(!this.m_isLoaded)
            {
                return;
            }

            Proxy.MerchantServicesProxy.Instance.LiveCall = this.m_liveCallCheckBox.Checked;
        }

        /// <summary>
        /// The combo box holds the names from Enum.GetNames, so a selected item matches an
        /// AuthorizeResponse member name.
        /// </summary>
        private void OnSelectedResponseTypeChanged(object sender, EventArgs e)
        {
            if(!this.m_isLoaded)
            {
                return;
            }

            Proxy.MerchantServicesProxy.Instance.AuthorizeResponse = Enum<AuthorizeResponse>.ParseIgnoringCase(this.m_authorizeResponseTypeComboBox.SelectedItem.ToString(),
                AuthorizeResponse.Approved);
        }

        private void OnSimulateServerBusyCheckChange(object sender, EventArgs e)
        {
            if(!this.m_isLoaded)
            {
                return;
            }

            Proxy.MerchantServicesProxy.Instance.SimulateServerBusyError = this.m_simulateServerBusyCheckBox.Checked;
        }

        private void OnSimulateCommunicationsFailureCheckChanged(object sender, EventArgs e)
        {
            if(!this.m_isLoaded)
            {
                return;
            }

            Proxy.MerchantServicesProxy.Instance.SimulateCommunicationsFailure = this.m_simulateCommunicationsFailureCheckBox.Checked;
        }

        /// <summary>
        /// Has no m_isLoaded guard, so it also runs while LoadValues sets the check box. The proxy
        /// then gets back the value it just supplied. This keeps the maximum-items box and the
        /// queue-based limit check box enabled only while the limit is enforced.
        /// </summary>
        private void OnEnforceLimitCheckBoxChanged(object sender, EventArgs e)
        {
            Proxy.MerchantServicesProxy.Instance.EnforceShoppingCartItemLimit = this.m_enforceShoppingCartLimitCheckBox.Checked;

            this.m_maximumItemsTextBox.Enabled = this.m_enforceShoppingCartLimitCheckBox.Checked;
            this.m_queueBasedRentalLimitCheckBox.Enabled = this.m_enforceShoppingCartLimitCheckBox.Checked;
        }

        private void OnBadCardListCheckChanged(object sender, EventArgs e)
        {
            if(!this.m_isLoaded)
            {
                return;
            }

            Proxy.MerchantServicesProxy.Instance.EnableOfflineBadCardList = this.m_enableOfflineBadCardListCheckBox.Checked;
        }

        /// <summary>
        /// Runs when focus leaves the text box, so the value is committed once per edit rather than
        /// on every keystroke.
        /// </summary>
        private void OnMaximumItemsLeave(object sender, EventArgs e)
        {
            if(!this.m_isLoaded)
            {
                return;
            }

            // Clears any earlier message first, so a corrected value removes the error icon.
            this.m_errorProvider.SetError(this.m_maximumItemsTextBox, string.Empty);

            int maximum = 0;

            // Rejects text that is not an integer and any negative number; zero is accepted. For
            // example, "12" stores 12, while "abc" or "-3" shows the error and the proxy keeps its
            // previous maximum.
            if(!int.TryParse(this.m_maximumItemsTextBox.Text, out maximum) || maximum < 0)
            {
                this.m_errorProvider.SetError(this.m_maximumItemsTextBox, "Maximum items must be a valid integer value.");
            }
            else
            {
                Proxy.MerchantServicesProxy.Instance.MaximumShoppingCartItems = maximum;
            }
        }

        private void OnQueueBasedRentalLimitCheckChanged(object sender, EventArgs e)
        {
            if(!this.m_isLoaded)
            {
                return;
            }

            Proxy.MerchantServicesProxy.Instance.EnableQueueBasedRentalLimit = this.m_queueBasedRentalLimitCheckBox.Checked;
        }

        private void OnHasCustomerProfileCheckChanged(object sender, EventArgs e)
        {
            if (!this.m_isLoaded)
            {
                return;
            }

            Proxy.MerchantServicesProxy.Instance.HasCustomerProfile = this.m_customerProfileCheckBox.Checked;
        }

        /// <summary>
        /// Each customer-profile text box writes its text when focus leaves it; any text, including
        /// empty, is accepted as is.
        /// </summary>
        private void CPFirstNameTextBox_Leave(object sender, EventArgs e)
        {
            if (!this.m_isLoaded)
            {
                return;
            }

            Proxy.MerchantServicesProxy.Instance.CPFirstName = this.m_cpFirstNameTextBox.Text;
        }

        private void CPLastNameTextBox_Leave(object sender, EventArgs e)
        {
            if (!this.m_isLoaded)
            {
                return;
            }

            Proxy.MerchantServicesProxy.Instance.CPLastName = this.m_cpLastNameTextBox.Text;
        }

        private void EmailAddressTextBox_Leave(object sender, EventArgs e)
        {
            if (!this.m_isLoaded)
            {
                return;
            }

            Proxy.MerchantServicesProxy.Instance.EmailAddress = this.m_EmailAddressTextBox.Text;
        }

        private void OnSelectedConfirmationStatusChanged(object sender, EventArgs e)
        {
            if (!this.m_isLoaded)
            {
                return;
            }

            // Like the authorize response combo box, the items come from Enum.GetNames, so the
            // selected name matches a ConfirmationStatus member.
            Proxy.MerchantServicesProxy.Instance.ConfirmationStatus = Enum<ConfirmationStatus>.ParseIgnoringCase(this.m_confirmationStatusComboBox.SelectedItem.ToString(),
                ConfirmationStatus.DoNotShow);
        }

        /// <summary>
        /// Empty text is ignored, but duplicate offers are not checked for and can be added more
        /// than once.
        /// </summary>
        private void m_addOfferButton_Click(object sender, EventArgs e)
        {
            if (!this.m_isLoaded || string.IsNullOrEmpty(this.m_addOfferTextBox.Text))
            {
                return;
            }

            this.m_offersListBox.Items.Add(this.m_addOfferTextBox.Text);

            // The proxy's offers are replaced with a fresh array built from every list box item,
            // so the proxy always holds the whole list in display order rather than just the added
            // entry.
            Proxy.MerchantServicesProxy.Instance.UserOffers = this.m_offersListBox.Items.Cast<object>().Select(offer => offer.ToString()).ToArray();
        }

        private void m_deleteOfferButton_Click(object sender, EventArgs e)
        {
            // A SelectedIndex of -1 means no offer is selected, so there is nothing to delete.
            if (!this.m_isLoaded || this.m_offersListBox.SelectedIndex == -1)
            {
                return;
            }

            this.m_offersListBox.Items.RemoveAt(this.m_offersListBox.SelectedIndex);

            // After the removal the whole remaining list is copied to the proxy again, the same
            // way as in the add handler.
            Proxy.MerchantServicesProxy.Instance.UserOffers = this.m_offersListBox.Items.Cast<object>().Select(offer => offer.ToString()).ToArray();
        }
        #endregion

        #region Private Members
        /// <summary>
        /// False while LoadValues is filling the controls; the change handlers check it so that
        /// population does not write back to the proxy.
        /// </summary>
        private bool m_isLoaded;
        #endregion

        private Label m_OffersLabel;
        private TextBox m_addOfferTextBox;
        private Button m_addOfferButton;
        private ListBox m_offersListBox;
        private Button m_deleteOfferButton;
        private CheckBox m_customerProfileCheckBox;
        private TextBox m_cpFirstNameTextBox;
        private Label label3;
        private Label label4;
        private TextBox m_cpLastNameTextBox;
        private Label label5;
        private TextBox m_EmailAddressTextBox;
        private ComboBox m_confirmationStatusComboBox;
        private Label label6;
    }
}
