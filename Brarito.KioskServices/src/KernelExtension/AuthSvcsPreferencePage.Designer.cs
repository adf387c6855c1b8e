namespace Brarito.KioskServices.KernelExtension
{
    partial class AuthSvcsPreferencePage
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
            this.m_enableLocalAccountCachingCheckBox = new System.Windows.Forms.CheckBox();
            this.m_removeButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.m_responseTypeComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_usersListView = new System.Windows.Forms.ListView();
            this.m_userNameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.m_responseTypeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.m_addButton = new System.Windows.Forms.Button();
            this.m_userNameTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_simulateServerBusyCheckBox = new System.Windows.Forms.CheckBox();
            this.m_simulateCommunicationsFailureCheckBox = new System.Windows.Forms.CheckBox();
            this.m_liveCallCheckBox = new System.Windows.Forms.CheckBox();
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_headerLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_enableLocalAccountCachingCheckBox
            // 
            this.m_enableLocalAccountCachingCheckBox.AutoSize = true;
            this.m_enableLocalAccountCachingCheckBox.Location = new System.Drawing.Point(18, 78);
            this.m_enableLocalAccountCachingCheckBox.Name = "m_enableLocalAccountCachingCheckBox";
            this.m_enableLocalAccountCachingCheckBox.Size = new System.Drawing.Size(167, 17);
            this.m_enableLocalAccountCachingCheckBox.TabIndex = 35;
            this.m_enableLocalAccountCachingCheckBox.Text = "Enable local account caching";
            this.m_enableLocalAccountCachingCheckBox.UseVisualStyleBackColor = true;
            this.m_enableLocalAccountCachingCheckBox.CheckedChanged += new System.EventHandler(this.OnEnableLocalAccountCachingCheckChanged);
            // 
            // m_removeButton
            // 
            this.m_removeButton.Enabled = false;
            this.m_removeButton.Location = new System.Drawing.Point(18, 471);
            this.m_removeButton.Name = "m_removeButton";
            this.m_removeButton.Size = new System.Drawing.Size(75, 23);
            this.m_removeButton.TabIndex = 34;
            this.m_removeButton.Text = "Remove";
            this.m_removeButton.UseVisualStyleBackColor = true;
            this.m_removeButton.Click += new System.EventHandler(this.OnRemove);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 230);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(37, 13);
            this.label3.TabIndex = 33;
            this.label3.Text = "Users:";
            // 
            // m_responseTypeComboBox
            // 
            this.m_responseTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_responseTypeComboBox.FormattingEnabled = true;
            this.m_responseTypeComboBox.Location = new System.Drawing.Point(113, 202);
            this.m_responseTypeComboBox.Name = "m_responseTypeComboBox";
            this.m_responseTypeComboBox.Size = new System.Drawing.Size(284, 21);
            this.m_responseTypeComboBox.TabIndex = 32;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 205);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 13);
            this.label2.TabIndex = 31;
            this.label2.Text = "Response Type:";
            // 
            // m_usersListView
            // 
            this.m_usersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_userNameColumnHeader,
            this.m_responseTypeColumnHeader});
            this.m_usersListView.FullRowSelect = true;
            this.m_usersListView.Location = new System.Drawing.Point(18, 246);
            this.m_usersListView.Name = "m_usersListView";
            this.m_usersListView.Size = new System.Drawing.Size(506, 219);
            this.m_usersListView.TabIndex = 30;
            this.m_usersListView.UseCompatibleStateImageBehavior = false;
            this.m_usersListView.View = System.Windows.Forms.View.Details;
            this.m_usersListView.SelectedIndexChanged += new System.EventHandler(this.OnSelectedUserChanged);
            // 
            // m_userNameColumnHeader
            // 
            this.m_userNameColumnHeader.Text = "User Name";
            this.m_userNameColumnHeader.Width = 150;
            // 
            // m_responseTypeColumnHeader
            // 
            this.m_responseTypeColumnHeader.Text = "Response Type";
            this.m_responseTypeColumnHeader.Width = 200;
            // 
            // m_addButton
            // 
            this.m_addButton.Location = new System.Drawing.Point(403, 200);
            this.m_addButton.Name = "m_addButton";
            this.m_addButton.Size = new System.Drawing.Size(75, 23);
            this.m_addButton.TabIndex = 29;
            this.m_addButton.Text = "Add";
            this.m_addButton.UseVisualStyleBackColor = true;
            this.m_addButton.Click += new System.EventHandler(this.OnAdd);
            // 
            // m_userNameTextBox
            // 
            this.m_userNameTextBox.Location = new System.Drawing.Point(113, 176);
            this.m_userNameTextBox.Name = "m_userNameTextBox";
            this.m_userNameTextBox.Size = new System.Drawing.Size(284, 20);
            this.m_userNameTextBox.TabIndex = 28;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(44, 179);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 27;
            this.label1.Text = "User Name:";
            // 
            // m_simulateServerBusyCheckBox
            // 
            this.m_simulateServerBusyCheckBox.AutoSize = true;
            this.m_simulateServerBusyCheckBox.Location = new System.Drawing.Point(18, 124);
            this.m_simulateServerBusyCheckBox.Name = "m_simulateServerBusyCheckBox";
            this.m_simulateServerBusyCheckBox.Size = new System.Drawing.Size(126, 17);
            this.m_simulateServerBusyCheckBox.TabIndex = 26;
            this.m_simulateServerBusyCheckBox.Text = "Simulate Server Busy";
            this.m_simulateServerBusyCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateServerBusyCheckBox.CheckedChanged += new System.EventHandler(this.OnSimulateServerBusyCheckChanged);
            // 
            // m_simulateCommunicationsFailureCheckBox
            // 
            this.m_simulateCommunicationsFailureCheckBox.AutoSize = true;
            this.m_simulateCommunicationsFailureCheckBox.Location = new System.Drawing.Point(18, 101);
            this.m_simulateCommunicationsFailureCheckBox.Name = "m_simulateCommunicationsFailureCheckBox";
            this.m_simulateCommunicationsFailureCheckBox.Size = new System.Drawing.Size(180, 17);
            this.m_simulateCommunicationsFailureCheckBox.TabIndex = 25;
            this.m_simulateCommunicationsFailureCheckBox.Text = "Simulate Communications Failure";
            this.m_simulateCommunicationsFailureCheckBox.UseVisualStyleBackColor = true;
            this.m_simulateCommunicationsFailureCheckBox.CheckedChanged += new System.EventHandler(this.OnSimulateCommunicationsFailureCheckChanged);
            // 
            // m_liveCallCheckBox
            // 
            this.m_liveCallCheckBox.AutoSize = true;
            this.m_liveCallCheckBox.Location = new System.Drawing.Point(18, 55);
            this.m_liveCallCheckBox.Name = "m_liveCallCheckBox";
            this.m_liveCallCheckBox.Size = new System.Drawing.Size(66, 17);
            this.m_liveCallCheckBox.TabIndex = 24;
            this.m_liveCallCheckBox.Text = "Live Call";
            this.m_liveCallCheckBox.UseVisualStyleBackColor = true;
            this.m_liveCallCheckBox.CheckedChanged += new System.EventHandler(this.OnLiveCallCheckChanged);
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // m_headerLabel
            // 
            this.m_headerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
            this.m_headerLabel.BackColor = System.Drawing.Color.DarkCyan;
            this.m_headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_headerLabel.ForeColor = System.Drawing.Color.White;
            this.m_headerLabel.Location = new System.Drawing.Point(0, 0);
            this.m_headerLabel.Name = "m_headerLabel";
            this.m_headerLabel.Size = new System.Drawing.Size(542, 38);
            this.m_headerLabel.TabIndex = 36;
            this.m_headerLabel.Text = "  Kiosk Services: User Authentication";
            this.m_headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AuthSvcsPreferencePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_headerLabel);
            this.Controls.Add(this.m_enableLocalAccountCachingCheckBox);
            this.Controls.Add(this.m_removeButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_responseTypeComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_usersListView);
            this.Controls.Add(this.m_addButton);
            this.Controls.Add(this.m_userNameTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_simulateServerBusyCheckBox);
            this.Controls.Add(this.m_simulateCommunicationsFailureCheckBox);
            this.Controls.Add(this.m_liveCallCheckBox);
            this.Name = "AuthSvcsPreferencePage";
            this.Size = new System.Drawing.Size(542, 506);
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox m_enableLocalAccountCachingCheckBox;
        private System.Windows.Forms.Button m_removeButton;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox m_responseTypeComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListView m_usersListView;
        private System.Windows.Forms.ColumnHeader m_userNameColumnHeader;
        private System.Windows.Forms.ColumnHeader m_responseTypeColumnHeader;
        private System.Windows.Forms.Button m_addButton;
        private System.Windows.Forms.TextBox m_userNameTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox m_simulateServerBusyCheckBox;
        private System.Windows.Forms.CheckBox m_simulateCommunicationsFailureCheckBox;
        private System.Windows.Forms.CheckBox m_liveCallCheckBox;
        private System.Windows.Forms.ErrorProvider m_errorProvider;
        private System.Windows.Forms.Label m_headerLabel;
    }
}
