using System.Windows.Forms;
namespace Brarito.KioskServices.KernelExtension
{
    partial class MarketingOptinPreferencesPage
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_confirmationStatusComboBox = new System.Windows.Forms.ComboBox();
            this.m_confirmationStatusLabel = new System.Windows.Forms.Label();
            this.m_commFailureCheckBox = new System.Windows.Forms.CheckBox();
            this.m_liveCallCheckBox = new System.Windows.Forms.CheckBox();
            this.m_headerLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_confirmationStatusComboBox
            // 
            this.m_confirmationStatusComboBox.FormattingEnabled = true;
            this.m_confirmationStatusComboBox.Location = new System.Drawing.Point(137, 75);
            this.m_confirmationStatusComboBox.Name = "m_confirmationStatusComboBox";
            this.m_confirmationStatusComboBox.Size = new System.Drawing.Size(262, 21);
            this.m_confirmationStatusComboBox.TabIndex = 0;
            this.m_confirmationStatusComboBox.SelectedIndexChanged += new System.EventHandler(this.OnConfirmationStatusSelectedIndexChanged);
            // 
            // m_confirmationStatusLabel
            // 
            this.m_confirmationStatusLabel.AutoSize = true;
            this.m_confirmationStatusLabel.Location = new System.Drawing.Point(37, 78);
            this.m_confirmationStatusLabel.Name = "m_confirmationStatusLabel";
            this.m_confirmationStatusLabel.Size = new System.Drawing.Size(101, 13);
            this.m_confirmationStatusLabel.TabIndex = 1;
            this.m_confirmationStatusLabel.Text = "Confirmation Status:";
            // 
            // m_commFailureCheckBox
            // 
            this.m_commFailureCheckBox.AutoSize = true;
            this.m_commFailureCheckBox.Location = new System.Drawing.Point(137, 102);
            this.m_commFailureCheckBox.Name = "m_commFailureCheckBox";
            this.m_commFailureCheckBox.Size = new System.Drawing.Size(132, 17);
            this.m_commFailureCheckBox.TabIndex = 2;
            this.m_commFailureCheckBox.Text = "Communication Failure";
            this.m_commFailureCheckBox.UseVisualStyleBackColor = true;
            this.m_commFailureCheckBox.CheckedChanged += new System.EventHandler(this.OnCommFailureCheckChanged);
            // 
            // m_liveCallCheckBox
            // 
            this.m_liveCallCheckBox.AutoSize = true;
            this.m_liveCallCheckBox.Location = new System.Drawing.Point(40, 53);
            this.m_liveCallCheckBox.Name = "m_liveCallCheckBox";
            this.m_liveCallCheckBox.Size = new System.Drawing.Size(66, 17);
            this.m_liveCallCheckBox.TabIndex = 3;
            this.m_liveCallCheckBox.Text = "Live Call";
            this.m_liveCallCheckBox.UseVisualStyleBackColor = true;
            this.m_liveCallCheckBox.CheckedChanged += new System.EventHandler(this.OnLiveCallCheckChanged);
            // 
            // m_headerLabel
            // 
            this.m_headerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top)));
            this.m_headerLabel.BackColor = System.Drawing.Color.DarkCyan;
            this.m_headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_headerLabel.ForeColor = System.Drawing.Color.White;
            this.m_headerLabel.Location = new System.Drawing.Point(0, 0);
            this.m_headerLabel.Name = "m_headerLabel";
            this.m_headerLabel.Size = new System.Drawing.Size(519, 38);
            this.m_headerLabel.TabIndex = 41;
            this.m_headerLabel.Text = "  Kiosk Services: Marketing Optin";
            this.m_headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MarketingOptinPreferencesPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_headerLabel);
            this.Controls.Add(this.m_liveCallCheckBox);
            this.Controls.Add(this.m_commFailureCheckBox);
            this.Controls.Add(this.m_confirmationStatusLabel);
            this.Controls.Add(this.m_confirmationStatusComboBox);
            this.Name = "MarketingOptinPreferencesPage";
            this.Size = new System.Drawing.Size(519, 382);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ComboBox m_confirmationStatusComboBox;
        private Label m_confirmationStatusLabel;
        private CheckBox m_commFailureCheckBox;
        private CheckBox m_liveCallCheckBox;
        private Label m_headerLabel;
    }
}
