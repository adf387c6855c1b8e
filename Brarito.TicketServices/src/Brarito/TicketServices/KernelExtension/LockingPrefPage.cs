/*
 * A preferences page with six check boxes that mirror the update-ticket-lock and
 * release-ticket-lock flags held on the shared TicketServiceProxy.Instance. LoadValues copies each
 * proxy flag into its box and only then sets m_isLoaded. Each CheckedChanged handler returns early
 * until that flag is set, and after that writes its box's new state straight to the proxy. Because
 * changes are applied as they happen, SaveValues has nothing to store.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Brarito.KioskEngine.ComponentModel;
using Brarito.TicketServices.Proxy;

namespace Brarito.TicketServices.KernelExtension
{
    public class LockingPrefPage : UserControl, IPreferencePageHost
    {
        /// <summary>
        /// Stays false until LoadValues has filled every box, so the handlers ignore the
        /// CheckedChanged events raised while the initial values are copied in.
        /// </summary>
        private bool m_isLoaded;
        private IContainer components;
        private Label m_headerLabel;
        private GroupBox groupBox1;
        private CheckBox m_liveCallReleaseTicketLock;
        private CheckBox m_simComFailureReleaseTicketLock;
        private CheckBox m_simServerBusyReleaseTicketLock;
        private GroupBox groupBox2;
        private CheckBox m_simComFailureUpdateTicketLock;
        private CheckBox m_simServerBusyUpdateTicketLock;
        private CheckBox m_liveCallUpdateTicketLock;

        public LockingPrefPage()
        {
            InitializeComponent();
        }

        #region IPreferencePageHost Members

        /// <summary>
        /// Returns true without reading any control, because each handler has already written its
        /// value to the proxy.
        /// </summary>
        public bool SaveValues(IPreferencePage preferencePage)
        {
            return true;
        }

        /// <summary>
        /// Setting Checked raises CheckedChanged only when the value actually changes. The flag is
        /// set last so that, on the first load, those events reach the handlers while m_isLoaded is
        /// still false.
        /// </summary>
        public void LoadValues(IPreferencePage preferencePage)
        {
            m_liveCallUpdateTicketLock.Checked = TicketServiceProxy.Instance.LiveCallUpdateTicketLock;
            m_simComFailureUpdateTicketLock.Checked = TicketServiceProxy.Instance.CommFailureUpdateTicketLock;
            m_simServerBusyUpdateTicketLock.Checked = TicketServiceProxy.Instance.ServerBusyUpdateTicketLock;

            m_liveCallReleaseTicketLock.Checked = TicketServiceProxy.Instance.LiveCallReleaseTicketLock;
            m_simComFailureReleaseTicketLock.Checked = TicketServiceProxy.Instance.CommFailureReleaseTicketLock;
            m_simServerBusyReleaseTicketLock.Checked = TicketServiceProxy.Instance.ServerBusyReleaseTicketLock;

            m_isLoaded = true;
        }

        #endregion

        /// <summary>
        /// This and the five handlers below share one pattern: each one maps exactly one box to one
        /// proxy property, and does nothing before the first load completes.
        /// </summary>
        private void m_liveCallReleaseTicketLock_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            TicketServiceProxy.Instance.LiveCallReleaseTicketLock = m_liveCallReleaseTicketLock.Checked;
        }

        private void m_simComFailureReleaseTicketLock_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            TicketServiceProxy.Instance.CommFailureReleaseTicketLock = m_simComFailureReleaseTicketLock.Checked;
        }

        private void m_simServerBusyReleaseTicketLock_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            TicketServiceProxy.Instance.ServerBusyReleaseTicketLock = m_simServerBusyReleaseTicketLock.Checked;
        }

        private void m_liveCallUpdateTicketLock_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            TicketServiceProxy.Instance.LiveCallUpdateTicketLock = m_liveCallUpdateTicketLock.Checked;
        }

        private void m_simComFailureUpdateTicketLock_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            TicketServiceProxy.Instance.CommFailureUpdateTicketLock = m_simComFailureUpdateTicketLock.Checked;
        }

        private void m_simServerBusyUpdateTicketLock_CheckedChanged(object sender, EventArgs e)
        {
            if (!m_isLoaded)
            {
                return;
            }
            TicketServiceProxy.Instance.ServerBusyUpdateTicketLock = m_simServerBusyUpdateTicketLock.Checked;
        }

        /// <summary>
        /// Releases the designer container when called from Dispose(). The base class then disposes
        /// the child controls it owns.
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
        /// The update group sits at y 56, above the release group at y 221. Each box's
        /// CheckedChanged event is wired here to its handler, and layout is suspended until all
        /// properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_headerLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_simComFailureReleaseTicketLock = new System.Windows.Forms.CheckBox();
            this.m_simServerBusyReleaseTicketLock = new System.Windows.Forms.CheckBox();
            this.m_liveCallReleaseTicketLock = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_simComFailureUpdateTicketLock = new System.Windows.Forms.CheckBox();
            this.m_simServerBusyUpdateTicketLock = new System.Windows.Forms.CheckBox();
            this.m_liveCallUpdateTicketLock = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // m_headerLabel
            this.m_headerLabel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.m_headerLabel.BackColor = System.Drawing.Color.DarkGoldenrod;
            this.m_headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_headerLabel.ForeColor = System.Drawing.Color.White;
            this.m_headerLabel.Location = new System.Drawing.Point(0, 0);
            this.m_headerLabel.Name = "m_headerLabel";
            this.m_headerLabel.Size = new System.Drawing.Size(542, 38);
            this.m_headerLabel.TabIndex = 44;
            this.m_headerLabel.Text = "  Ticket Services: Locking";
            this.m_headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // groupBox1
            this.groupBox1.Controls.Add(this.m_simComFailureReleaseTicketLock);
            this.groupBox1.Controls.Add(this.m_simServerBusyReleaseTicketLock);
            this.groupBox1.Controls.Add(this.m_liveCallReleaseTicketLock);
            this.groupBox1.Location = new System.Drawing.Point(12, 221);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(507, 159);
            this.groupBox1.TabIndex = 45;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Release Ticket Lock";
            // m_simComFailureReleaseTicketLock
            this.m_simComFailureReleaseTicketLock.AutoSize = true;
            this.m_simComFailureReleaseTicketLock.Location = new System.Drawing.Point(28, 51);
            this.m_simComFailureReleaseTicketLock.Name = "m_simComFailureReleaseTicketLock";
            this.m_simComFailureReleaseTicketLock.Size = new System.Drawing.Size(180, 17);
            this.m_simComFailureReleaseTicketLock.TabIndex = 61;
            this.m_simComFailureReleaseTicketLock.Text = "Simulate Communications Failure";
            this.m_simComFailureReleaseTicketLock.UseVisualStyleBackColor = true;
            this.m_simComFailureReleaseTicketLock.CheckedChanged += new System.EventHandler(this.m_simComFailureReleaseTicketLock_CheckedChanged);
            // m_simServerBusyReleaseTicketLock
            this.m_simServerBusyReleaseTicketLock.AutoSize = true;
            this.m_simServerBusyReleaseTicketLock.Location = new System.Drawing.Point(28, 74);
            this.m_simServerBusyReleaseTicketLock.Name = "m_simServerBusyReleaseTicketLock";
            this.m_simServerBusyReleaseTicketLock.Size = new System.Drawing.Size(126, 17);
            this.m_simServerBusyReleaseTicketLock.TabIndex = 62;
            this.m_simServerBusyReleaseTicketLock.Text = "Simulate Server Busy";
            this.m_simServerBusyReleaseTicketLock.UseVisualStyleBackColor = true;
            this.m_simServerBusyReleaseTicketLock.CheckedChanged += new System.EventHandler(this.m_simServerBusyReleaseTicketLock_CheckedChanged);
            // m_liveCallReleaseTicketLock
            this.m_liveCallReleaseTicketLock.AutoSize = true;
            this.m_liveCallReleaseTicketLock.Location = new System.Drawing.Point(28, 28);
            this.m_liveCallReleaseTicketLock.Name = "m_liveCallReleaseTicketLock";
            this.m_liveCallReleaseTicketLock.Size = new System.Drawing.Size(66, 17);
            this.m_liveCallReleaseTicketLock.TabIndex = 0;
            this.m_liveCallReleaseTicketLock.Text = "Live Call";
            this.m_liveCallReleaseTicketLock.UseVisualStyleBackColor = true;
            this.m_liveCallReleaseTicketLock.CheckedChanged += new System.EventHandler(this.m_liveCallReleaseTicketLock_CheckedChanged);
            // groupBox2
            this.groupBox2.Controls.Add(this.m_simComFailureUpdateTicketLock);
            this.groupBox2.Controls.Add(this.m_simServerBusyUpdateTicketLock);
            this.groupBox2.Controls.Add(this.m_liveCallUpdateTicketLock);
            this.groupBox2.Location = new System.Drawing.Point(12, 56);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(507, 159);
            this.groupBox2.TabIndex = 46;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Update Ticket Lock";
            // m_simComFailureUpdateTicketLock
            this.m_simComFailureUpdateTicketLock.AutoSize = true;
            this.m_simComFailureUpdateTicketLock.Location = new System.Drawing.Point(28, 51);
            this.m_simComFailureUpdateTicketLock.Name = "m_simComFailureUpdateTicketLock";
            this.m_simComFailureUpdateTicketLock.Size = new System.Drawing.Size(180, 17);
            this.m_simComFailureUpdateTicketLock.TabIndex = 61;
            this.m_simComFailureUpdateTicketLock.Text = "Simulate Communications Failure";
            this.m_simComFailureUpdateTicketLock.UseVisualStyleBackColor = true;
            this.m_simComFailureUpdateTicketLock.CheckedChanged += new System.EventHandler(this.m_simComFailureUpdateTicketLock_CheckedChanged);
            // m_simServerBusyUpdateTicketLock
            this.m_simServerBusyUpdateTicketLock.AutoSize = true;
            this.m_simServerBusyUpdateTicketLock.Location = new System.Drawing.Point(28, 74);
            this.m_simServerBusyUpdateTicketLock.Name = "m_simServerBusyUpdateTicketLock";
            this.m_simServerBusyUpdateTicketLock.Size = new System.Drawing.Size(126, 17);
            this.m_simServerBusyUpdateTicketLock.TabIndex = 62;
            this.m_simServerBusyUpdateTicketLock.Text = "Simulate Server Busy";
            this.m_simServerBusyUpdateTicketLock.UseVisualStyleBackColor = true;
            this.m_simServerBusyUpdateTicketLock.CheckedChanged += new System.EventHandler(this.m_simServerBusyUpdateTicketLock_CheckedChanged);
            // m_liveCallUpdateTicketLock
            this.m_liveCallUpdateTicketLock.AutoSize = true;
            this.m_liveCallUpdateTicketLock.Location = new System.Drawing.Point(28, 28);
            this.m_liveCallUpdateTicketLock.Name = "m_liveCallUpdateTicketLock";
            this.m_liveCallUpdateTicketLock.Size = new System.Drawing.Size(66, 17);
            this.m_liveCallUpdateTicketLock.TabIndex = 0;
            this.m_liveCallUpdateTicketLock.Text = "Live Call";
            this.m_liveCallUpdateTicketLock.UseVisualStyleBackColor = true;
            this.m_liveCallUpdateTicketLock.CheckedChanged += new System.EventHandler(this.m_liveCallUpdateTicketLock_CheckedChanged);
            // LockingPrefPage
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.m_headerLabel);
            this.Name = "LockingPrefPage";
            this.Size = new System.Drawing.Size(542, 506);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
