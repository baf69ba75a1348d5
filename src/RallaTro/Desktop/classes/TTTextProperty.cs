/*
 * A single-line text property stored as UTF-16 bytes. InitFromXml reads the character limit,
 * minimum length, read-only, digits-only, regex, default and right-to-left settings, and
 * CreateInterface builds a TextBox from them. GetValue and SetValue convert between the box text
 * and bytes. Validate checks the text against the configured rules and shows a message at the
 * first rule broken.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WelteRex.Language;
using System.Xml;


namespace RallaTro.Desktop.classes
{
    public class TTTextProperty : TTProperty
    {
        // Максимальное количество вводимых в строку символов
        private int _length;
        /// <summary>
        /// Set to -1 when MINLENGTH is absent, and no text length can fall below that.
        /// </summary>
        private int _minlength;
        // Только чтение?
        private bool _readonly;
        // вводить только цифры разрешить или запретить
        private bool _numericonly;
        // Компонент редактирования
        private TextBox _element;
        // Regex разрешённых символов.
        private string _regex;

        private string defaultValue;

        private bool rtl;

        public TTTextProperty()
        {
            _length = 0;
            Size = 0;
            rtl = false;
        }

        public override void InitFromXml(XmlNode doc)
        {
            base.InitFromXml(doc);
            XmlAttribute xa = doc.Attributes["LENGTH"];
            if (xa != null)
            {
                _length = Int32.Parse(xa.Value);
            }
            else
            {
                // Without LENGTH the maximum character count is what Size bytes hold in UTF-16,
                // two bytes a character.
                _length = Size / 2;
            }
            xa = doc.Attributes["MINLENGTH"];
            if (xa != null)
            {
                _minlength = Int32.Parse(xa.Value);
            }
            else
            {
                _minlength = -1;
            }
            if (doc.Attributes["READONLY"] != null) _readonly = doc.Attributes["READONLY"].Value == "1"; else _readonly = false;
            if (doc.Attributes["NUMERICONLY"] != null) _numericonly = doc.Attributes["NUMERICONLY"].Value == "1"; else _numericonly = false;
            if (doc.Attributes["REGEX"] != null) _regex = doc.Attributes["REGEX"].Value; else _regex = "";
            if (doc.Attributes["VALUE"] != null) defaultValue = doc.Attributes["VALUE"].Value; else defaultValue = "";
            // RTL changes only when the attribute is present; otherwise the earlier value stays,
            // which is false on a new instance.
            if (doc.Attributes["RTL"] != null) rtl = doc.Attributes["RTL"].Value == "1";
        }

        public override void CreateInterface(TableLayoutPanel Container)
        {
            base.CreateInterface(Container);

            // Создание обрамляющего элемента
            _element = new TextBox();
            // Limits typing to the character count from LENGTH, or from Size when LENGTH is
            // absent.
            _element.MaxLength = _length;
            _element.Enabled = !_readonly;
            _element.Text = defaultValue;
            _element.TextChanged += new EventHandler(_element_TextChanged);
            _element.Dock = DockStyle.Fill;

            if (rtl)
            { 
                _element.RightToLeft = RightToLeft.Yes; 
            }

            NotChanged();
            Container.Controls.Add(_element, 1, Container.RowCount - 1);
        }

        private void _element_TextChanged(object sender, EventArgs e)
        {
            Changed();
        }

        public override byte[] GetValue()
        {

            // Text longer than the limit is cut, and the box is updated to show the cut text. Only
            // the characters in use are encoded, two bytes each, with no padding up to the limit.
            // Example: limit 8 and text "abc" give 6 bytes.
            char[] stringPadding = new char[_length];
            string S = _element.Text;
            int length = S.Length;
            if (length > _length)
            {
                length = _length;
                _element.Text = S.Substring(0, length);
            }

            S.CopyTo(0, stringPadding, 0, length);

            UnicodeEncoding unicode = new UnicodeEncoding();
            return unicode.GetBytes(stringPadding, 0, length);
        }
        public override void SetValue(byte[] value)
        {
            // Decodes the bytes as UTF-16. NotChanged follows because the TextChanged event has
            // just marked the property changed.
            _element.Text = (System.Text.Encoding.Unicode).GetString(value);
            NotChanged();
        }

        public override bool Validate()
        {

            // The empty-text check applies only to enabled, required properties; the later checks
            // skip empty text.
            if (_element.Text == "" && _element.Enabled && Required)
            {
                MessageBox.Show(string.Format(Translations.Translate("ENTERTEXT"), ID));
                _element.Focus();
                return false;
            }

            // The first run of digits must be the whole text: "123" passes, but "12a3" matches
            // only "12" and fails.
            if (_numericonly && _element.Text != "" && Regex.Match(_element.Text, "[\\d]{1,}").Value != _element.Text)
            {
                MessageBox.Show(string.Format(Translations.Translate("ENTERDIGITS"), this.Text));
                return false;
            }

            // Example: MINLENGTH 4 rejects "123" but accepts empty text.
            if (_minlength > _element.Text.Length && _element.Text != "")
            {
                MessageBox.Show(string.Format(Translations.Translate("MINLENGTH"), this._minlength, ID));
                return false;
            }

            // As with digits, the regex's first match must cover the whole text, so a pattern need
            // not be anchored.
            if (_element.Text != "" && _regex != "" && Regex.Match(_element.Text, _regex).Value != _element.Text)
            {
                MessageBox.Show(string.Format(Translations.Translate("INVALIDVALUE"), this.Text));
                return false;
            }
            return true;
        }

        public override string GetText()
        {
            return _element.Text;
        }
        public override string GetPrettyText()
        {
            return _element.Text;
        }
        /// <summary>
        /// Вернуть умалчиваемое значение
        /// </summary>
        /// <returns></returns>
        public override byte[] GetDefaultValue()
        {
            char[] stringPadding = new char[_length];
            string S = this.defaultValue;

            //exception if overflow, xml invalid
            if (S.Length > stringPadding.Length)
            {
                // A VALUE longer than the limit means the XML is inconsistent. Example: LENGTH 4
                // with VALUE "abcde" throws, while "abc" returns 6 unpadded bytes.
                throw new Exception(string.Format("Incorrect XML: value '{0}' has length of {1} while defined length is {2}", S, S.Length, stringPadding.Length));
            }
            S.CopyTo(0, stringPadding, 0, S.Length);

            UnicodeEncoding unicode = new UnicodeEncoding();
            return unicode.GetBytes(S);
        }

        public override void SetVisibility(bool p)
        {
            base.SetVisibility(p);
            // The caption is hidden by the base call and the text box here.
            this._element.Visible = p;
        }
    }
}
