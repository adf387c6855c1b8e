/*
 * Binds a preferences page to the shared HealthServicesProxy instance. LoadValues copies the
 * proxy's settings into the controls, and each control's change or leave handler writes its value
 * straight back to the proxy, so SaveValues has nothing left to copy. The m_isLoaded flag keeps
 * those handlers from writing while LoadValues is filling the controls. Once loaded, a five-second
 * timer keeps the read-only remote status and online/offline fields current. The Ping button sends
 * a ping for the store number read from StoreServicesProxy.
 */
using System;
using System.Windows.Forms;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy;

namespace Brarito.KioskServices.KernelExtension
{
	public class HealthServicesPreferencePage : UserControl
        , IPreferencePageHost
	{
		/// <summary>
		/// False while LoadValues fills the controls and true afterwards; every handler returns
		/// early while it is false, so programmatic changes such as setting Checked are not written
		/// back into the proxy.
		/// </summary>
		private bool m_isLoaded;
		private System.ComponentModel.IContainer components;
		private Button m_pingButton;
		private TextBox m_communicationsStatusTextBox;
		private Label label5;
		private TextBox m_remoteServerStatusTextBox;
		private Label label4;
		private CheckBox m_simulateServerBusyCheckBox;
		private CheckBox m_simulateCommunicationsFailureCheckBox;
		private TextBox m_recipientsTextBox;
		private Label label3;
		private TextBox m_smtpServerTextBox;
		private Label label2;
		private TextBox m_pingPeriodTextBox;
		private Label label1;
		private CheckBox m_liveCallCheckBox;
		private GroupBox groupBox1;
		private Label label6;
		private ErrorProvider m_errorProvider;
		private Timer m_timer;
		private Label m_headerLabel;

		public HealthServicesPreferencePage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns true without reading the controls, because the handlers have already pushed each
		/// edit to the proxy as it happened.
		/// </summary>
		public bool SaveValues(IPreferencePage preferencePage)
		{
			return true;
		}

		public void LoadValues(IPreferencePage preferencePage)
		{
			// Cleared first so the CheckedChanged events raised by the assignments below are
			// ignored.
			m_isLoaded = false;
			m_liveCallCheckBox.Checked = HealthServicesProxy.Instance.LiveCall;
			m_pingPeriodTextBox.Text = HealthServicesProxy.Instance.PingPeriod.ToString();
			m_smtpServerTextBox.Text = HealthServicesProxy.Instance.SmtpServer;
			m_recipientsTextBox.Text = HealthServicesProxy.Instance.Recipients;
			m_remoteServerStatusTextBox.Text = HealthServicesProxy.Instance.RemoteServicesStatus;
			m_simulateServerBusyCheckBox.Checked = HealthServicesProxy.Instance.SimulateServerBusyError;
			m_communicationsStatusTextBox.Text = HealthServicesProxy.Instance.IsOnline ? "Online" : "Offline";
			m_simulateCommunicationsFailureCheckBox.Checked = HealthServicesProxy.Instance.SimulateCommunicationsFailure;
			m_isLoaded = true;
			// Started only after the flag is set; each tick then repeats the two status
			// assignments above.
			m_timer.Start();
		}

		private void OnPing(object sender, EventArgs e)
		{
			if (!m_isLoaded)
				return;
			HealthServicesProxy.Instance.Ping(StoreServicesProxy.Instance.StoreNumber);
		}

		private void OnLeavePingPeriodTextBox(object sender, EventArgs e)
		{
			if (!m_isLoaded)
				return;
			// Clears any earlier marker so a corrected value no longer shows the error.
			m_errorProvider.SetError(m_pingPeriodTextBox, string.Empty);
			var result = 0;
			// Rejects text that does not parse and negative numbers, leaving the proxy's period
			// unchanged: "abc" or "-5" shows the error, while "0" or "2500" is stored.
			if (!int.TryParse(m_pingPeriodTextBox.Text, out result) || result < 0)
				m_errorProvider.SetError(m_pingPeriodTextBox, "Ping period must be a valid integer value.");
			else
				HealthServicesProxy.Instance.PingPeriod = result;
		}

		private void OnLiveCallCheckChanged(object sender, EventArgs e)
		{
			if (!m_isLoaded)
				return;
			HealthServicesProxy.Instance.LiveCall = m_liveCallCheckBox.Checked;
		}

		private void OnLeaveSmtpServer(object sender, EventArgs e)
		{
			if (!m_isLoaded)
				return;
			HealthServicesProxy.Instance.SmtpServer = m_smtpServerTextBox.Text;
		}

		private void OnLeaveRecipients(object sender, EventArgs e)
		{
			if (!m_isLoaded)
				return;
			HealthServicesProxy.Instance.Recipients = m_recipientsTextBox.Text;
		}

		private void OnSimulateServerBusyCheckChanged(object sender, EventArgs e)
		{
			if (!m_isLoaded)
				return;
			HealthServicesProxy.Instance.SimulateServerBusyError = m_simulateServerBusyCheckBox.Checked;
		}

		private void OnSimulateCommunicationsFailureChecked(object sender, EventArgs e)
		{
			if (!m_isLoaded)
				return;
			HealthServicesProxy.Instance.SimulateCommunicationsFailure = m_simulateCommunicationsFailureCheckBox.Checked;
		}

		/// <summary>
		/// Fires every 5000 ms once LoadValues has started the timer.
		/// </summary>
		private void OnTick(object sender, EventArgs e)
		{
			if (!m_isLoaded)
				return;
			m_remoteServerStatusTextBox.Text = HealthServicesProxy.Instance.RemoteServicesStatus;
			m_communicationsStatusTextBox.Text = HealthServicesProxy.Instance.IsOnline ? "Online" : "Offline";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		
		/// <summary>
		/// The error provider and timer are created with the components container, so Dispose
		/// releases them along with the page.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_pingButton = new System.Windows.Forms.Button();
			this.m_communicationsStatusTextBox = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.m_remoteServerStatusTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.m_simulateServerBusyCheckBox = new System.Windows.Forms.CheckBox();
			this.m_simulateCommunicationsFailureCheckBox = new System.Windows.Forms.CheckBox();
			this.m_recipientsTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.m_smtpServerTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.m_pingPeriodTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_liveCallCheckBox = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.m_timer = new System.Windows.Forms.Timer(this.components);
			this.m_headerLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// m_pingButton
			// 
			this.m_pingButton.Location = new System.Drawing.Point(170, 239);
			this.m_pingButton.Name = "m_pingButton";
			this.m_pingButton.Size = new System.Drawing.Size(152, 23);
			this.m_pingButton.TabIndex = 9;
			this.m_pingButton.Text = "Ping";
			this.m_pingButton.UseVisualStyleBackColor = true;
			this.m_pingButton.Click += new System.EventHandler(this.OnPing);
			// 
			// m_communicationsStatusTextBox
			// 
			this.m_communicationsStatusTextBox.Location = new System.Drawing.Point(170, 213);
			this.m_communicationsStatusTextBox.Name = "m_communicationsStatusTextBox";
			this.m_communicationsStatusTextBox.ReadOnly = true;
			this.m_communicationsStatusTextBox.Size = new System.Drawing.Size(152, 20);
			this.m_communicationsStatusTextBox.TabIndex = 8;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(49, 216);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(115, 13);
			this.label5.TabIndex = 7;
			this.label5.Text = "Communication Status:";
			// 
			// m_remoteServerStatusTextBox
			// 
			this.m_remoteServerStatusTextBox.Location = new System.Drawing.Point(170, 187);
			this.m_remoteServerStatusTextBox.Name = "m_remoteServerStatusTextBox";
			this.m_remoteServerStatusTextBox.ReadOnly = true;
			this.m_remoteServerStatusTextBox.Size = new System.Drawing.Size(152, 20);
			this.m_remoteServerStatusTextBox.TabIndex = 6;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(40, 190);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(124, 13);
			this.label4.TabIndex = 5;
			this.label4.Text = "Remote Services Status:";
			// 
			// m_simulateServerBusyCheckBox
			// 
			this.m_simulateServerBusyCheckBox.AutoSize = true;
			this.m_simulateServerBusyCheckBox.Location = new System.Drawing.Point(38, 102);
			this.m_simulateServerBusyCheckBox.Name = "m_simulateServerBusyCheckBox";
			this.m_simulateServerBusyCheckBox.Size = new System.Drawing.Size(126, 17);
			this.m_simulateServerBusyCheckBox.TabIndex = 2;
			this.m_simulateServerBusyCheckBox.Text = "Simulate Server Busy";
			this.m_simulateServerBusyCheckBox.UseVisualStyleBackColor = true;
			this.m_simulateServerBusyCheckBox.CheckedChanged += new System.EventHandler(this.OnSimulateServerBusyCheckChanged);
			// 
			// m_simulateCommunicationsFailureCheckBox
			// 
			this.m_simulateCommunicationsFailureCheckBox.AutoSize = true;
			this.m_simulateCommunicationsFailureCheckBox.Location = new System.Drawing.Point(38, 79);
			this.m_simulateCommunicationsFailureCheckBox.Name = "m_simulateCommunicationsFailureCheckBox";
			this.m_simulateCommunicationsFailureCheckBox.Size = new System.Drawing.Size(180, 17);
			this.m_simulateCommunicationsFailureCheckBox.TabIndex = 1;
			this.m_simulateCommunicationsFailureCheckBox.Text = "Simulate Communications Failure";
			this.m_simulateCommunicationsFailureCheckBox.UseVisualStyleBackColor = true;
			this.m_simulateCommunicationsFailureCheckBox.CheckedChanged += new System.EventHandler(this.OnSimulateCommunicationsFailureChecked);
			// 
			// m_recipientsTextBox
			// 
			this.m_recipientsTextBox.Location = new System.Drawing.Point(170, 324);
			this.m_recipientsTextBox.Name = "m_recipientsTextBox";
			this.m_recipientsTextBox.Size = new System.Drawing.Size(342, 20);
			this.m_recipientsTextBox.TabIndex = 15;
			this.m_recipientsTextBox.Leave += new System.EventHandler(this.OnLeaveRecipients);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(104, 327);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(60, 13);
			this.label3.TabIndex = 14;
			this.label3.Text = "Recipients:";
			// 
			// m_smtpServerTextBox
			// 
			this.m_smtpServerTextBox.Location = new System.Drawing.Point(170, 298);
			this.m_smtpServerTextBox.Name = "m_smtpServerTextBox";
			this.m_smtpServerTextBox.Size = new System.Drawing.Size(342, 20);
			this.m_smtpServerTextBox.TabIndex = 13;
			this.m_smtpServerTextBox.Leave += new System.EventHandler(this.OnLeaveSmtpServer);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(90, 301);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(74, 13);
			this.label2.TabIndex = 12;
			this.label2.Text = "SMTP Server:";
			// 
			// m_pingPeriodTextBox
			// 
			this.m_pingPeriodTextBox.Location = new System.Drawing.Point(170, 161);
			this.m_pingPeriodTextBox.Name = "m_pingPeriodTextBox";
			this.m_pingPeriodTextBox.Size = new System.Drawing.Size(152, 20);
			this.m_pingPeriodTextBox.TabIndex = 4;
			this.m_pingPeriodTextBox.Leave += new System.EventHandler(this.OnLeavePingPeriodTextBox);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(35, 164);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(129, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Ping Period (milliseconds):";
			// 
			// m_liveCallCheckBox
			// 
			this.m_liveCallCheckBox.AutoSize = true;
			this.m_liveCallCheckBox.Location = new System.Drawing.Point(38, 56);
			this.m_liveCallCheckBox.Name = "m_liveCallCheckBox";
			this.m_liveCallCheckBox.Size = new System.Drawing.Size(66, 17);
			this.m_liveCallCheckBox.TabIndex = 0;
			this.m_liveCallCheckBox.Text = "Live Call";
			this.m_liveCallCheckBox.UseVisualStyleBackColor = true;
			this.m_liveCallCheckBox.CheckedChanged += new System.EventHandler(this.OnLiveCallCheckChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(38, 279);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(495, 3);
			this.groupBox1.TabIndex = 10;
			this.groupBox1.TabStop = false;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(50, 275);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(122, 13);
			this.label6.TabIndex = 11;
			this.label6.Text = "Local Test Configuration";
			// 
			// m_errorProvider
			// 
			this.m_errorProvider.ContainerControl = this;
			// 
			// m_timer
			// 
			this.m_timer.Interval = 5000;
			this.m_timer.Tick += new System.EventHandler(this.OnTick);
			// 
			// m_headerLabel
			// 
			this.m_headerLabel.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.m_headerLabel.BackColor = System.Drawing.Color.DarkCyan;
			this.m_headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_headerLabel.ForeColor = System.Drawing.Color.White;
			this.m_headerLabel.Location = new System.Drawing.Point(0, 0);
			this.m_headerLabel.Name = "m_headerLabel";
			this.m_headerLabel.Size = new System.Drawing.Size(542, 38);
			this.m_headerLabel.TabIndex = 39;
			this.m_headerLabel.Text = "  Kiosk Services: Health";
			this.m_headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// HealthServicesPreferencePage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_headerLabel);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.m_pingButton);
			this.Controls.Add(this.m_communicationsStatusTextBox);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.m_remoteServerStatusTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.m_simulateServerBusyCheckBox);
			this.Controls.Add(this.m_simulateCommunicationsFailureCheckBox);
			this.Controls.Add(this.m_recipientsTextBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.m_smtpServerTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.m_pingPeriodTextBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.m_liveCallCheckBox);
			this.Name = "HealthServicesPreferencePage";
			this.Size = new System.Drawing.Size(542, 506);
			((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
