// Stand-in for the DarkUI library (not served by the package registry here): the dark-themed
// WinForms controls and the docking tool window, as plain WinForms controls with the members
// that the Inspire Client plug-in and its designer file use.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DarkUI.Controls
{
    public class DarkButton : Button
    {
        public DarkButton()
        {
            BackColor = Color.FromArgb(69, 73, 74);
            ForeColor = Color.Gainsboro;
        }

        // DarkUI paints its own flat button face: the padding does not shrink the text
        public new Padding Padding { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Enabled ? BackColor : Color.FromArgb(60, 63, 65));
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.FromArgb(81, 81, 81), ButtonBorderStyle.Solid);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : Color.Gray,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    public class DarkLabel : Label
    {
    }

    public class DarkCheckBox : CheckBox
    {
        public DarkCheckBox()
        {
            ForeColor = Color.Gainsboro;
        }
    }

    public class DarkTextBox : TextBox
    {
    }

    public class DarkStatusStrip : StatusStrip
    {
    }

    public class DarkContextMenu : ContextMenuStrip
    {
    }
}

namespace DarkUI.Docking
{
    public enum DarkDockArea
    {
        Right
    }

    public class DarkToolWindow : UserControl
    {
        public DarkToolWindow()
        {
            BackColor = Color.FromArgb(60, 63, 65);
        }

        public DarkDockArea DefaultDockArea { get; set; }
        public string DockText { get; set; }
        public string SerializationKey { get; set; }

        public event EventHandler WindowClosed;

        public void Close()
        {
            WindowClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
