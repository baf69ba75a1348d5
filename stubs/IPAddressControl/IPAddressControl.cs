// Stand-in for the outside library IPAddressControlLib (IPAddressControl), which NuGet does not serve:
// four number fields with dots between them, only the members the program uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IPAddressControlLib
{
    public class IPAddressControl : UserControl
    {
        private readonly TextBox[] _fields = new TextBox[4];
        private readonly Label[] _dots = new Label[3];
        private bool _allowInternalTab;
        private bool _autoHeight;

        public IPAddressControl()
        {
            for (int i = 0; i < 4; i++)
            {
                TextBox tb = new TextBox { BorderStyle = BorderStyle.None, MaxLength = 3, TextAlign = HorizontalAlignment.Center };
                tb.KeyPress += Field_KeyPress;
                tb.TextChanged += (s, e) => OnTextChanged(EventArgs.Empty);
                _fields[i] = tb;
                if (i < 3)
                    _dots[i] = new Label { Text = ".", AutoSize = false, TextAlign = ContentAlignment.MiddleCenter };
            }
            Controls.AddRange(_fields);
            Controls.AddRange(_dots);
            BackColor = SystemColors.Window;
            BorderStyle = BorderStyle.Fixed3D;
            AllowInternalTab = false;
        }

        /// <summary>"a.b.c.d"; empty fields give "...".</summary>
        public override string Text
        {
            get { return string.Join(".", Array.ConvertAll(_fields, f => f.Text)); }
            set
            {
                string[] parts = (value ?? "").Split('.');
                for (int i = 0; i < 4; i++)
                    _fields[i].Text = i < parts.Length ? parts[i].Trim() : "";
            }
        }

        public bool ReadOnly
        {
            get { return _fields[0].ReadOnly; }
            set { foreach (TextBox f in _fields) f.ReadOnly = value; }
        }

        /// <summary>When true, Tab moves between the four fields; otherwise it leaves the control.</summary>
        public bool AllowInternalTab
        {
            get { return _allowInternalTab; }
            set { _allowInternalTab = value; for (int i = 1; i < 4; i++) _fields[i].TabStop = value; }
        }

        /// <summary>When true, the height follows the font.</summary>
        public bool AutoHeight
        {
            get { return _autoHeight; }
            set { _autoHeight = value; if (value) Height = _fields[0].PreferredHeight + 6; }
        }

        private void Field_KeyPress(object sender, KeyPressEventArgs e)
        {
            int i = Array.IndexOf(_fields, sender);
            if (e.KeyChar == '.' && i < 3)
                _fields[i + 1].Focus();
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
                e.Handled = true;
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            AutoHeight = _autoHeight;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int dot = 6, w = Math.Max(1, (ClientSize.Width - 3 * dot) / 4), h = _fields[0].PreferredHeight;
            int top = Math.Max(0, (ClientSize.Height - h) / 2);
            for (int i = 0; i < 4; i++)
            {
                _fields[i].SetBounds(i * (w + dot), top, w, h);
                if (i < 3)
                    _dots[i].SetBounds(i * (w + dot) + w, top, dot, h);
            }
        }
    }
}
