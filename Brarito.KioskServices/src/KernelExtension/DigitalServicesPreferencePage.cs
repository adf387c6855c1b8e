/*
 * Shows the settings of the DigitalServicesProxy singleton in the page's controls and writes each
 * edit straight back to it. LoadValues copies every proxy property into its control and fills the
 * response combo with the names of DigitalServicesResponse. Each handler then pushes one control's
 * value to the matching proxy property, so SaveValues has nothing to apply and simply returns
 * true. The m_isLoaded flag gates all handlers: they do nothing until LoadValues has finished.
 */
using System;
using System.Windows.Forms;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy;
using Brarito.KioskServices.Proxy.ComponentModel;

namespace Brarito.KioskServices.KernelExtension
{
  public partial class DigitalServicesPreferencePage : UserControl, IPreferencePageHost
  {
    /// <summary>
    /// False before the first LoadValues and while any reload runs; every handler returns early
    /// while it is false.
    /// </summary>
    private bool m_isLoaded;

    public DigitalServicesPreferencePage()
    {
      InitializeComponent();
    }

    public bool SaveValues(IPreferencePage preferencePage)
    {
      return true;
    }

    public void LoadValues(IPreferencePage preferencePage)
    {
      // Cleared first because assigning Checked, SelectedIndex and Text below raises the controls'
      // change events, and the handlers must not write the values being loaded back into the
      // proxy.
      m_isLoaded = false;
      m_liveCallCheckBox.Checked = DigitalServicesProxy.Instance.LiveCall;
      m_simulateCommunicationsFailureCheckBox.Checked = DigitalServicesProxy.Instance.SimulateCommunicationsFailure;
      m_simulateServerBusyCheckBox.Checked = DigitalServicesProxy.Instance.SimulateServerBusyError;
      // The items are rebuilt on each load, so calling LoadValues again does not duplicate
      // entries.
      m_digitalResponseTypeComboBox.Items.Clear();
      foreach (string s in Enum.GetNames(typeof(DigitalServicesResponse)))
      {
        m_digitalResponseTypeComboBox.Items.Add(s);
      }
      // FindString returns the first item that begins with the text, ignoring case, or -1 if none
      // does; -1 leaves the combo with no selection.
      m_digitalResponseTypeComboBox.SelectedIndex = m_digitalResponseTypeComboBox.FindString(DigitalServicesProxy.Instance.DigitalServicesResponse.ToString());
      m_hasProfileCheckBox.Checked = DigitalServicesProxy.Instance.HasProfile;
      m_totalCreditsTextBox.Text = DigitalServicesProxy.Instance.TotalCreditsAvailable.ToString();
      m_cpFirstNameTextBox.Text = DigitalServicesProxy.Instance.CPFirstName;
      m_cpLastNameTextBox.Text = DigitalServicesProxy.Instance.CPLastName;
      m_emailAddressTextBox.Text = DigitalServicesProxy.Instance.EmailAddress;
      m_hasCustomerProfileCheckBox.Checked = DigitalServicesProxy.Instance.HasCustomerProfile;
      m_isEligibleCheckBox.Checked = DigitalServicesProxy.Instance.IsEligible;
      m_canCreateProfileCheckBox.Checked = DigitalServicesProxy.Instance.CanCreateProfile;
      // Set only after every control holds the proxy's value, so from here on user edits reach the
      // proxy.
      m_isLoaded = true;
    }

    private void m_liveCallCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if(!m_isLoaded)
      {
        return;
      }
      DigitalServicesProxy.Instance.LiveCall = m_liveCallCheckBox.Checked;
    }

    private void m_simulateCommunicationsFailureCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!m_isLoaded)
      {
        return;
      }
      DigitalServicesProxy.Instance.SimulateCommunicationsFailure = m_simulateCommunicationsFailureCheckBox.Checked;
    }

    private void m_simulateServerBusyCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!m_isLoaded)
      {
        return;
      }
      DigitalServicesProxy.Instance.SimulateServerBusyError = m_simulateServerBusyCheckBox.Checked;
    }

    private void m_digitalResponseTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      if(!m_isLoaded)
      {
        return;
      }
      // The selected item is one of the enum names added in LoadValues, so its text parses back to
      // that member.
      DigitalServicesProxy.Instance.DigitalServicesResponse =
        Enum<DigitalServicesResponse>.ParseIgnoringCase(m_digitalResponseTypeComboBox.SelectedItem.ToString(),
                                                        DigitalServicesResponse.Valid);
    }

    private void m_hasProfileCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!m_isLoaded)
      {
        return;
      }
      DigitalServicesProxy.Instance.HasProfile = m_hasProfileCheckBox.Checked;
    }

    private void m_totalCreditsTextBox_Leave(object sender, EventArgs e)
    {
      if(!m_isLoaded)
      {
        return;
      }
      // Clears any earlier message first, so a corrected value removes the error icon.
      m_errorProvider.SetError(m_totalCreditsTextBox, string.Empty);
      int value;
      // Rejects both non-numeric text and negative numbers. For example, "abc" fails TryParse and
      // "-3" fails the value check; in both cases the error is shown and the proxy keeps its
      // previous total.
      if(!int.TryParse(m_totalCreditsTextBox.Text, out value) || value < 0)
      {
        m_errorProvider.SetError(m_totalCreditsTextBox, @"Total credits available must be a valid integer value.");
        return;
      }
      DigitalServicesProxy.Instance.TotalCreditsAvailable = value;
    }

    /// <summary>
    /// The text fields commit on Leave, not on each keystroke, so the proxy gets the value only
    /// once focus moves away. Empty text is stored as it is, without checks.
    /// </summary>
    private void CPFirstNameTextBox_Leave(object sender, EventArgs e)
    {
      if (!m_isLoaded)
      {
        return;
      }
      DigitalServicesProxy.Instance.CPFirstName = m_cpFirstNameTextBox.Text;
    }

    private void CPLastNameTextBox_Leave(object sender, EventArgs e)
    {
      if (!m_isLoaded)
      {
        return;
      }
      DigitalServicesProxy.Instance.CPLastName = m_cpLastNameTextBox.Text;
    }

    private void EmailAddressTextBox_Leave(object sender, EventArgs e)
    {
      if (!m_isLoaded)
      {
        return;
      }
      DigitalServicesProxy.Instance.EmailAddress = m_emailAddressTextBox.Text;
    }

    private void OnHasCustomerProfileCheckChanged(object sender, EventArgs e)
    {
      if (!m_isLoaded)
      {
        return;
      }
      DigitalServicesProxy.Instance.HasCustomerProfile = m_hasCustomerProfileCheckBox.Checked;
    }

    private void OnIsEligibleCheckChanged(object sender, EventArgs e)
    {
      if (!m_isLoaded)
      {
        return;
      }
      DigitalServicesProxy.Instance.IsEligible = m_isEligibleCheckBox.Checked;
    }

    private void OnCanCreateProfileCheckChanged(object sender, EventArgs e)
    {
      if (!m_isLoaded)
      {
        return;
      }
      DigitalServicesProxy.Instance.CanCreateProfile = m_canCreateProfileCheckBox.Checked;
    }
  }
}
