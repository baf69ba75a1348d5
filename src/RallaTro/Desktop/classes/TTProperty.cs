using WelteRex.Interface;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using WelteRex.Language;

namespace RallaTro.Desktop.classes
{
    /// <summary>
    /// Базовый класс для элементов интерфеса
    /// </summary>
    public class TTProperty
    {
        // ID пути к узлу в дереве элементов
        private string _id;
        // Текст для отображения в панели
        private string _text;
        // колличество байт для хранения параметра.
        private int _size;
        /// <summary>
        /// Bit mask parsed from hex in AND; -1 means no mask. Shift is read from SHIFT and defaults
        /// to 0.
        /// </summary>
        private int _and;
        private int _shift;
        // Флаг показывающий, что данные были изменены
        private bool _changed;
        // Обязательное ли свойство?
        private bool _required;
        // Путь к свойству в XML-файле
        private string _idpath;
        // Отображать?
        private bool _selected;
        // ApplyType - "On"[default] - показывать как обычно, "Off" - показывать надпись некорректных значений, выводимых из Off свойства, "Hide" - скрывать панель с некорректными надписями
        public ApplyType _applyType;
        /// <summary>
        /// Узел из xml, описывающий этот параметр
        /// </summary>
        private XmlNode _config;
        // протокол экспорта

        private Label _lCaption;
        public ExportType ExportType { get; protected set; }

        public TTProperty()
        {
            this._selected = true;
            this._size = 0;
        }

        /// <summary>
        /// Метод, устанавливающий значение свойства, указанное в xml-файле.
        /// Не все элементы имеют слова value в описании xml
        /// </summary>
        public virtual void SetDefaultValue()
        {
            // Re-reading the stored node resets every attribute-derived field; before InitFromXml
            // this passes null and does nothing.
            this.InitFromXml(this._config);
        }

        public virtual void ApplyValue()
        {
        }

        /// <summary>
        /// отображать или нет? в таких параметрах как: период опроса для канала 1 задан, для канала 2 нет.
        /// </summary>
        public virtual bool Selected
        {
            get { return this._selected; }
            set { this._selected = value; }
        }

        public string IDPath
        {
            get { return this._idpath; }
            set { this._idpath = value; }
        }

        // ID пути к узлу в дереве элементов
        public string ID
        {
            get { return this._id; }
            set { this._id = value; }
        }

        // Текст для отображения в панели
        public string Text
        {
            get { return this._text; }
            set { this._text = value; }
        }

        // колличество байт для хранения параметра.
        public int Size
        {
            get { return this._size; }
            set { this._size = value; }
        }

        public int And
        {
            get { return this._and; }
            set { this._and = value; }
        }

        public int Shift
        {
            get { return this._shift; }
            set { this._shift = value; }
        }

        // Установить флаг отображающий, что данные были изменены
        public virtual void Changed()
        {
            this._changed = true;
        }

        // Обязательное ли свойство?
        public bool Required
        {
            get { return this._required; }
            set { this._required = value; }
        }

        // Сбросить флаг отображающий, что данные были изменены
        public virtual void NotChanged()
        {
            this._changed = false;
        }

        // Узнать был ли сброшен флаг
        public virtual bool IsChanged()
        {
            return this._changed;
        }

