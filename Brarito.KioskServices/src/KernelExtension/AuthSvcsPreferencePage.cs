/*
 * Lets the user view and change authentication proxy settings, writing each change straight to
 * AuthenticationServicesProxy.Instance as it happens. LoadValues fills the response-type list from
 * the AuthenticationResponse names, copies the proxy's flags into the check boxes, parses the
 * stored user entries into list rows, and then sets m_isLoaded. The check-box handlers ignore
 * changes until that flag is set. Adding or removing a user rewrites the proxy's whole user array
 * from the list rows through SaveUsers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy;
using Brarito.KioskServices.Proxy.ComponentModel;

namespace Brarito.KioskServices.KernelExtension
{
    public partial class AuthSvcsPreferencePage : UserControl, IPreferencePageHost
    {
        /// <summary>
        /// Stays false while LoadValues sets the check boxes, so their CheckedChanged handlers
        /// return without writing to the proxy.
        /// </summary>
        private bool m_isLoaded;

        public AuthSvcsPreferencePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true without writing anything, because each edit has already reached the proxy
        /// in its own event handler.
        /// </summary>
        public bool SaveValues(IPreferencePage preferencePage)
        {
            return true;
        }

        public void LoadValues(IPreferencePage preferencePage)
        {
            // Cleared first because setting Checked below raises CheckedChanged; without this,
            // each load would push the values it just read back into the proxy.
            m_isLoaded = false;

            // setup the enum options

            m_responseTypeComboBox.Items.Clear();
            foreach (var type in Enum.GetNames(typeof(AuthenticationResponse)))
            {
                m_responseTypeComboBox.Items.Add(type);
            }
            // Selects the first name so that OnAdd has a SelectedItem to read.
            m_responseTypeComboBox.SelectedIndex = 0;

            m_liveCallCheckBox.Checked = AuthenticationServicesProxy.Instance.LiveCall;
            m_simulateServerBusyCheckBox.Checked = AuthenticationServicesProxy.Instance.SimulateServerBusyError;
            m_enableLocalAccountCachingCheckBox.Checked = AuthenticationServicesProxy.Instance.EnableLocalAccountCaching;
            m_simulateCommunicationsFailureCheckBox.Checked = AuthenticationServicesProxy.Instance.SimulateCommunicationsFailure;

            m_usersListView.BeginUpdate();
            m_usersListView.Items.Clear();
            foreach (var user in AuthenticationServicesProxy.Instance.Users)
            {
                // Each entry is stored as "name|response". The response never holds '|', so the
                // last '|' ends the name, which may hold '|' itself. An entry with an empty name
                // or response is skipped.
                var separator = user.LastIndexOf('|');
                // should always hold a user and response type
                if (separator > 0 && separator < user.Length - 1)
                {
                    // For "a|b|X" the separator is 3, giving name "a|b" and response "X"; "|X"
                    // (separator 0) and "a|" (separator at the last index) fail the test above and
                    // are dropped.
                    var item = new ListViewItem(user.Substring(0, separator));
                    item.SubItems.Add(user.Substring(separator + 1));
                    m_usersListView.Items.Add(item);
                }
            }
            m_usersListView.EndUpdate();
            m_isLoaded = true;
        }

        private void OnAdd(object sender, EventArgs e)
        {
            m_errorProvider.SetError(m_userNameTextBox, string.Empty);
            // Only null or empty text is rejected, so a name made only of spaces is accepted.
            if (string.IsNullOrEmpty(m_userNameTextBox.Text))
            {
                m_errorProvider.SetError(m_userNameTextBox, "User Name is a required value.");
                return;
            }
            var item = new ListViewItem(m_userNameTextBox.Text);
            item.SubItems.Add(m_responseTypeComboBox.SelectedItem.ToString());
            m_usersListView.Items.Add(item);
            // Written to the proxy at once, since SaveValues stores nothing.
            SaveUsers();

            m_userNameTextBox.Clear();
        }

        private void OnRemove(object sender, EventArgs e)
        {
            if (m_usersListView.SelectedItems.Count == 0)
            {
                return;
            }
            // Every selected row is removed, then the remaining rows are written back in one call.
            foreach (ListViewItem item in m_usersListView.SelectedItems)
            {
                m_usersListView.Items.Remove(item);
            }
            SaveUsers();
        }

        private void OnSelectedUserChanged(object sender, EventArgs e)
        {
            // Remove starts disabled in the designer and is enabled only while at least one row is
            // selected.
            m_removeButton.Enabled = m_usersListView.SelectedItems.Count > 0;
        }

        private void OnLiveCallCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            AuthenticationServicesProxy.Instance.LiveCall = m_liveCallCheckBox.Checked;
        }

        private void OnSimulateServerBusyCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            AuthenticationServicesProxy.Instance.SimulateServerBusyError = m_simulateServerBusyCheckBox.Checked;
        }

        private void OnSimulateCommunicationsFailureCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            AuthenticationServicesProxy.Instance.SimulateCommunicationsFailure = m_simulateCommunicationsFailureCheckBox.Checked;
        }

        private void SaveUsers()
        {
            var users = new List<string>();
            foreach (ListViewItem item in m_usersListView.Items)
            {
                // This must keep the "name|response" shape that LoadValues splits at the last '|'.
                users.Add(string.Format("{0}|{1}", item.SubItems[0].Text, item.SubItems[1].Text));
            }
            // Replaces the proxy's entire list, so a row removed from the view also disappears
            // from the proxy.
            AuthenticationServicesProxy.Instance.Users = users.ToArray();
        }

        private void OnEnableLocalAccountCachingCheckChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            // Like the other check-box handlers, this writes through only after LoadValues has
            // finished.
            AuthenticationServicesProxy.Instance.EnableLocalAccountCaching = m_enableLocalAccountCachingCheckBox.Checked;
        }
    }
}
