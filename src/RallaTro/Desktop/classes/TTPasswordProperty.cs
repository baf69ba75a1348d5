/*
 * Edits a password or code that is typed twice in two masked text boxes and stored as UTF-16 bytes
 * through UnicodeEncoding. An empty entry is written as _length 'f' characters, and that marker,
 * in either case, is shown as blank when read back or taken from VALUE. InitFromXml must run
 * before CreateInterface, which uses the length, read-only flag and default it reads. Validate
 * checks the entry in order: digits only, then minimum length, then pattern, then that both boxes
 * match. It stops at the first failure and shows a message box linked to a help page. Those
 * messages need the form to be fMain with a selected tree node whose Tag is a TTTreeElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;


namespace RallaTro.Desktop.classes
{
    public class TTPasswordProperty : TTProperty
    {
        /// <summary>
        /// _length sets both the box limit and the length of the empty marker; a _minlength of -1
        /// means there is no minimum.
        /// </summary>
        private int _length;
        private int _minlength;
        private bool _readonly;
        private bool _numericonly;
        private string _regex;
        /// <summary>
        /// Default text from VALUE, or "" when it is absent.
        /// </summary>
        private string defaultValue;
        private TableLayoutPanel _panel = null;
        private TextBox _element = null;
        private TextBox _element2 = null;

        public TTPasswordProperty() : base()
        {
            _length = 0;
            Size = 0;
        }


        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);

            XmlAttribute pLength = doc.Attributes["LENGTH"];
            if (pLength != null)
            {
                _length = Int32.Parse(pLength.Value);
            }
            else
            {
                // Without LENGTH the maximum input length is what the byte size from the base
                // description holds in UTF-16, two bytes a character.
                _length = Size / 2;
            }

            XmlAttribute pMinLength = doc.Attributes["MINLENGTH"];
            if (pMinLength != null)
            {
                // Int32.Parse throws FormatException on a non-numeric MINLENGTH.
                _minlength = Int32.Parse(pMinLength.Value);
            }
            else
            {
                _minlength = -1;
            }

            if (doc.Attributes["READONLY"] != null)
            {
                _readonly = doc.Attributes["READONLY"].Value == "1";
            }
            else
            {
                _readonly = false;
            }

            if (doc.Attributes["NUMERICONLY"] != null)
            {
                _numericonly = doc.Attributes["NUMERICONLY"].Value == "1";
            }
            else
            {
                _numericonly = false;
            }

            if (doc.Attributes["REGEX"] != null)
            {
                _regex = doc.Attributes["REGEX"].Value;
            }
            else
            {
                _regex = "";
            }

            if (doc.Attributes["VALUE"] != null)
            {
                defaultValue = doc.Attributes["VALUE"].Value;
            }
            else
            {
                defaultValue = "";
            }
        }


        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            _panel = new TableLayoutPanel();
            _panel.RowCount = 1;
            _panel.ColumnCount = 2;
            _panel.AutoSize = true;
            _panel.Dock = DockStyle.Fill;
            Container.Controls.Add(_panel, 1, Container.RowCount - 1);

            _element = new TextBox();
            _element.MaxLength = _length;
            _element.Enabled = !_readonly;
            _element.TextChanged += new EventHandler(_element_TextChanged);
            _element.Dock = DockStyle.Left;
            _element.PasswordChar = '*';

            // The confirmation box; it shares the text handler with the first box, and Validate
            // compares the two.
            _element2 = new TextBox();
            _element2.MaxLength = _length;
            _element2.Enabled = !_readonly;
            _element2.TextChanged += new EventHandler(_element_TextChanged);
            _element2.Dock = DockStyle.Left;
            _element2.PasswordChar = '*';

            // Only the empty marker, _length 'f' characters in either case, is shown as blank.
            if (defaultValue.ToLower() != "".PadLeft(_length, 'f'))
            {
                // With _length 4, a VALUE of "FFFF" leaves both boxes blank, while "1234" shows in
                // both.
                _element.Text = defaultValue;
                _element2.Text = defaultValue;
            }
            else
            {
                _element.Text = "";
                _element2.Text = "";
            }

            // Assigning the texts above fired TextChanged, so the mark is cleared.
            NotChanged();
            _panel.Controls.Add(_element, 0, 1);
            _panel.Controls.Add(_element2, 1, 1);

        }

        void _element_TextChanged(object sender, EventArgs e)
        {
            Changed();
        }


        public override byte[] GetValue()
        {
            char[] inner = new char[_length];
            string innerString = _element.Text;
            if (String.IsNullOrEmpty(innerString))
            {
                innerString = "".PadLeft(_length, 'f');
            }

            // CopyTo throws ArgumentException when the text is longer than _length; MaxLength on
            // the boxes keeps typed text within that.
            innerString.CopyTo(0, inner, 0, innerString.Length);
            UnicodeEncoding uniEncoding = new UnicodeEncoding();

            // Only innerString is encoded, so the output is two bytes per character of text. For
            // example, "12" gives {0x31,0,0x32,0}, and an empty entry with _length 4 gives "ffff"
            // as 8 bytes.
            return uniEncoding.GetBytes(innerString);

        }



        public override void SetValue(byte[] value)
        {
            // Every two bytes decode to one character, e.g. {0x31,0,0x32,0} gives "12".
            _element.Text = Encoding.Unicode.GetString(value);
            _element2.Text = Encoding.Unicode.GetString(value);

            // Mirrors CreateInterface: only the empty marker, in either case, is shown as blank.
            if (_element.Text.ToLower() == "".PadLeft(_length, 'f'))
            {
                _element.Text = "";
                _element2.Text = "";
            }
            // The text assignments fired TextChanged, so the mark is cleared afterwards.
            NotChanged();
        }


        public override bool Validate()
        {
            if (_numericonly && _element.Text != "")
            {
                // The throw lands in the catch below, so a non-digit entry and any exception
                // raised during the check both end in the same message. For example, in "12a4" the
                // first match is "12", which is not the whole text.
                try
                {
                    // Digits only, of any count; an int would overflow past ten digits.
                    if (Regex.Match(_element.Text, "[\\d]{1,}").Value != _element.Text) throw new FormatException();

                }
                catch
                {
                    // The help page comes from the selected tree node, so Validate needs an fMain
                    // form with a TTTreeElement selected.
                    fMain main = (fMain)_element.FindForm();
                    TTTreeElement node = (TTTreeElement)main.GetSelectedTreeNode().Tag;
                    TTMsgBox.Show("", String.Format(WelteRex.Language.Translations.Translate("ENTERDIGITS"), Text),
                        node.GetHelpFile(),
                        "ErrorDigitsENG.html",
                        node.BasePath);

                    return false;
                }
            }

            // An empty entry passes, because it is stored as the marker; with a minimum of 4,
            // "123" fails.
            if (_minlength > _element.Text.Length && _element.Text != "")
            {
                fMain main = (fMain)_element.FindForm();
                TTTreeElement node = (TTTreeElement)main.GetSelectedTreeNode().Tag;

                TTMsgBox.Show("", String.Format(WelteRex.Language.Translations.Translate("MINLENGTH"), _minlength, Text),
                    node.GetHelpFile(),
                    "ErrorMinSize.html",
                    node.BasePath);

                return false;
            }


            if (_regex != "")
            {
                if (!String.IsNullOrEmpty(_element.Text))
                {
                    // Unlike TTIntProperty, the pattern only has to match somewhere in the text:
                    // "\d" accepts "a1b".
                    if (!Regex.Match(_element.Text, _regex).Success)
                    {
                        fMain main = (fMain)_element.FindForm();
                        TTTreeElement node = (TTTreeElement)main.GetSelectedTreeNode().Tag;

                        TTMsgBox.Show("", String.Format(WelteRex.Language.Translations.Translate("INVALIDVALUE"), Text),
                            node.GetHelpFile(),
                            "ErrorCodeValues.html",
                            node.BasePath);
                        return false;
                    }
                }
            }

            //checar si los passwords match
            if (_element.Text != _element2.Text)
            {
                fMain main = (fMain)_element.FindForm();
                TTTreeElement node = (TTTreeElement)main.GetSelectedTreeNode().Tag;

                TTMsgBox.Show("", String.Format(WelteRex.Language.Translations.Translate("PASSWORDDOESNOTMATCH"), Text),
                     node.GetHelpFile(),
                     "ErrorMatchCode.html",
                     node.BasePath);
                return false;
            }



            return true;
        }


        public override string GetText()
        {
            // Returns the empty marker for a blank entry, the same text that GetValue encodes.
            if (string.IsNullOrEmpty(_element.Text))
            {
                return "".PadLeft(_length, 'f');
            }
            else
            {
                return _element.Text;
            }

        }

        public override string GetPrettyText()
        {

            // A blank entry gives "" here, where GetText gives the marker.
            return _element.Text;

        }


        public override byte[] GetDefaultValue()
        {
            // Encodes VALUE as given, without the marker; an empty VALUE gives a zero-length
            // array.
            char[] inner = new char[_length];
            string innerString = defaultValue;

            innerString.CopyTo(0, inner, 0, innerString.Length);
            UnicodeEncoding uniEncoding = new UnicodeEncoding();
            return uniEncoding.GetBytes(innerString);
        }


        public override void SetVisibility(bool p)
        {
            // Both boxes follow visibility, and both need CreateInterface to have run.
            base.SetVisibility(p);
            _element.Visible = p;
            _element2.Visible = p;
        }

    }
}