        public virtual void InitFromXml(XmlNode Node)
        {
            if (Node != null)
            {
                this.ID = Node.Attributes["ID"].Value;
                if (Node.Attributes["EXPORT"] != null) this.ExportType = Node.Attributes["EXPORT"].Value == "1" ? ExportType.On : ExportType.Off; else this.ExportType = ExportType.NotSpecified;
                // SIZE defaults to 1 byte, overriding a zero set in a constructor.
                if (Node.Attributes["SIZE"] != null) this.Size = Convert.ToInt32(Node.Attributes["SIZE"].Value); else this.Size = 1;
                if (Node.Attributes["TEXT"] != null) this.Text = Node.Attributes["TEXT"].Value; else this.Text = "";
                // AND is hexadecimal: "F0" gives 240.
                if (Node.Attributes["AND"] != null) this.And = Convert.ToInt32(Node.Attributes["AND"].Value, 16); else this.And = -1;
                if (Node.Attributes["SHIFT"] != null) this.Shift = Convert.ToInt32(Node.Attributes["SHIFT"].Value); else this.Shift = 0;
                if (Node.Attributes["REQUIRED"] != null) this.Required = Node.Attributes["REQUIRED"].Value == "1"; else this.Required = false;
                // An APPLYTYPE other than off or hide leaves _applyType unchanged, not set to On.
                if (Node.Attributes["APPLYTYPE"] != null)
                {
                    if (Node.Attributes["APPLYTYPE"].Value.ToLower() == "off") _applyType = ApplyType.Off;
                    if (Node.Attributes["APPLYTYPE"].Value.ToLower() == "hide") _applyType = ApplyType.Hide;
                }
                else
                    _applyType = ApplyType.On;

                this._idpath = FindIdPath(Node);
                this._config = Node;
            }
        }
        public virtual void CreateInterface(TableLayoutPanel Container)
        {
            // RowCount is raised first so the caption goes into the new last row; subclasses add
            // their editor to column 1 of that same row.
            Container.RowCount++;
            int Row = Container.RowCount;

            this._lCaption = new Label();
            this._lCaption.UseMnemonic = false;
            this._lCaption.AutoSize = true;
            this._lCaption.Text = Text;
            Container.Controls.Add(_lCaption, 0, Row - 1);
        }

        public virtual byte[] GetValue()
        {
            return null;
        }

        public virtual int GetAndResult()
        {
            return -1;
        }

        public virtual void SetValue(byte[] value)
        {
        }

        public virtual bool Validate()
        {
            return true;
        }


        public virtual void SetAndResult(int value)
        {
        }

        public virtual List<TTProperty> GetSubProperties()
        {
            return null;
        }

        public virtual string GetText()
        {
            return "";
        }

        public virtual string GetPrettyText()
        {
            return this.GetType().ToString();
        }

        public virtual void GetPrettyValues(XLSExport.ExportEntry parent, ExportType recursiveExportType, int level)
        {
        }

        /// <summary>
        /// Вернуть умалчиваемое значение
        /// </summary>
        /// <returns></returns>
        public virtual byte[] GetDefaultValue()
        {
            // The default is Size zero bytes.
            return new byte[Size];
        }

        // Вернуть путь к родительскому узлу в формате XPath (из возможных)
        public static string FindIdPath(XmlNode node)
        {
            // Builds a path from the document root, e.g. ID "A" with NAME "B" gives "/A::B";
            // elements with neither use their tag name.
            StringBuilder sb = new StringBuilder();
            while (node != null)
            {
                switch (node.NodeType)
                {
                    case XmlNodeType.Element:
                        string myPath = string.Empty;
                        if ((node.Attributes["ID"] != null) || (node.Attributes["NAME"] != null))
                        {
                            if (node.Attributes["ID"] != null)
                                myPath += node.Attributes["ID"].Value + ":";
                            if (node.Attributes["NAME"] != null)
                                myPath += ":" + node.Attributes["NAME"].Value;
                        }
                        else
                            myPath = node.Name;
                        sb.Insert(0, '/' + myPath);
                        node = node.ParentNode;
                        break;
                    case XmlNodeType.Document:
                        return sb.ToString();
                    default:
                        // Attribute and text nodes have other node types, so passing one throws
                        // here.
                        throw new ArgumentException("Only elements and attributes are supported");
                }
            }
            throw new ArgumentException("Node was not in a document");
        }

        public virtual void SetVisibility(bool p)
        {
            // Throws if called before CreateInterface, as the label does not exist yet.
            this._lCaption.Visible = p;
        }
    }
}
