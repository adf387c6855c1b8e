/*
 * Edits the shared HardwareService.Instance settings for service URL and timeout through two text
 * boxes. LoadValues copies the instance's current Url and Timeout into the boxes. SaveValues
 * validates the text, marks the first bad field with the error provider and returns false, or else
 * writes back only the values that differ and returns true. Neither method reads or writes the
 * Live Call check box.
 */
using System.Windows.Forms;

using Brarito.HardwareServices.Proxy;
using Brarito.KioskEngine.ComponentModel;

namespace Brarito.HardwareServices.KernelExtension
{
    public class GeneralPreferencePage : UserControl, IPreferencePageHost
    {
        private System.ComponentModel.IContainer components;
        private ErrorProvider m_errorProvider;
        private TextBox m_hardwareServiceUrlTextBox;
        private Label label1;
        private CheckBox m_liveCallCheckBox;
        private TextBox m_hardwareServiceTimeoutTextBox;
        private Label label2;
        private Label m_headerLabel;

        /// <summary>
        /// Creates a new instance of the <see cref="GeneralPreferencePage"/> type.
        /// </summary>
        public GeneralPreferencePage()
        {
            InitializeComponent();
        }

        #region IPreferencePageHost Members

        /// <summary>
        /// Saves the values.
        /// </summary>
        /// <param name="preferencePage">The preference page.</param>
        public bool SaveValues(IPreferencePage preferencePage)
        {
            // Both error marks are cleared first, so a message from an earlier failed save does
            // not stay once the field is corrected.
            m_errorProvider.SetError(m_hardwareServiceUrlTextBox, string.Empty);
            m_errorProvider.SetError(m_hardwareServiceTimeoutTextBox, string.Empty);

            // The checks run in order and stop at the first failure, so only one field shows an
            // error at a time: an empty URL with a timeout of "abc" flags only the URL.
            if (string.IsNullOrEmpty(m_hardwareServiceUrlTextBox.Text))
            {
                m_errorProvider.SetError(m_hardwareServiceUrlTextBox, "The Hardware Service URL is a required field.");
                return false;
            }

            if (string.IsNullOrEmpty(m_hardwareServiceTimeoutTextBox.Text))
            {
                m_errorProvider.SetError(m_hardwareServiceTimeoutTextBox, "The Hardware Service Timeout is a required field.");
                return false;
            }

            int serviceTimeout;
            // Any Int32 passes, including zero and negatives; "30" gives 30, while "30s" or
            // "99999999999" fails here.
            if (!int.TryParse(m_hardwareServiceTimeoutTextBox.Text, out serviceTimeout))
            {
                m_errorProvider.SetError(m_hardwareServiceTimeoutTextBox, "The Hardware Service Timeout must be a valid integer value.");
                return false;
            }

            // The shared instance is assigned only when the value differs from what it already
            // holds.
            if (HardwareService.Instance.Url != m_hardwareServiceUrlTextBox.Text)
            {
                HardwareService.Instance.Url = m_hardwareServiceUrlTextBox.Text;
            }

            if (HardwareService.Instance.Timeout != serviceTimeout)
            {
                HardwareService.Instance.Timeout = serviceTimeout;
            }

            return true;
        }

        /// <summary>
        /// Loads the values.
        /// </summary>
        /// <param name="preferencePage">The preference page.</param>
        public void LoadValues(IPreferencePage preferencePage)
        {
            m_hardwareServiceUrlTextBox.Text = HardwareService.Instance.Url;
            // The timeout is shown as plain integer text, which is the form int.TryParse in
            // SaveValues reads back.
            m_hardwareServiceTimeoutTextBox.Text = HardwareService.Instance.Timeout.ToString();
        }

        #endregion

        /// <summary>
        /// Disposing the components container also disposes the error provider, which was created
        /// inside it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_errorProvider = new ErrorProvider(components);
            this.m_liveCallCheckBox = new CheckBox();
            this.label1 = new Label();
            this.m_hardwareServiceUrlTextBox = new TextBox();
            this.label2 = new Label();
            this.m_hardwareServiceTimeoutTextBox = new TextBox();
            this.m_headerLabel = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_headerLabel
            // 
            this.m_headerLabel.Location = new System.Drawing.Point(0, 0);
            this.m_headerLabel.Name = "m_headerLabel";
            this.m_headerLabel.Size = new System.Drawing.Size(542, 38);
            this.m_headerLabel.TabIndex = 6;
            this.m_headerLabel.Text = "  Hardware Service: General";
            this.m_headerLabel.BackColor = System.Drawing.Color.Gold;
            this.m_headerLabel.ForeColor = System.Drawing.Color.Black;
            this.m_headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_headerLabel.Anchor = ((AnchorStyles)((AnchorStyles.Top)));
            this.m_headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // m_liveCallCheckBox
            // 
            this.m_liveCallCheckBox.AutoSize = true;
            this.m_liveCallCheckBox.Location = new System.Drawing.Point(107, 60);
            this.m_liveCallCheckBox.Name = "m_liveCallCheckBox";
            this.m_liveCallCheckBox.Size = new System.Drawing.Size(66, 17);
            this.m_liveCallCheckBox.TabIndex = 0;
            this.m_liveCallCheckBox.Text = "Live Call";
            this.m_liveCallCheckBox.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(30, 86);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Service URL:";
            // 
            // m_hardwareServiceUrlTextBox
            // 
            this.m_hardwareServiceUrlTextBox.Location = new System.Drawing.Point(107, 83);
            this.m_hardwareServiceUrlTextBox.Name = "m_hardwareServiceUrlTextBox";
            this.m_hardwareServiceUrlTextBox.Size = new System.Drawing.Size(399, 20);
            this.m_hardwareServiceUrlTextBox.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 113);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(87, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Service Timeout:";
            // 
            // m_hardwareServiceTimeoutTextBox
            // 
            this.m_hardwareServiceTimeoutTextBox.Location = new System.Drawing.Point(107, 110);
            this.m_hardwareServiceTimeoutTextBox.Name = "m_hardwareServiceTimeoutTextBox";
            this.m_hardwareServiceTimeoutTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_hardwareServiceTimeoutTextBox.TabIndex = 4;
            // 
            // GeneralPreferencePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_headerLabel);
            this.Controls.Add(this.m_hardwareServiceTimeoutTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_hardwareServiceUrlTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_liveCallCheckBox);
            this.Name = "GeneralPreferencePage";
            this.Size = new System.Drawing.Size(542, 506);
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
