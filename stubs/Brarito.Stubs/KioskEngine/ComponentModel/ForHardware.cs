// Stand-in for the kiosk engine's component model: the error window that hardware services (003) shows.
using System.Drawing;
using System.Windows.Forms;

namespace Brarito.KioskEngine.ComponentModel
{
    /// <summary>Shows a message above a list of errors, with a Close button.</summary>
    public class ErrorForm : Form
    {
        private readonly Label m_messageLabel = new Label { Location = new Point(12, 9), Size = new Size(560, 30) };
        private readonly ListView m_errorListView = new ListView { Location = new Point(12, 42), Size = new Size(560, 280), View = View.Details, FullRowSelect = true };

        public ErrorForm()
        {
            ClientSize = new Size(584, 365);
            m_errorListView.Columns.Add("Code", 70);
            m_errorListView.Columns.Add("Description", 300);
            m_errorListView.Columns.Add("Details", 185);
            var close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(497, 332), Size = new Size(75, 23) };
            close.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { m_messageLabel, m_errorListView, close });
            CancelButton = close;
        }

        public string Message
        {
            get { return m_messageLabel.Text; }
            set { m_messageLabel.Text = value; }
        }

        public ErrorList Errors
        {
            set
            {
                m_errorListView.Items.Clear();
                foreach (var error in value)
                    m_errorListView.Items.Add(new ListViewItem(new[] { error.Code, error.Description, error.Details }));
            }
        }
    }
}
