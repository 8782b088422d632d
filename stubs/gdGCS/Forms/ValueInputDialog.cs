// Stand-in for the gdGCS host's value input dialog: modal from its constructor; Result is OK
// only when OK is clicked on a number within the dialog's minimum and maximum.
using System.Drawing;
using System.Windows.Forms;

namespace gdGCS.Forms.Dialogs
{
    public class ValueInputDialog : Form
    {
        private readonly TextBox input;

        public ValueInputDialog(string prompt, string value, float min, float max, bool numeric, bool password, string okText, string cancelText)
        {
            Text = prompt;
            Size = new Size(320, 130);
            Controls.Add(new Label { Text = prompt, Location = new Point(10, 10), AutoSize = true });
            input = new TextBox { Text = value, Location = new Point(10, 32), Width = 280, UseSystemPasswordChar = password };
            Button ok = new Button { Text = okText, Location = new Point(130, 60) };
            Button cancel = new Button { Text = cancelText, Location = new Point(215, 60), DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) =>
            {
                float number;
                bool valid = !numeric || (float.TryParse(input.Text, out number) && number >= min && number <= max);
                Result = valid ? DialogResult.OK : DialogResult.Cancel;
                Close();
            };
            Controls.AddRange(new Control[] { input, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ShowDialog();
        }

        public DialogResult Result { get; private set; } = DialogResult.Cancel;

        public string Value
        {
            get { return input.Text; }
        }
    }
}
