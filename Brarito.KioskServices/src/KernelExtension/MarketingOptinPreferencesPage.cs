using System;
using System.Windows.Forms;
using Brarito.KioskEngine.ComponentModel;
namespace Brarito.KioskServices.KernelExtension
{
    public partial class MarketingOptinPreferencesPage : UserControl, IPreferencePageHost
    {
        private bool m_isLoaded;

        public MarketingOptinPreferencesPage()
        {
            InitializeComponent();
        }

        public bool SaveValues(IPreferencePage preferencePage)
        {
            return true;
        }

        public void LoadValues(IPreferencePage preferencePage) 
        {
            m_isLoaded = false;

            m_confirmationStatusComboBox.Items.Clear();
            foreach (string name in Enum.GetNames(typeof(Proxy.ComponentModel.ConfirmationStatus)))
            {
                m_confirmationStatusComboBox.Items.Add(name);
            }
            m_confirmationStatusComboBox.SelectedIndex = (int)Proxy.MarketingOptinServicesProxy.Instance.ConfirmationStatusCode;
            m_liveCallCheckBox.Checked = Proxy.MarketingOptinServicesProxy.Instance.LiveCall;
            m_commFailureCheckBox.Checked =
                Proxy.MarketingOptinServicesProxy.Instance.SimulateCommunicationsFailure;

            UpdateSimulatedOptions();

            m_isLoaded = true;
        }

        private void OnLiveCallCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded) return;
            Proxy.MarketingOptinServicesProxy.Instance.LiveCall = m_liveCallCheckBox.Checked;
            UpdateSimulatedOptions();
        }

        private void UpdateSimulatedOptions()
        {
            var liveCall = Proxy.MarketingOptinServicesProxy.Instance.LiveCall;
            m_confirmationStatusComboBox.Enabled = !liveCall;
            m_commFailureCheckBox.Enabled = !liveCall;
        }

        private void OnCommFailureCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded) return;
            Proxy.MarketingOptinServicesProxy.Instance.SimulateCommunicationsFailure = m_commFailureCheckBox.Checked;
        }

        private void OnConfirmationStatusSelectedIndexChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded) return;
            Proxy.MarketingOptinServicesProxy.Instance.ConfirmationStatusCode = 
                (Proxy.ComponentModel.ConfirmationStatus)Enum.Parse(typeof(Proxy.ComponentModel.ConfirmationStatus), (string)m_confirmationStatusComboBox.SelectedItem, true);
        }
    }
}
