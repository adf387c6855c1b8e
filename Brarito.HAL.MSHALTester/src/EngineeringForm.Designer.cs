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
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.m_outputBox = new System.Windows.Forms.ListBox();
            this.button3 = new System.Windows.Forms.Button();
            this.m_exitButton = new System.Windows.Forms.Button();
            this.m_clearOutputButton = new System.Windows.Forms.Button();
            this.configurationPanel1 = new Brarito.HAL.Common.GUI.Functions.ConfigurationPanel();
            this.Configuration = new System.Windows.Forms.GroupBox();
            this.Configuration.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(208, 100);
            this.button1.TabIndex = 0;
            this.button1.Text = "Take, Read and Vend Disk";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(12, 134);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(208, 87);
            this.button2.TabIndex = 1;
            this.button2.Text = "Rotation Test";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // m_outputBox
            // 
            this.m_outputBox.FormattingEnabled = true;
            this.m_outputBox.Location = new System.Drawing.Point(399, 12);
            this.m_outputBox.Name = "m_outputBox";
            this.m_outputBox.Size = new System.Drawing.Size(285, 264);
            this.m_outputBox.TabIndex = 2;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(226, 168);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(110, 53);
            this.button3.TabIndex = 3;
            this.button3.Text = "Stop Rotation Test";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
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
            // configurationPanel1
            // 
            this.configurationPanel1.Location = new System.Drawing.Point(6, 19);
            this.configurationPanel1.Name = "configurationPanel1";
            this.configurationPanel1.Size = new System.Drawing.Size(350, 484);
            this.configurationPanel1.TabIndex = 6;
            // 
            // Configuration
            // 
            this.Configuration.Controls.Add(this.configurationPanel1);
            this.Configuration.Location = new System.Drawing.Point(15, 249);
            this.Configuration.Name = "Configuration";
            this.Configuration.Size = new System.Drawing.Size(356, 465);
            this.Configuration.TabIndex = 7;
            this.Configuration.TabStop = false;
            this.Configuration.Text = "groupBox1";
            // 
            // EngineeringForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(728, 826);
            this.Controls.Add(this.Configuration);
            this.Controls.Add(this.m_clearOutputButton);
            this.Controls.Add(this.m_exitButton);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.m_outputBox);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Name = "EngineeringForm";
            this.Text = "EngineeringForm";
            this.Configuration.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.ListBox m_outputBox;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button m_exitButton;
        private System.Windows.Forms.Button m_clearOutputButton;
        private Common.GUI.Functions.ConfigurationPanel configurationPanel1;
        private System.Windows.Forms.GroupBox Configuration;
    }
}
