namespace Brarito.HAL.MSHALTester
{
    partial class EngineeringForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.m_takeReadVendButton = new System.Windows.Forms.Button();
            this.m_rotationTestButton = new System.Windows.Forms.Button();
            this.m_outputBox = new System.Windows.Forms.ListBox();
            this.m_stopRotationButton = new System.Windows.Forms.Button();
            this.m_exitButton = new System.Windows.Forms.Button();
            this.m_clearOutputButton = new System.Windows.Forms.Button();
            this.m_configurationPanel = new Brarito.HAL.Common.GUI.Functions.ConfigurationPanel();
            this.m_configurationGroupBox = new System.Windows.Forms.GroupBox();
            this.m_configurationGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_takeReadVendButton
            // 
            this.m_takeReadVendButton.Location = new System.Drawing.Point(12, 12);
            this.m_takeReadVendButton.Name = "m_takeReadVendButton";
            this.m_takeReadVendButton.Size = new System.Drawing.Size(208, 100);
            this.m_takeReadVendButton.TabIndex = 0;
            this.m_takeReadVendButton.Text = "Take, Read and Vend Disk";
            this.m_takeReadVendButton.UseVisualStyleBackColor = true;
            this.m_takeReadVendButton.Click += new System.EventHandler(this.m_takeReadVendButton_Click);
            // 
            // m_rotationTestButton
            // 
            this.m_rotationTestButton.Location = new System.Drawing.Point(12, 134);
            this.m_rotationTestButton.Name = "m_rotationTestButton";
            this.m_rotationTestButton.Size = new System.Drawing.Size(208, 87);
            this.m_rotationTestButton.TabIndex = 1;
            this.m_rotationTestButton.Text = "Rotation Test";
            this.m_rotationTestButton.UseVisualStyleBackColor = true;
            this.m_rotationTestButton.Click += new System.EventHandler(this.m_rotationTestButton_Click);
            // 
            // m_outputBox
            // 
            this.m_outputBox.FormattingEnabled = true;
            this.m_outputBox.Location = new System.Drawing.Point(399, 12);
            this.m_outputBox.Name = "m_outputBox";
            this.m_outputBox.Size = new System.Drawing.Size(285, 264);
            this.m_outputBox.TabIndex = 2;
            // 
            // m_stopRotationButton
            // 
            this.m_stopRotationButton.Location = new System.Drawing.Point(226, 168);
            this.m_stopRotationButton.Name = "m_stopRotationButton";
            this.m_stopRotationButton.Size = new System.Drawing.Size(110, 53);
            this.m_stopRotationButton.TabIndex = 3;
            this.m_stopRotationButton.Text = "Stop Rotation Test";
            this.m_stopRotationButton.UseVisualStyleBackColor = true;
            this.m_stopRotationButton.Click += new System.EventHandler(this.m_stopRotationButton_Click);
            // 
            // m_exitButton
            // 
            this.m_exitButton.BackColor = System.Drawing.Color.Pink;
            this.m_exitButton.Location = new System.Drawing.Point(586, 282);
            this.m_exitButton.Name = "m_exitButton";
            this.m_exitButton.Size = new System.Drawing.Size(98, 59);
            this.m_exitButton.TabIndex = 4;
            this.m_exitButton.Text = "Exit";
            this.m_exitButton.UseVisualStyleBackColor = false;
            this.m_exitButton.Click += new System.EventHandler(this.m_exitButton_Click);
            // 
            // m_clearOutputButton
            // 
            this.m_clearOutputButton.Location = new System.Drawing.Point(399, 282);
            this.m_clearOutputButton.Name = "m_clearOutputButton";
            this.m_clearOutputButton.Size = new System.Drawing.Size(115, 59);
            this.m_clearOutputButton.TabIndex = 5;
            this.m_clearOutputButton.Text = "Clear Output";
            this.m_clearOutputButton.UseVisualStyleBackColor = true;
            this.m_clearOutputButton.Click += new System.EventHandler(this.m_clearOutputButton_Click);
            // 
            // m_configurationPanel
            // 
            this.m_configurationPanel.Location = new System.Drawing.Point(6, 19);
            this.m_configurationPanel.Name = "m_configurationPanel";
            this.m_configurationPanel.Size = new System.Drawing.Size(350, 484);
            this.m_configurationPanel.TabIndex = 6;
            // 
            // m_configurationGroupBox
            // 
            this.m_configurationGroupBox.Controls.Add(this.m_configurationPanel);
            this.m_configurationGroupBox.Location = new System.Drawing.Point(15, 249);
            this.m_configurationGroupBox.Name = "m_configurationGroupBox";
            this.m_configurationGroupBox.Size = new System.Drawing.Size(356, 465);
            this.m_configurationGroupBox.TabIndex = 7;
            this.m_configurationGroupBox.TabStop = false;
            this.m_configurationGroupBox.Text = "groupBox1";
            // 
            // EngineeringForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(728, 826);
            this.Controls.Add(this.m_configurationGroupBox);
            this.Controls.Add(this.m_clearOutputButton);
            this.Controls.Add(this.m_exitButton);
            this.Controls.Add(this.m_stopRotationButton);
            this.Controls.Add(this.m_outputBox);
            this.Controls.Add(this.m_rotationTestButton);
            this.Controls.Add(this.m_takeReadVendButton);
            this.Name = "EngineeringForm";
            this.Text = "EngineeringForm";
            this.m_configurationGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button m_takeReadVendButton;
        private System.Windows.Forms.Button m_rotationTestButton;
        private System.Windows.Forms.ListBox m_outputBox;
        private System.Windows.Forms.Button m_stopRotationButton;
        private System.Windows.Forms.Button m_exitButton;
        private System.Windows.Forms.Button m_clearOutputButton;
        private Common.GUI.Functions.ConfigurationPanel m_configurationPanel;
        private System.Windows.Forms.GroupBox m_configurationGroupBox;
    }
}
