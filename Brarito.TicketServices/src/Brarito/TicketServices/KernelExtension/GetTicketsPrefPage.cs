/*
 * Shows the GetTickets simulation settings and mock ticket groups held by
 * TicketServiceProxy.Instance, and writes each edit back to the proxy as soon as it is made.
 * SaveValues writes nothing. LoadValues must run first: it fills the controls and sets
 * m_mockTicketGroups, m_currentTicketGroup and m_selectedTicketGroupIds, which every handler
 * reads. While it runs, m_isLoaded stays false, so the events raised by filling the controls do
 * not write back. Picking a row in the ticket group list saves the current group and loads the
 * picked one into the detail fields. Each detail handler then parses its box, updates
 * m_currentTicketGroup or its selected price code, and calls SaveCurrentTicketGroup.
 */
using Brarito.KioskEngine.ComponentModel;
using Brarito.TicketServices.Proxy;
using Brarito.TicketServices.Proxy.ComponentModel;
using Brarito.Core;
using Brarito.TicketServices.Proxy.service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Brarito.TicketServices.KernelExtension
{
    public partial class GetTicketsPrefPage : UserControl, IPreferencePageHost
    {
        //Used to prevent events from firing when the form is getting loaded
        bool m_isLoaded = false;
        /// <summary>
        /// The group whose details the edit boxes show and change; every detail handler
        /// dereferences it.
        /// </summary>
        TicketGroup m_currentTicketGroup;
        /// <summary>
        /// The list taken from the proxy's MockTicketGroups; SaveCurrentTicketGroup edits it and
        /// assigns it back to the proxy.
        /// </summary>
        List<TicketGroup> m_mockTicketGroups;
        /// <summary>
        /// Checked group ids kept as strings, so they compare directly with the text of the ticket
        /// group list items.
        /// </summary>
        List<string> m_selectedTicketGroupIds;

        /// <summary>
        /// Only builds the controls; they stay empty until the host calls LoadValues.
        /// </summary>
        public GetTicketsPrefPage()
        {
            InitializeComponent();
        }

        #region IPreferencePageHost Members

        /// <summary>
        /// Nothing is written here, because each handler has already pushed its change to the
        /// proxy.
        /// </summary>
        public bool SaveValues(IPreferencePage preferencePage)
        {
            return true;
        }

        /// <summary>
        /// Refills every list from the proxy. m_isLoaded is switched on only after the lists are
        /// filled, and the first group row is selected after that, so that selection goes through
        /// the normal handler.
        /// </summary>
        public void LoadValues(IPreferencePage preferencePage)
        {
            // LOAD
            m_isLoaded = false;
            //Settings
            m_liveCallCheckBox.Checked = TicketServiceProxy.Instance.LiveCallGetTickets;
            // Setting Checked raises CheckedChanged, but the m_isLoaded guard stops it from
            // writing the value straight back.
            m_simulateCommunicationsFailureCheckBox.Checked = TicketServiceProxy.Instance.CommFailureGetTickets;
            m_simulateServerBusyCheckBox.Checked = TicketServiceProxy.Instance.ServerBusyGetTickets;
            m_simulateServerTimeoutCheckBox.Checked = TicketServiceProxy.Instance.ServerTimeoutGetTickets;

            //Response code
            m_ResponseCodeComboBox.Items.Clear();
            // The combo gets the enum names in declaration order; the handler maps the selected
            // name back to an enum value.
            foreach (var code in Enum.GetNames(typeof(TicketsResponseCode)))
            {
                m_ResponseCodeComboBox.Items.Add(code);
            }
            // FindString returns the first item that begins with the given text, ignoring case, or
            // -1 when no item does. -1 leaves the combo with no selection.
            m_ResponseCodeComboBox.SelectedIndex = m_ResponseCodeComboBox.FindString(TicketServiceProxy.Instance.GetTicketsResponseCode.ToString());

            //Ticket groups
            m_TicketGroupsCheckedListBox.Items.Clear();
            m_mockTicketGroups = TicketServiceProxy.Instance.MockTicketGroups;
            foreach (var ticketGroup in m_mockTicketGroups)
            {
                // Items hold the id as text; the selection handlers turn it back into a number
                // with int.Parse.
                m_TicketGroupsCheckedListBox.Items.Add(ticketGroup.TicketGroupId.ToString());
            }
            //Selected ticket groups
            List<string> selectedMockTicketGroupIds = TicketServiceProxy.Instance.SelectedTicketGroupIds;
            foreach (var selectedTicketGroupId in selectedMockTicketGroupIds)
            {
                // IndexOf compares the strings for equality, so a stored id with no matching group
                // row is skipped.
                int checkedItemIndex = m_TicketGroupsCheckedListBox.Items.IndexOf(selectedTicketGroupId);
                if (checkedItemIndex >= 0)
                {
                    // This raises ItemCheck, which does nothing here because m_isLoaded is still
                    // false.
                    m_TicketGroupsCheckedListBox.SetItemChecked(checkedItemIndex, true);
                }
            }
            //Ticket Group Info
            m_currentTicketGroup = m_mockTicketGroups[0];

            // Delivery methods are listed by display name, and every later match against a group's
            // methods uses that name.
            m_DeliveryMethodCheckedListBox.Items.Clear();
            foreach (var deliveryMethod in TicketServiceProxy.Instance.MockDeliveryMethods)
            {
                m_DeliveryMethodCheckedListBox.Items.Add(deliveryMethod.DeliveryMethodDisplayName);
            }

            m_selectedTicketGroupIds = TicketServiceProxy.Instance.SelectedTicketGroupIds;

            // ALLOW UPDATES
            m_isLoaded = true;

            // Because m_isLoaded is now true, this raises SelectedIndexChanged, which saves the
            // first group and loads its details. With no rows, the detail fields stay as they
            // were.
            if (m_TicketGroupsCheckedListBox.Items.Count > 0)
            {
                m_TicketGroupsCheckedListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Copies a group's fields into the detail boxes. When it runs from the selection handler,
        /// m_currentTicketGroup already refers to the new group, so delivery-method events raised
        /// here change that group.
        /// </summary>
        private void LoadTicketGroupInfo(TicketGroup ticketGroup)
        {
            m_TicketGroupIdTextBox.Text = ticketGroup.TicketGroupId.ToString();
            m_LockGuidTextBox.Text = ticketGroup.LockGuid.ToString();
            m_LockDurationTextBox.Text = ticketGroup.LockDuration.ToString();
            m_SuggestionTypeIdTextBox.Text = ticketGroup.SuggestionTypeId.ToString();
            m_zoneTextBox.Text = ticketGroup.Zone;
            m_levelTextBox.Text = ticketGroup.Level;
            m_sectionTextBox.Text = ticketGroup.Section;
            m_rowTextBox.Text = ticketGroup.Row;

            // Emptying the combo before refilling it keeps price codes from the previous group out
            // of the list.
            m_priceCodesComboBox.Items.Clear();
            //Suggestion Type
            m_SuggestionTypeIdTextBox.Text = ticketGroup.SuggestionTypeId.ToString();
            m_SuggestionTypeNameTextBox.Text = ticketGroup.SuggestionTypeDisplayName;
            //Price codes
            foreach (PriceCodeResponse priceCode in ticketGroup.PriceCodes)
            {
                // Items are boxed int ids; the price handlers read them back with ToString and
                // int.Parse.
                m_priceCodesComboBox.Items.Add(priceCode.PriceCodeId);
            }
            // This raises SelectedIndexChanged on the price code combo, which fills the five price
            // fields from the first price code.
            m_priceCodesComboBox.SelectedIndex = 0;

            //Delivery methods
            m_DeliveryMethodCheckedListBox.ClearSelected();
            // For each item that is checked now, sets its check to whether this group has a method
            // with the same display name. Unchecking raises ItemCheck, which removes the method
            // from m_currentTicketGroup and saves the group.
            foreach (int checkedItemIndex in m_DeliveryMethodCheckedListBox.CheckedIndices)
            {
                var checkedDeliveryMethod = ticketGroup.DeliveryMethods.FirstOrDefault(d => d.DeliveryMethodDisplayName == m_DeliveryMethodCheckedListBox.Items[checkedItemIndex].ToString());
                // The ternary gives true when a method with that name was found and false
                // otherwise.
                m_DeliveryMethodCheckedListBox.SetItemChecked(checkedItemIndex, checkedDeliveryMethod == null ? false : true);
            }

            // Checks each of the group's own methods. Its ItemCheck event finds the method already
            // present, so the method array keeps the same contents but the group is still saved.
            foreach (DeliveryMethod deliveryMethod in ticketGroup.DeliveryMethods)
            {
                m_DeliveryMethodCheckedListBox.SetItemChecked(m_DeliveryMethodCheckedListBox.Items.IndexOf(deliveryMethod.DeliveryMethodDisplayName), true);
            }

            //Display order
            m_DisplayOrderTextBox.Text = m_currentTicketGroup.DisplayOrder.ToString();
        }

        /// <summary>
        /// Saves the edited group back into the list, matching it by TicketGroupId. Any entry with
        /// that id is removed and the current object is appended. So the group moves to the end:
        /// with ids [5, 7, 9] and 7 current, the list becomes [5, 9, 7].
        /// </summary>
        private void SaveCurrentTicketGroup()
        {
            //Stuff it in the list for use within the program
            m_mockTicketGroups.RemoveAll(t => t.TicketGroupId == m_currentTicketGroup.TicketGroupId);
            m_mockTicketGroups.Add(m_currentTicketGroup);
            // The list is assigned back to the proxy, so the rest of the program reads the updated
            // groups.
            TicketServiceProxy.Instance.MockTicketGroups = m_mockTicketGroups;
        }

        #endregion

        /// <summary>
        /// Each simulation checkbox copies its state into the matching GetTickets flag on the
        /// proxy.
        /// </summary>
        private void m_liveCallCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded) return;

            TicketServiceProxy.Instance.LiveCallGetTickets = m_liveCallCheckBox.Checked;
        }

        private void m_simulateCommunicationsFailureCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded) return;

            TicketServiceProxy.Instance.CommFailureGetTickets = m_simulateCommunicationsFailureCheckBox.Checked;
        }

        private void m_simulateServerBusyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded) return;

            TicketServiceProxy.Instance.ServerBusyGetTickets = m_simulateServerBusyCheckBox.Checked;
        }

        private void m_simulateServerTimeoutCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded) return;

            TicketServiceProxy.Instance.ServerTimeoutGetTickets = m_simulateServerTimeoutCheckBox.Checked;
        }

        private void m_ResponseCodeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded) return;

            // Hands the selected name to ParseIgnoringCase, with TicketsResponseCode.Success as
            // the second argument.
            TicketServiceProxy.Instance.GetTicketsResponseCode = Enum<TicketsResponseCode>.ParseIgnoringCase(m_ResponseCodeComboBox.SelectedItem.ToString(), TicketsResponseCode.Success);
        }

        private void m_TicketGroupsCheckedListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, and there is then no group to load.
            if (!m_isLoaded || m_TicketGroupsCheckedListBox.SelectedIndex == -1) return;

            //Save any changes to the current ticket group before loading the new ticket group to prevent data loss
            SaveCurrentTicketGroup();
            // Saves the outgoing group before replacing it, then finds the new group by the number
            // parsed from the row text.
            m_currentTicketGroup = m_mockTicketGroups.FirstOrDefault(ticketGroup => ticketGroup.TicketGroupId == int.Parse(m_TicketGroupsCheckedListBox.SelectedItem.ToString()));
            LoadTicketGroupInfo(m_currentTicketGroup);
        }

        private void m_TicketGroupsCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!m_isLoaded) return;

            // The group is found from the selected row's text, not from e.Index.
            var ticketGroup = m_mockTicketGroups.FirstOrDefault(group => group.TicketGroupId == int.Parse(m_TicketGroupsCheckedListBox.SelectedItem.ToString()));

            if (ticketGroup == null) return;

            // ItemCheck fires before the check state changes, so e.NewValue is the state being
            // applied.
            if (e.NewValue == CheckState.Checked)
            {
                // The Contains test keeps an id from being added twice.
                if (!m_selectedTicketGroupIds.Contains(ticketGroup.TicketGroupId.ToString()))
                {
                    m_selectedTicketGroupIds.Add(ticketGroup.TicketGroupId.ToString());
                }
            }
            else
            {
                m_selectedTicketGroupIds.Remove(ticketGroup.TicketGroupId.ToString());
            }
            // The list is assigned back to the proxy after every change.
            TicketServiceProxy.Instance.SelectedTicketGroupIds = m_selectedTicketGroupIds;
        }

        private void m_priceCodesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded) return;

            // Finds the price code whose id matches the selected combo item. If none matches, the
            // price fields keep their earlier values.
            PriceCodeResponse priceCodeResponse = m_currentTicketGroup.PriceCodes.FirstOrDefault(priceCode => priceCode.PriceCodeId == int.Parse(m_priceCodesComboBox.SelectedItem.ToString()));

            if (priceCodeResponse == null) return;

            m_priceCodeIdTextBox.Text = priceCodeResponse.PriceCodeId.ToString();
            m_quantityTextBox.Text = priceCodeResponse.Quantity.ToString();
            m_pricePerTicketTextBox.Text = priceCodeResponse.PricePerTicket.ToString();
            m_feePerTicketTextBox.Text = priceCodeResponse.FeePerTicket.ToString();
            m_taxPerTicketTextBox.Text = priceCodeResponse.PricePerTicketTax.ToString();
        }

        private void m_GenerateNewGuidButton_Click(object sender, EventArgs e)
        {
            if (!m_isLoaded) return;

            // The new Guid goes into both the group and the read-only box and is saved at once.
            var newGuid = Guid.NewGuid();
            m_currentTicketGroup.LockGuid = newGuid;
            m_LockGuidTextBox.Text = newGuid.ToString();
            SaveCurrentTicketGroup();
        }

        private void m_LockDurationTextBox_Leave(object sender, EventArgs e)
        {
            // An empty box is ignored, so the stored duration stays as it is.
            if (!m_isLoaded || string.IsNullOrEmpty(m_LockDurationTextBox.Text)) return;

            int lockDurationResult;
            if (int.TryParse(m_LockDurationTextBox.Text, out lockDurationResult))
            {
                m_currentTicketGroup.LockDuration = lockDurationResult;
                SaveCurrentTicketGroup();
            }
            else
            {
                // Text that is not a valid integer is replaced with the stored value. For example,
                // "abc" typed over 15 shows 15 again.
                m_LockDurationTextBox.Text = m_currentTicketGroup.LockDuration.ToString();
            }
        }

        private void m_SuggestionTypeIdTextBox_Leave(object sender, EventArgs e)
        {
            // Follows the same pattern as the lock duration: empty text is ignored and invalid
            // text is reverted.
            if (!m_isLoaded || string.IsNullOrEmpty(m_SuggestionTypeIdTextBox.Text)) return;

            int suggestionTypeIdResult;
            if (int.TryParse(m_SuggestionTypeIdTextBox.Text, out suggestionTypeIdResult))
            {
                m_currentTicketGroup.SuggestionTypeId = suggestionTypeIdResult;
                SaveCurrentTicketGroup();
            }
            else
            {
                m_SuggestionTypeIdTextBox.Text = m_currentTicketGroup.SuggestionTypeId.ToString();
            }
        }

        private void m_SuggestionTypeNameTextBox_Leave(object sender, EventArgs e)
        {
            // The name is stored as typed; empty text is not stored.
            if (!m_isLoaded || string.IsNullOrEmpty(m_SuggestionTypeNameTextBox.Text)) return;

            m_currentTicketGroup.SuggestionTypeDisplayName = m_SuggestionTypeNameTextBox.Text;
            SaveCurrentTicketGroup();
        }

        private void m_zoneTextBox_Leave(object sender, EventArgs e)
        {
            // Zone and level accept empty text, while section and row ignore it.
            if (!m_isLoaded) return;

            m_currentTicketGroup.Zone = m_zoneTextBox.Text;
            SaveCurrentTicketGroup();
        }

        private void m_levelTextBox_Leave(object sender, EventArgs e)
        {
            if (!m_isLoaded) return;

            m_currentTicketGroup.Level = m_levelTextBox.Text;
            SaveCurrentTicketGroup();
        }

        private void m_sectionTextBox_Leave(object sender, EventArgs e)
        {
            if (!m_isLoaded || string.IsNullOrEmpty(m_sectionTextBox.Text)) return;

            m_currentTicketGroup.Section = m_sectionTextBox.Text;
            SaveCurrentTicketGroup();
        }

        private void m_rowTextBox_Leave(object sender, EventArgs e)
        {
            if (!m_isLoaded || string.IsNullOrEmpty(m_rowTextBox.Text)) return;

            m_currentTicketGroup.Row = m_rowTextBox.Text;
            SaveCurrentTicketGroup();
        }

        private void m_quantityTextBox_Leave(object sender, EventArgs e)
        {
            if (!m_isLoaded || string.IsNullOrEmpty(m_quantityTextBox.Text)) return;

            // Edits the entry for the price code selected in the combo, then saves the whole
            // group.
            PriceCodeResponse priceCodeResponse = m_currentTicketGroup.PriceCodes.FirstOrDefault(priceCode => priceCode.PriceCodeId == int.Parse(m_priceCodesComboBox.SelectedItem.ToString()));

            if (priceCodeResponse == null) return;

            int quantityResult;
            if (int.TryParse(m_quantityTextBox.Text, out quantityResult))
            {
                priceCodeResponse.Quantity = quantityResult;
                SaveCurrentTicketGroup();
            }
            else
            {
                m_quantityTextBox.Text = priceCodeResponse.Quantity.ToString();
            }
        }

        private void m_pricePerTicketTextBox_Leave(object sender, EventArgs e)
        {
            if (!m_isLoaded || string.IsNullOrEmpty(m_pricePerTicketTextBox.Text)) return;

            PriceCodeResponse priceCodeResponse = m_currentTicketGroup.PriceCodes.FirstOrDefault(priceCode => priceCode.PriceCodeId == int.Parse(m_priceCodesComboBox.SelectedItem.ToString()));

            if (priceCodeResponse == null) return;

            decimal pricePerTicketResult;
            // decimal.TryParse uses the current culture's number format.
            if (decimal.TryParse(m_pricePerTicketTextBox.Text, out pricePerTicketResult))
            {
                priceCodeResponse.PricePerTicket = pricePerTicketResult;
                SaveCurrentTicketGroup();
            }
            else
            {
                m_pricePerTicketTextBox.Text = priceCodeResponse.PricePerTicket.ToString();
            }
        }

        private void m_feePerTicketTextBox_Leave(object sender, EventArgs e)
        {
            if (!m_isLoaded || string.IsNullOrEmpty(m_feePerTicketTextBox.Text)) return;

            PriceCodeResponse priceCodeResponse = m_currentTicketGroup.PriceCodes.FirstOrDefault(priceCode => priceCode.PriceCodeId == int.Parse(m_priceCodesComboBox.SelectedItem.ToString()));

            if (priceCodeResponse == null) return;

            decimal feePerTicketResult;
            if (decimal.TryParse(m_feePerTicketTextBox.Text, out feePerTicketResult))
            {
                priceCodeResponse.FeePerTicket = feePerTicketResult;
                SaveCurrentTicketGroup();
            }
            else
            {
                m_feePerTicketTextBox.Text = priceCodeResponse.FeePerTicket.ToString();
            }
        }

        private void m_taxPerTicketTextBox_Leave(object sender, EventArgs e)
        {
            if (!m_isLoaded || string.IsNullOrEmpty(m_taxPerTicketTextBox.Text)) return;

            PriceCodeResponse priceCodeResponse = m_currentTicketGroup.PriceCodes.FirstOrDefault(priceCode => priceCode.PriceCodeId == int.Parse(m_priceCodesComboBox.SelectedItem.ToString()));

            if (priceCodeResponse == null) return;

            decimal taxPerTicketresult;
            if (decimal.TryParse(m_taxPerTicketTextBox.Text, out taxPerTicketresult))
            {
                priceCodeResponse.PricePerTicketTax = taxPerTicketresult;
                SaveCurrentTicketGroup();
            }
            else
            {
                m_taxPerTicketTextBox.Text = priceCodeResponse.PricePerTicketTax.ToString();
            }
        }

        private void m_DeliveryMethodCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!m_isLoaded) return;

            // The group's methods are copied into a list to be changed, then stored back as an
            // array.
            var deliveryMethods = m_currentTicketGroup.DeliveryMethods.ToList();

            if (e.NewValue == CheckState.Checked)
            {
                // A method is added only if the group has none with this display name.
                var deliveryMethod = m_currentTicketGroup.DeliveryMethods.FirstOrDefault(d => d.DeliveryMethodDisplayName == m_DeliveryMethodCheckedListBox.Items[e.Index].ToString());
                if (deliveryMethod == null)
                {
                    // The method object comes from the proxy's MockDeliveryMethods, found by
                    // display name.
                    deliveryMethods.Add(TicketServiceProxy.Instance.MockDeliveryMethods.FirstOrDefault(d => d.DeliveryMethodDisplayName == m_DeliveryMethodCheckedListBox.Items[e.Index].ToString()));
                }
            }
            else
            {
                // Removes every method with this display name.
                deliveryMethods.RemoveAll(d => d.DeliveryMethodDisplayName == m_DeliveryMethodCheckedListBox.Items[e.Index].ToString());
            }

            m_currentTicketGroup.DeliveryMethods = deliveryMethods.ToArray();
            SaveCurrentTicketGroup();
        }

        private void m_DisplayOrderTextBox_Leave(object sender, EventArgs e)
        {
            if (!m_isLoaded || string.IsNullOrEmpty(m_DisplayOrderTextBox.Text)) return;

            int displayOrderResult;
            // A valid number is stored and saved; invalid text is reverted to the stored display
            // order.
            if (int.TryParse(m_DisplayOrderTextBox.Text, out displayOrderResult))
            {
                m_currentTicketGroup.DisplayOrder = displayOrderResult;
                SaveCurrentTicketGroup();
            }
            else
            {
                m_DisplayOrderTextBox.Text = m_currentTicketGroup.DisplayOrder.ToString();
            }
        }
    }
}
