/*
 * A modal dialog whose four text boxes back the ScriptName, ScenarioName, RunTime and Code
 * properties directly. A caller sets the properties, shows the form, and reads them back if the
 * result is OK. The form neither checks nor copies the values, so after Cancel the boxes still
 * hold whatever was typed.
 */
using System.Windows.Forms;

namespace Brarito.HardwareServices.KernelExtension
{
    /// <summary>
    /// Edits one mock script: its name, scenario, run time and code. OK keeps the values, Cancel drops them.
    /// </summary>
    public class ScriptEditorForm : Form
    {
        private readonly TextBox m_scriptNameTextBox = new TextBox();
        private readonly TextBox m_scenarioNameTextBox = new TextBox();
        private readonly TextBox m_runTimeTextBox = new TextBox();
        private readonly TextBox m_codeTextBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, AcceptsReturn = true, AcceptsTab = true, WordWrap = false };

        public ScriptEditorForm()
        {
            Text = "Mock Script";
            ClientSize = new System.Drawing.Size(520, 400);
            StartPosition = FormStartPosition.CenterParent;
            var y = 12;
            // Rows start at y 12 and step by 28, giving 12, 40, 68 and 96. The multiline code box
            // is 260 high, so it ends at 356, above the buttons at 368.
            foreach (var field in new[] { new { Label = "Script name:", Box = m_scriptNameTextBox }, new { Label = "Scenario name:", Box = m_scenarioNameTextBox },
                                          new { Label = "Run time:", Box = m_runTimeTextBox }, new { Label = "Code:", Box = m_codeTextBox } })
            {
                Controls.Add(new Label { Text = field.Label, Location = new System.Drawing.Point(12, y + 3), AutoSize = true });
                field.Box.Location = new System.Drawing.Point(110, y);
                field.Box.Size = new System.Drawing.Size(398, field.Box.Multiline ? 260 : 20);
                // The name is built from the label: "Script name:" loses its colon and spaces and
                // becomes m_ScriptnameTextBox.
                field.Box.Name = "m_" + field.Label.TrimEnd(':').Replace(" ", string.Empty) + "TextBox";
                Controls.Add(field.Box);
                y += 28;
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(352, 368), Size = new System.Drawing.Size(75, 23) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(433, 368), Size = new System.Drawing.Size(75, 23) };
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter and Escape trigger OK and Cancel, but the code box accepts Return and Tab, so
            // inside it Enter starts a new line.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Each property reads or writes its text box on every call and keeps no stored copy.
        /// </summary>
        public string ScriptName
        {
            get { return m_scriptNameTextBox.Text; }
            set { m_scriptNameTextBox.Text = value; }
        }

        public string ScenarioName
        {
            get { return m_scenarioNameTextBox.Text; }
            set { m_scenarioNameTextBox.Text = value; }
        }

        public string RunTime
        {
            get { return m_runTimeTextBox.Text; }
            set { m_runTimeTextBox.Text = value; }
        }

        public string Code
        {
            get { return m_codeTextBox.Text; }
            set { m_codeTextBox.Text = value; }
        }
    }
}
