/*
 * Edits the e-mail test settings on TicketServiceProxy.Instance. While the page is built, each
 * control registers a loader in m_loaders and a change handler that writes to the proxy only when
 * m_isLoaded is true. LoadValues runs the loaders with the flag off, so filling the controls does
 * not echo back into the proxy. SaveValues has nothing left to write and always returns true.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Brarito.KioskEngine.ComponentModel;
using Brarito.TicketServices.Proxy;

namespace Brarito.TicketServices.KernelExtension
{
    /// <summary>
    /// Preference page for the GetEmailByCard and SendNotification test switches and the simulated
    /// e-mail on TicketServiceProxy.Instance. As on the Locking page, each control writes its own
    /// value as soon as it changes.
    /// </summary>
    public class EmailPrefPage : UserControl, IPreferencePageHost
    {
        /// <summary>
        /// False while LoadValues fills the controls, so the change handlers do not write back.
        /// </summary>
        private bool m_isLoaded;
        /// <summary>
        /// Holds one closure per control, added in build order, each copying that control's proxy
        /// value into it.
        /// </summary>
        private readonly List<Action> m_loaders = new List<Action>();

        public EmailPrefPage()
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
            // The flag also starts out false, so any edit made before the first LoadValues writes
            // nothing.
            m_isLoaded = false;
            m_loaders.ForEach(load => load());
            m_isLoaded = true;
        }

        #endregion

        private void AddSwitch(GroupBox group, string name, string text, int top, Func<bool> get, Action<bool> set)
        {
            var checkBox = new CheckBox { AutoSize = true, Location = new Point(28, top), Name = name, Text = text, UseVisualStyleBackColor = true };
            // The handler closes over this checkBox and over the given setter, so each switch
            // writes only its own proxy property.
            checkBox.CheckedChanged += (s, e) => { if (m_isLoaded) set(checkBox.Checked); };
            m_loaders.Add(() => checkBox.Checked = get());
            group.Controls.Add(checkBox);
        }

        /// <summary>
        /// The proxy instance is read once here and captured by every getter and setter lambda
        /// below.
        /// </summary>
        private void InitializeComponent()
        {
            var proxy = TicketServiceProxy.Instance;
            var getEmailGroup = new GroupBox { Location = new Point(12, 56), Name = "groupBox1", Size = new Size(507, 159), Text = "Get Email By Card" };
            AddSwitch(getEmailGroup, "m_liveCallGetEmailByCard", "Live Call", 28, () => proxy.LiveCallGetEmailByCardID, v => proxy.LiveCallGetEmailByCardID = v);
            AddSwitch(getEmailGroup, "m_simComFailureGetEmailByCard", "Simulate Communications Failure", 51, () => proxy.CommFailureGetEmailByCardID, v => proxy.CommFailureGetEmailByCardID = v);
            AddSwitch(getEmailGroup, "m_simServerBusyGetEmailByCard", "Simulate Server Busy", 74, () => proxy.ServerBusyGetEmailByCardID, v => proxy.ServerBusyGetEmailByCardID = v);
            var emailTextBox = new TextBox { Location = new Point(130, 103), Name = "m_simulatedEmailTextBox", Size = new Size(300, 20) };
            emailTextBox.TextChanged += (s, e) => { if (m_isLoaded) proxy.GetEmailByCardReturnValue = emailTextBox.Text; };
            m_loaders.Add(() => emailTextBox.Text = proxy.GetEmailByCardReturnValue);
            getEmailGroup.Controls.Add(new Label { AutoSize = true, Location = new Point(25, 106), Text = "Simulated Email:" });
            getEmailGroup.Controls.Add(emailTextBox);

            var sendNotificationGroup = new GroupBox { Location = new Point(12, 221), Name = "groupBox2", Size = new Size(507, 159), Text = "Send Notification" };
            AddSwitch(sendNotificationGroup, "m_liveCallSendNotification", "Live Call", 28, () => proxy.LiveCallSendNotification, v => proxy.LiveCallSendNotification = v);
            AddSwitch(sendNotificationGroup, "m_simComFailureSendNotification", "Simulate Communications Failure", 51, () => proxy.CommFailureSendNotification, v => proxy.CommFailureSendNotification = v);
            AddSwitch(sendNotificationGroup, "m_simServerBusySendNotification", "Simulate Server Busy", 74, () => proxy.ServerBusySendNotification, v => proxy.ServerBusySendNotification = v);

            this.Controls.Add(new Label
            {
                Anchor = AnchorStyles.Top,
                BackColor = Color.DarkGoldenrod,
                Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0))),
                ForeColor = Color.White,
                Location = new Point(0, 0),
                Name = "m_headerLabel",
                Size = new Size(542, 38),
                Text = "  Ticket Services: Email Messages",
                TextAlign = ContentAlignment.MiddleLeft
            });
            this.Controls.Add(getEmailGroup);
            this.Controls.Add(sendNotificationGroup);
            this.Name = "EmailPrefPage";
            this.Size = new Size(542, 506);
        }
    }
}
