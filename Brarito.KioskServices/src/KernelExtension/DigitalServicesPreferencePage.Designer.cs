namespace Brarito.KioskServices.KernelExtension
{
  partial class DigitalServicesPreferencePage
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // components holds m_errorProvider, which was created with it as its container, so disposing
      // components also disposes the error provider.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.m_liveCallCheckBox = new System.Windows.Forms.CheckBox();
      this.m_simulateCommunicationsFailureCheckBox = new System.Windows.Forms.CheckBox();
      this.m_simulateServerBusyCheckBox = new System.Windows.Forms.CheckBox();
      this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.m_digitalResponseTypeComboBox = new System.Windows.Forms.ComboBox();
      this.m_digitalResponseTypeLabel = new System.Windows.Forms.Label();
      this.m_totalCreditsLabel = new System.Windows.Forms.Label();
      this.m_totalCreditsTextBox = new System.Windows.Forms.TextBox();
      this.m_hasProfileCheckBox = new System.Windows.Forms.CheckBox();
      this.m_headerLabel = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.m_emailAddressTextBox = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.m_cpLastNameTextBox = new System.Windows.Forms.TextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.m_cpFirstNameTextBox = new System.Windows.Forms.TextBox();
      this.m_hasCustomerProfileCheckBox = new System.Windows.Forms.CheckBox();
      this.m_isEligibleCheckBox = new System.Windows.Forms.CheckBox();
      this.m_canCreateProfileCheckBox = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // m_liveCallCheckBox
      // 
      this.m_liveCallCheckBox.AutoSize = true;
      this.m_liveCallCheckBox.Location = new System.Drawing.Point(33, 62);
      this.m_liveCallCheckBox.Name = "m_liveCallCheckBox";
      this.m_liveCallCheckBox.Size = new System.Drawing.Size(66, 17);
      this.m_liveCallCheckBox.TabIndex = 6;
      this.m_liveCallCheckBox.Text = "Live Call";
      this.m_liveCallCheckBox.UseVisualStyleBackColor = true;
      this.m_liveCallCheckBox.CheckedChanged += new System.EventHandler(this.m_liveCallCheckBox_CheckedChanged);
      // 
      // m_simulateCommunicationsFailureCheckBox
      // 
      this.m_simulateCommunicationsFailureCheckBox.AutoSize = true;
      this.m_simulateCommunicationsFailureCheckBox.Location = new System.Drawing.Point(33, 85);
      this.m_simulateCommunicationsFailureCheckBox.Name = "m_simulateCommunicationsFailureCheckBox";
      this.m_simulateCommunicationsFailureCheckBox.Size = new System.Drawing.Size(180, 17);
      this.m_simulateCommunicationsFailureCheckBox.TabIndex = 9;
      this.m_simulateCommunicationsFailureCheckBox.Text = "Simulate Communications Failure";
      this.m_simulateCommunicationsFailureCheckBox.UseVisualStyleBackColor = true;
      this.m_simulateCommunicationsFailureCheckBox.CheckedChanged += new System.EventHandler(this.m_simulateCommunicationsFailureCheckBox_CheckedChanged);
      // 
      // m_simulateServerBusyCheckBox
      // 
      this.m_simulateServerBusyCheckBox.AutoSize = true;
      this.m_simulateServerBusyCheckBox.Location = new System.Drawing.Point(33, 108);
      this.m_simulateServerBusyCheckBox.Name = "m_simulateServerBusyCheckBox";
      this.m_simulateServerBusyCheckBox.Size = new System.Drawing.Size(126, 17);
      this.m_simulateServerBusyCheckBox.TabIndex = 10;
      this.m_simulateServerBusyCheckBox.Text = "Simulate Server Busy";
      this.m_simulateServerBusyCheckBox.UseVisualStyleBackColor = true;
      this.m_simulateServerBusyCheckBox.CheckedChanged += new System.EventHandler(this.m_simulateServerBusyCheckBox_CheckedChanged);
      // 
      // m_errorProvider
      // 
      this.m_errorProvider.ContainerControl = this;
      // 
      // m_digitalResponseTypeComboBox
      // 
      this.m_digitalResponseTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.m_digitalResponseTypeComboBox.FormattingEnabled = true;
      this.m_digitalResponseTypeComboBox.Location = new System.Drawing.Point(169, 144);
      this.m_digitalResponseTypeComboBox.Name = "m_digitalResponseTypeComboBox";
      this.m_digitalResponseTypeComboBox.Size = new System.Drawing.Size(279, 21);
      this.m_digitalResponseTypeComboBox.TabIndex = 13;
      this.m_digitalResponseTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.m_digitalResponseTypeComboBox_SelectedIndexChanged);
      // 
      // m_digitalResponseTypeLabel
      // 
      this.m_digitalResponseTypeLabel.AutoSize = true;
      this.m_digitalResponseTypeLabel.Location = new System.Drawing.Point(31, 147);
      this.m_digitalResponseTypeLabel.Name = "m_digitalResponseTypeLabel";
      this.m_digitalResponseTypeLabel.Size = new System.Drawing.Size(120, 13);
      this.m_digitalResponseTypeLabel.TabIndex = 14;
      this.m_digitalResponseTypeLabel.Text = "Credits Response Type:";
      // 
      // m_totalCreditsLabel
      // 
      this.m_totalCreditsLabel.AutoSize = true;
      this.m_totalCreditsLabel.Location = new System.Drawing.Point(166, 213);
      this.m_totalCreditsLabel.Name = "m_totalCreditsLabel";
      this.m_totalCreditsLabel.Size = new System.Drawing.Size(115, 13);
      this.m_totalCreditsLabel.TabIndex = 15;
      this.m_totalCreditsLabel.Text = "Total Credits Available:";
      // 
      // m_totalCreditsTextBox
      // 
      this.m_totalCreditsTextBox.Location = new System.Drawing.Point(287, 210);
      this.m_totalCreditsTextBox.Name = "m_totalCreditsTextBox";
      this.m_totalCreditsTextBox.Size = new System.Drawing.Size(32, 20);
      this.m_totalCreditsTextBox.TabIndex = 16;
      this.m_totalCreditsTextBox.Leave += new System.EventHandler(this.m_totalCreditsTextBox_Leave);
      // 
      // m_hasProfileCheckBox
      // 
      this.m_hasProfileCheckBox.AutoSize = true;
      this.m_hasProfileCheckBox.Location = new System.Drawing.Point(169, 184);
      this.m_hasProfileCheckBox.Name = "m_hasProfileCheckBox";
      this.m_hasProfileCheckBox.Size = new System.Drawing.Size(77, 17);
      this.m_hasProfileCheckBox.TabIndex = 18;
      this.m_hasProfileCheckBox.Text = "Has Profile";
      this.m_hasProfileCheckBox.UseVisualStyleBackColor = true;
      this.m_hasProfileCheckBox.CheckedChanged += new System.EventHandler(this.m_hasProfileCheckBox_CheckedChanged);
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
      this.m_headerLabel.TabIndex = 37;
      this.m_headerLabel.Text = "  Kiosk Services: Credit System";
      this.m_headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(53, 345);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(73, 13);
      this.label5.TabIndex = 60;
      this.label5.Text = "Email Address";
      // 
      // m_emailAddressTextBox
      // 
      this.m_emailAddressTextBox.Location = new System.Drawing.Point(172, 342);
      this.m_emailAddressTextBox.Name = "m_emailAddressTextBox";
      this.m_emailAddressTextBox.Size = new System.Drawing.Size(317, 20);
      this.m_emailAddressTextBox.TabIndex = 59;
      this.m_emailAddressTextBox.Leave += new System.EventHandler(this.EmailAddressTextBox_Leave);
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(53, 322);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(75, 13);
      this.label4.TabIndex = 58;
      this.label4.Text = "CP Last Name";
      // 
      // m_cpLastNameTextBox
      // 
      this.m_cpLastNameTextBox.Location = new System.Drawing.Point(172, 319);
      this.m_cpLastNameTextBox.Name = "m_cpLastNameTextBox";
      this.m_cpLastNameTextBox.Size = new System.Drawing.Size(317, 20);
      this.m_cpLastNameTextBox.TabIndex = 57;
      this.m_cpLastNameTextBox.Leave += new System.EventHandler(this.CPLastNameTextBox_Leave);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(53, 299);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(74, 13);
      this.label3.TabIndex = 56;
      this.label3.Text = "CP First Name";
      // 
      // m_cpFirstNameTextBox
      // 
      this.m_cpFirstNameTextBox.Location = new System.Drawing.Point(172, 296);
      this.m_cpFirstNameTextBox.Name = "m_cpFirstNameTextBox";
      this.m_cpFirstNameTextBox.Size = new System.Drawing.Size(317, 20);
      this.m_cpFirstNameTextBox.TabIndex = 55;
      this.m_cpFirstNameTextBox.Leave += new System.EventHandler(this.CPFirstNameTextBox_Leave);
      // 
      // m_hasCustomerProfileCheckBox
      // 
      this.m_hasCustomerProfileCheckBox.AutoSize = true;
      this.m_hasCustomerProfileCheckBox.Location = new System.Drawing.Point(33, 274);
      this.m_hasCustomerProfileCheckBox.Name = "m_hasCustomerProfileCheckBox";
      this.m_hasCustomerProfileCheckBox.Size = new System.Drawing.Size(124, 17);
      this.m_hasCustomerProfileCheckBox.TabIndex = 54;
      this.m_hasCustomerProfileCheckBox.Text = "Has Customer Profile";
      this.m_hasCustomerProfileCheckBox.UseVisualStyleBackColor = true;
      this.m_hasCustomerProfileCheckBox.CheckedChanged += new System.EventHandler(this.OnHasCustomerProfileCheckChanged);
      // 
      // m_isEligibleCheckBox
      // 
      this.m_isEligibleCheckBox.AutoSize = true;
      this.m_isEligibleCheckBox.Location = new System.Drawing.Point(56, 368);
      this.m_isEligibleCheckBox.Name = "m_isEligibleCheckBox";
      this.m_isEligibleCheckBox.Size = new System.Drawing.Size(117, 17);
      this.m_isEligibleCheckBox.TabIndex = 61;
      this.m_isEligibleCheckBox.Text = "Is Eligible Free Trial";
      this.m_isEligibleCheckBox.UseVisualStyleBackColor = true;
      this.m_isEligibleCheckBox.CheckedChanged += new System.EventHandler(this.OnIsEligibleCheckChanged);
      // 
      // m_canCreateProfileCheckBox
      // 
      this.m_canCreateProfileCheckBox.AutoSize = true;
      this.m_canCreateProfileCheckBox.Location = new System.Drawing.Point(33, 425);
      this.m_canCreateProfileCheckBox.Name = "m_canCreateProfileCheckBox";
      this.m_canCreateProfileCheckBox.Size = new System.Drawing.Size(111, 17);
      this.m_canCreateProfileCheckBox.TabIndex = 62;
      this.m_canCreateProfileCheckBox.Text = "Can Create Profile";
      this.m_canCreateProfileCheckBox.UseVisualStyleBackColor = true;
      this.m_canCreateProfileCheckBox.CheckedChanged += new System.EventHandler(this.OnCanCreateProfileCheckChanged);
      // 
      // DigitalServicesPreferencePage
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.m_canCreateProfileCheckBox);
      this.Controls.Add(this.m_isEligibleCheckBox);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.m_emailAddressTextBox);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.m_cpLastNameTextBox);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.m_cpFirstNameTextBox);
      this.Controls.Add(this.m_hasCustomerProfileCheckBox);
      this.Controls.Add(this.m_headerLabel);
      this.Controls.Add(this.m_hasProfileCheckBox);
      this.Controls.Add(this.m_totalCreditsTextBox);
      this.Controls.Add(this.m_totalCreditsLabel);
      this.Controls.Add(this.m_digitalResponseTypeLabel);
      this.Controls.Add(this.m_digitalResponseTypeComboBox);
      this.Controls.Add(this.m_simulateServerBusyCheckBox);
      this.Controls.Add(this.m_simulateCommunicationsFailureCheckBox);
      this.Controls.Add(this.m_liveCallCheckBox);
      this.Name = "DigitalServicesPreferencePage";
      this.Size = new System.Drawing.Size(542, 506);
      ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.CheckBox m_liveCallCheckBox;
    private System.Windows.Forms.CheckBox m_simulateCommunicationsFailureCheckBox;
    private System.Windows.Forms.CheckBox m_simulateServerBusyCheckBox;
    /// <summary>
    /// Shows an error icon beside m_totalCreditsTextBox when the credit count typed there is
    /// rejected.
    /// </summary>
    private System.Windows.Forms.ErrorProvider m_errorProvider;
    private System.Windows.Forms.ComboBox m_digitalResponseTypeComboBox;
    private System.Windows.Forms.Label m_digitalResponseTypeLabel;
    private System.Windows.Forms.Label m_totalCreditsLabel;
    private System.Windows.Forms.TextBox m_totalCreditsTextBox;
    private System.Windows.Forms.CheckBox m_hasProfileCheckBox;
    private System.Windows.Forms.Label m_headerLabel;
    /// <summary>
    /// label3, label4 and label5 are the captions for the first name, last name and e-mail boxes.
    /// </summary>
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox m_emailAddressTextBox;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TextBox m_cpLastNameTextBox;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox m_cpFirstNameTextBox;
    private System.Windows.Forms.CheckBox m_hasCustomerProfileCheckBox;
    private System.Windows.Forms.CheckBox m_isEligibleCheckBox;
    private System.Windows.Forms.CheckBox m_canCreateProfileCheckBox;
  }
}
