// Stand-in for the HAL's Brarito.HAL.Common.GUI.Functions library: the engineering tools' panel, button aspects and number pad.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brarito.HAL.Common.GUI.Functions
{
    /// <summary>The panel an engineering form shows its configuration in.</summary>
    public class ConfigurationPanel : UserControl
    {
    }

    /// <summary>Makes a button look busy while its work runs.</summary>
    public class ButtonAspectsManager
    {
        /// <summary>Disables the clicked control and shows the wait cursor until the aspect is disposed.</summary>
        public IDisposable MakeAspect(object sender)
        {
            return new Aspect(sender as Control);
        }

        private sealed class Aspect : IDisposable
        {
            private readonly Control m_control;
            private readonly Cursor m_cursor = Cursor.Current;

            public Aspect(Control control)
            {
                m_control = control;
                Cursor.Current = Cursors.WaitCursor;
                if (m_control != null) m_control.Enabled = false;
            }

            public void Dispose()
            {
                if (m_control != null) m_control.Enabled = true;
                Cursor.Current = m_cursor;
            }
        }
    }

    /// <summary>A touch number pad: digit keys, Clear, OK and Cancel.</summary>
    public class NumberPad : Form
    {
        private readonly TextBox m_display = new TextBox { ReadOnly = true, Location = new Point(10, 10), Size = new Size(190, 30), TextAlign = HorizontalAlignment.Right };

        public NumberPad()
        {
            Text = "Number";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(210, 300);
            Controls.Add(m_display);
            string[] keys = { "7", "8", "9", "4", "5", "6", "1", "2", "3", "Clear", "0", "OK" };
            for (int i = 0; i < keys.Length; i++)
            {
                var key = new Button { Text = keys[i], Name = "key" + keys[i], Location = new Point(10 + i % 3 * 65, 45 + i / 3 * 55), Size = new Size(60, 50) };
                key.Click += OnKey;
                Controls.Add(key);
            }
            var cancel = new Button { Text = "Cancel", Name = "keyCancel", DialogResult = DialogResult.Cancel, Location = new Point(10, 265), Size = new Size(190, 28) };
            Controls.Add(cancel);
            CancelButton = cancel;
        }

        /// <summary>The number typed, 0 when none.</summary>
        public int Number
        {
            get
            {
                int n;
                return int.TryParse(m_display.Text, out n) ? n : 0;
            }
        }

        private void OnKey(object sender, EventArgs e)
        {
            var key = ((Button)sender).Text;
            if (key == "OK")
                DialogResult = DialogResult.OK;
            else if (key == "Clear")
                m_display.Text = string.Empty;
            else if (m_display.Text.Length < 9)
                m_display.Text += key;
        }
    }
}
