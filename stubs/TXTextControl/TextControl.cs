// Stand-in for TX Text Control's TextControl and its bars (see Types.cs). It keeps its document as
// a list of text, text fields, tables and images, saves and loads it as XML, and draws it as plain
// text in a fixed-width font.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace TXTextControl
{
    /// <summary>
    /// This stub draws nothing and its Alignment has no effect, like the ButtonBar and StatusBar
    /// below, which are empty; the real bars show a ruler, formatting buttons and status
    /// information when they are connected to a TextControl.
    /// </summary>
    public class RulerBar : Control
    {
        public RulerBarAlignment Alignment { get; set; }
    }

    public class ButtonBar : Control
    {
    }

    public class StatusBar : Control
    {
    }

    public class TextControl : Control
    {
        /// <summary>A run of the drawn text that belongs to one item, cell or table.</summary>
        internal class Segment
        {
            public int Start, Length;
            public object Item;
            public List<object> Container;
            public Table Table;
            public int Row, Column;
            public int End { get { return Start + Length; } }
        }

        internal List<object> body = new List<object>();
        private List<Segment> segments = new List<Segment>();
        private List<int> lineStarts = new List<int>();
        private string plainText = "";
        private int inputPosition = 0;
        private int zoomFactor = 100;

        public TextControl()
        {
            PageMargins = new PageMargins();
            TextFields = new TextFieldCollection(this);
            Tables = new TableCollection(this);
            Images = new ImageCollection(this);
            EditMode = EditMode.Edit;
            BackColor = Color.White;
            SetStyle(ControlStyles.Selectable | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            layout();
        }

        public bool AllowDrag { get; set; }
        public EditMode EditMode { get; set; }
        public ViewMode ViewMode { get; set; }
        public PageMargins PageMargins { get; private set; }
        public ButtonBar ButtonBar { get; set; }
        public RulerBar RulerBar { get; set; }
        public RulerBar VerticalRulerBar { get; set; }
        public StatusBar StatusBar { get; set; }
        public TextFieldCollection TextFields { get; private set; }
        public TableCollection Tables { get; private set; }
        public ImageCollection Images { get; private set; }

        public event TextFieldEventHandler TextFieldChanged;
        public event TextFieldEventHandler TextFieldDoubleClicked;
        public event EventHandler Zoomed;

        /// <summary>The document as plain text.</summary>
        public override string Text
        {
            get { return plainText; }
            set
            {
                clearDocument();
                if (!string.IsNullOrEmpty(value)) body.Add(value);
                changed();
            }
        }

        public int ZoomFactor
        {
            get { return zoomFactor; }
            set
            {
                zoomFactor = Math.Max(10, Math.Min(400, value));
                Invalidate();
                if (Zoomed != null) Zoomed(this, EventArgs.Empty);
            }
        }

        public InputPosition InputPosition
        {
            get
            {
                InputPosition p = new InputPosition(inputPosition);
                p.Location = locationOf(inputPosition);
                return p;
            }
            set
            {
                inputPosition = Math.Min(value.TextPosition, plainText.Length);
                Invalidate();
            }
        }

        #region document
        internal static string textOf(object item)
        {
            if (item is string) return (string)item;
            if (item is TextField) return ((TextField)item).Text;
            if (item is Image) return "[" + (string.IsNullOrEmpty(((Image)item).Name) ? Path.GetFileName(((Image)item).FileName) : ((Image)item).Name) + "]";
            if (item is IEnumerable<object>)
            {
                StringBuilder sb = new StringBuilder();
                foreach (object o in (IEnumerable<object>)item) sb.Append(textOf(o));
                return sb.ToString();
            }
            return "";
        }

        private void layout()
        {
            segments.Clear();
            StringBuilder sb = new StringBuilder();
            foreach (object item in body)
            {
                if (item is Table)
                {
                    Table t = (Table)item;
                    if (sb.Length > 0 && sb[sb.Length - 1] != '\n') sb.Append('\n');
                    for (int r = 0; r < t.cells.Count; r++)
                    {
                        for (int c = 0; c < t.cells[r].Count; c++)
                        {
                            add(sb, "|", null, null, t, r, c);
                            List<object> cell = t.cells[r][c];
                            if (cell.Count == 0 || textOf(cell) == "")
                                add(sb, " ", null, cell, t, r, c);
                            foreach (object o in cell)
                                add(sb, textOf(o), o, cell, t, r, c);
                        }
                        add(sb, "|\n", null, null, t, r, t.cells[r].Count - 1);
                    }
                }
                else
                    add(sb, textOf(item), item, body, null, 0, 0);
            }
            plainText = sb.ToString();
            lineStarts.Clear();
            lineStarts.Add(0);
            for (int i = 0; i < plainText.Length; i++)
                if (plainText[i] == '\n') lineStarts.Add(i + 1);
            if (inputPosition > plainText.Length) inputPosition = plainText.Length;
        }

        private void add(StringBuilder sb, string text, object item, List<object> container, Table table, int row, int column)
        {
            segments.Add(new Segment { Start = sb.Length, Length = text.Length, Item = item, Container = container, Table = table, Row = row, Column = column });
            sb.Append(text);
        }

        internal void changed()
        {
            layout();
            Invalidate();
        }

        private Segment segmentAt(int position)
        {
            Segment last = null;
            foreach (Segment s in segments)
            {
                if (s.Start <= position && position < s.End) return s;
                if (s.End == position) last = s;
            }
            return last;
        }

        internal object itemAtInput()
        {
            Segment s = segmentAt(inputPosition);
            return s == null ? null : s.Item;
        }

        internal Table tableAtInput()
        {
            Segment s = segmentAt(inputPosition);
            return s == null ? null : s.Table;
        }

        /// <summary>The cell of the table at the input position, as (column, row) from 0.</summary>
        internal Point currentCell(Table table)
        {
            Segment s = segmentAt(inputPosition);
            if (s == null || s.Table != table) return new Point(0, 0);
            return new Point(s.Column, s.Row);
        }

        internal int startOf(object itemOrCell)
        {
            layout();
            foreach (Segment s in segments)
                if (s.Item == itemOrCell || (s.Container == itemOrCell && s.Container != body)) return s.Start;
            return -1;
        }

        internal List<T> all<T>()
        {
            List<T> list = new List<T>();
            foreach (object item in body)
            {
                if (item is T) list.Add((T)item);
                if (item is Table)
                    foreach (List<List<object>> row in ((Table)item).cells)
                        foreach (List<object> cell in row)
                            foreach (object o in cell)
                                if (o is T) list.Add((T)o);
            }
            return list;
        }

        /// <summary>
        /// Inserts at the input position: inside a table cell unless the item is a block (a table
        /// or an image), which goes into the body after the table the position is in. On a cell's
        /// left border the item ends the cell before it (or starts the row), on a row's end it ends
        /// the row's last cell.
        /// </summary>
        internal void insert(object item, bool block)
        {
            Segment s = segmentAt(inputPosition);
            List<object> container = body;
            int index = body.Count;
            if (s != null && s.Table != null && block)
                index = body.IndexOf(s.Table) + 1;
            else if (s != null && s.Table != null && s.Container == null)
            {
                bool rowStart = s.Length == 1 && s.Column == 0;
                container = s.Table.cells[s.Row][s.Length == 1 && !rowStart ? s.Column - 1 : s.Column];
                index = rowStart ? 0 : container.Count;
            }
            else if (s != null && s.Container != null)
            {
                container = s.Container;
                if (s.Item == null)
                    index = container.Count;
                else if (s.Item is string && inputPosition > s.Start && inputPosition < s.End)
                {
                    string text = (string)s.Item;
                    int at = inputPosition - s.Start;
                    index = container.FindIndex(o => ReferenceEquals(o, s.Item));
                    container[index] = text.Substring(0, at);
                    container.Insert(index + 1, text.Substring(at));
                    index++;
                }
                else
                    index = container.FindIndex(o => ReferenceEquals(o, s.Item)) + (inputPosition <= s.Start && s.Length > 0 ? 0 : 1);
            }
            container.Insert(index, item);
            layout();
            foreach (Segment n in segments)
                if (n.Item == item || (item is Table && n.Table == item)) inputPosition = n.End;
            Invalidate();
        }

        internal void remove(object item)
        {
            if (!body.Remove(item))
                foreach (Table t in all<Table>())
                    foreach (List<List<object>> row in t.cells)
                        foreach (List<object> cell in row)
                            cell.Remove(item);
            if (item is TextField) ((TextField)item).owner = null;
            changed();
        }

        internal void fieldChanged(TextField field)
        {
            changed();
            if (TextFieldChanged != null) TextFieldChanged(this, new TextFieldEventArgs(field));
        }

        private void clearDocument()
        {
            foreach (TextField f in all<TextField>()) f.owner = null;
            body.Clear();
            inputPosition = 0;
        }
        #endregion

        #region load and save
        /// <summary>
        /// The stream type is ignored, so the data is always parsed as this stub's own XML, with
        /// page margins and items; the real control reads the format it is given, such as RTF, HTML
        /// or DOCX.
        /// </summary>
        public void Load(byte[] data, BinaryStreamType binaryStreamType)
        {
            XmlDocument doc = new XmlDocument();
            using (MemoryStream ms = new MemoryStream(data))
                doc.Load(ms);
            clearDocument();
            string[] margins = doc.DocumentElement.GetAttribute("PageMargins").Split(';');
            if (margins.Length == 4)
            {
                PageMargins.Top = double.Parse(margins[0], CultureInfo.InvariantCulture);
                PageMargins.Bottom = double.Parse(margins[1], CultureInfo.InvariantCulture);
                PageMargins.Left = double.Parse(margins[2], CultureInfo.InvariantCulture);
                PageMargins.Right = double.Parse(margins[3], CultureInfo.InvariantCulture);
            }
            readItems(doc.DocumentElement, body);
            changed();
        }

        /// <summary>
        /// streamType is ignored as well, so every file is read as this stub's XML and not in the
        /// format the real control would parse.
        /// </summary>
        public void Load(string fileName, StreamType streamType)
        {
            Load(File.ReadAllBytes(fileName), BinaryStreamType.InternalFormat);
        }

        /// <summary>
        /// binaryStreamType is ignored, so the output is always this stub's XML, where the real
        /// control writes the format it is asked for.
        /// </summary>
        public void Save(out byte[] data, BinaryStreamType binaryStreamType)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("TXDocument"));
            doc.DocumentElement.SetAttribute("PageMargins", string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}",
                PageMargins.Top, PageMargins.Bottom, PageMargins.Left, PageMargins.Right));
            writeItems(doc.DocumentElement, body);
            using (MemoryStream ms = new MemoryStream())
            {
                doc.Save(ms);
                data = ms.ToArray();
            }
        }

        public void Save(string fileName, StreamType streamType)
        {
            byte[] data;
            Save(out data, BinaryStreamType.InternalFormat);
            File.WriteAllBytes(fileName, data);
        }

        /// <summary>Asks for a file, then saves the document to it.</summary>
        public void Save()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
                if (dlg.ShowDialog() == DialogResult.OK)
                    Save(dlg.FileName, StreamType.InternalFormat);
        }

        private void writeItems(XmlElement parent, List<object> items)
        {
            XmlDocument doc = parent.OwnerDocument;
            foreach (object o in items)
            {
                XmlElement e;
                if (o is string)
                {
                    e = doc.CreateElement("Text");
                    // xml:space keeps a run of spaces on load; an empty run goes without it, which
                    // Mono's writer would indent.
                    if ((string)o != "") e.SetAttribute("xml:space", "preserve");
                    e.InnerText = (string)o;
                }
                else if (o is TextField)
                {
                    TextField f = (TextField)o;
                    e = doc.CreateElement("TextField");
                    e.SetAttribute("Name", f.Name ?? "");
                    e.SetAttribute("Text", f.Text);
                    e.SetAttribute("Editable", f.Editable.ToString());
                    e.SetAttribute("Deleteable", f.Deleteable.ToString());
                    e.SetAttribute("ShowActivated", f.ShowActivated.ToString());
                }
                else if (o is Image)
                {
                    Image i = (Image)o;
                    e = doc.CreateElement("Image");
                    e.SetAttribute("Name", i.Name ?? "");
                    e.SetAttribute("FileName", i.FileName ?? "");
                    e.SetAttribute("HorizontalScaling", i.HorizontalScaling.ToString());
                    e.SetAttribute("VerticalScaling", i.VerticalScaling.ToString());
                }
                else
                {
                    Table t = (Table)o;
                    e = doc.CreateElement("Table");
                    e.SetAttribute("ID", t.ID.ToString());
                    foreach (List<List<object>> row in t.cells)
                    {
                        XmlElement r = doc.CreateElement("Row");
                        foreach (List<object> cell in row)
                            writeItems((XmlElement)r.AppendChild(doc.CreateElement("Cell")), cell);
                        e.AppendChild(r);
                    }
                }
                parent.AppendChild(e);
            }
        }

        private void readItems(XmlElement parent, List<object> items)
        {
            foreach (XmlNode n in parent.ChildNodes)
            {
                XmlElement e = n as XmlElement;
                if (e == null) continue;
                switch (e.Name)
                {
                    case "Text":
                        items.Add(e.InnerText);
                        break;
                    case "TextField":
                        TextField f = new TextField { Name = e.GetAttribute("Name"), Editable = e.GetAttribute("Editable") == "True",
                            Deleteable = e.GetAttribute("Deleteable") == "True", ShowActivated = e.GetAttribute("ShowActivated") == "True" };
                        f.Text = e.GetAttribute("Text");
                        f.owner = this;
                        items.Add(f);
                        break;
                    case "Image":
                        items.Add(new Image { Name = e.GetAttribute("Name"), FileName = e.GetAttribute("FileName"),
                            HorizontalScaling = int.Parse(e.GetAttribute("HorizontalScaling")), VerticalScaling = int.Parse(e.GetAttribute("VerticalScaling")) });
                        break;
                    case "Table":
                        Table t = new Table(this, 0, 0, int.Parse(e.GetAttribute("ID")));
                        foreach (XmlElement r in e.ChildNodes)
                        {
                            List<List<object>> row = new List<List<object>>();
                            foreach (XmlElement c in r.ChildNodes)
                            {
                                List<object> cell = new List<object>();
                                readItems(c, cell);
                                row.Add(cell);
                            }
                            t.cells.Add(row);
                        }
                        items.Add(t);
                        break;
                }
            }
        }
        #endregion

        #region editing
        /// <summary>
        /// This copies the whole text of the item at the input position, such as a full text run or
        /// field, rather than the selected text as the real control does; with no item there it
        /// copies nothing.
        /// </summary>
        public void Copy()
        {
            object item = itemAtInput();
            if (item != null) Clipboard.SetText(textOf(item));
        }

        /// <summary>
        /// This removes the whole item at the input position rather than the current selection,
        /// which is what the real control cuts.
        /// </summary>
        public void Cut()
        {
            object item = itemAtInput();
            if (item == null || (item is TextField && !((TextField)item).Deleteable) || EditMode != EditMode.Edit && !(item is TextField)) return;
            Copy();
            remove(item);
        }

        /// <summary>
        /// This inserts the clipboard text as a single run at the input position, with no formatted
        /// clipboard content as in the real control.
        /// </summary>
        public void Paste()
        {
            if (EditMode == EditMode.ReadOnly || !Clipboard.ContainsText()) return;
            insert(Clipboard.GetText(), false);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.Handled || e.KeyChar == '\0' || EditMode != EditMode.Edit) return;
            if (e.KeyChar == '\b')
            {
                Segment s = segmentAt(inputPosition);
                if (s != null && s.Item is string && inputPosition > s.Start)
                {
                    int at = inputPosition - s.Start;
                    s.Container[s.Container.FindIndex(o => ReferenceEquals(o, s.Item))] = ((string)s.Item).Remove(at - 1, 1);
                    inputPosition--;
                    changed();
                }
                return;
            }
            string text = e.KeyChar == '\r' ? "\n" : e.KeyChar.ToString();
            if (char.IsControl(text, 0) && text != "\n") return;
            insert(text, false);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }

        protected override bool IsInputChar(char charCode)
        {
            return true;
        }

        /// <summary>
        /// Only the four arrow keys move the input position, with no selection; keys such as
        /// Delete, Home and End, which the real control handles, do nothing here.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Left: inputPosition = Math.Max(0, inputPosition - 1); break;
                case Keys.Right: inputPosition = Math.Min(plainText.Length, inputPosition + 1); break;
                case Keys.Up: inputPosition = positionAt(lineOf(inputPosition) - 1, columnOf(inputPosition)); break;
                case Keys.Down: inputPosition = positionAt(lineOf(inputPosition) + 1, columnOf(inputPosition)); break;
                default: return;
            }
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            Size ch = charSize();
            inputPosition = positionAt((e.Y - 4) / ch.Height, (e.X - 4 + ch.Width / 2) / ch.Width);
            Invalidate();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            TextField f = TextFields.GetItem();
            if (f != null && TextFieldDoubleClicked != null) TextFieldDoubleClicked(this, new TextFieldEventArgs(f));
        }
        #endregion

        #region drawing and printing
        private Font drawingFont()
        {
            return new Font(FontFamily.GenericMonospace, Font.Size * zoomFactor / 100f);
        }

        private Size charSize()
        {
            using (Font f = drawingFont())
            {
                Size s = TextRenderer.MeasureText("MMMMMMMMMM", f, Size.Empty, TextFormatFlags.NoPadding);
                return new Size(Math.Max(1, s.Width / 10), Math.Max(1, s.Height));
            }
        }

        private int lineOf(int position)
        {
            int line = 0;
            while (line + 1 < lineStarts.Count && lineStarts[line + 1] <= position) line++;
            return line;
        }

        private int columnOf(int position)
        {
            return position - lineStarts[lineOf(position)];
        }

        private int positionAt(int line, int column)
        {
            line = Math.Max(0, Math.Min(lineStarts.Count - 1, line));
            int end = line + 1 < lineStarts.Count ? lineStarts[line + 1] - 1 : plainText.Length;
            return Math.Min(end, lineStarts[line] + Math.Max(0, column));
        }

        private Point locationOf(int position)
        {
            Size ch = charSize();
            return new Point(4 + columnOf(position) * ch.Width, 4 + lineOf(position) * ch.Height);
        }

        private void draw(Graphics g, Point origin)
        {
            Size ch = charSize();
            using (Font f = drawingFont())
            {
                foreach (Segment s in segments)
                    if (s.Item is TextField && s.Length > 0)
                    {
                        Point p = locationOf(s.Start);
                        g.FillRectangle(Brushes.Gainsboro, origin.X + p.X, origin.Y + p.Y, s.Length * ch.Width, ch.Height);
                    }
                for (int line = 0; line < lineStarts.Count; line++)
                {
                    int end = line + 1 < lineStarts.Count ? lineStarts[line + 1] - 1 : plainText.Length;
                    TextRenderer.DrawText(g, plainText.Substring(lineStarts[line], end - lineStarts[line]), f,
                        new Point(origin.X + 4, origin.Y + 4 + line * ch.Height), Color.Black, TextFormatFlags.NoPadding);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            draw(e.Graphics, Point.Empty);
            if (Focused)
            {
                Point p = locationOf(inputPosition);
                e.Graphics.DrawLine(Pens.Black, p.X, p.Y, p.X, p.Y + charSize().Height);
            }
        }

        public void Print(PrintDocument printDocument)
        {
            printDocument.PrintPage += (s, e) => draw(e.Graphics, e.MarginBounds.Location);
            printDocument.Print();
        }

        public void Print(string docName)
        {
            Print(new PrintDocument { DocumentName = docName });
        }
        #endregion

        #region dialogs
        /// <summary>
        /// The dialogs here are a generic PropertyGrid over an object, not the real control's
        /// formatting dialogs, and the document is laid out again after the dialog closes, whatever
        /// the user did.
        /// </summary>
        private void propertyDialog(string title, object target)
        {
            if (target == null) return;
            using (Form dlg = new Form { Text = title, Size = new Size(360, 420), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
            {
                dlg.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = target });
                dlg.ShowDialog(this);
            }
            changed();
        }

        /// <summary>
        /// This edits the control's own properties in the grid instead of opening a dialog of
        /// formatting styles.
        /// </summary>
        public void FormattingStylesDialog()
        {
            propertyDialog("Estilos", this);
        }

        /// <summary>
        /// This shows nothing when the input position is in no table, since propertyDialog returns
        /// on a null target.
        /// </summary>
        public void TableFormatDialog()
        {
            propertyDialog("Tabla", Tables.GetItem());
        }

        /// <summary>
        /// pageIndex is ignored, and only the page margins are offered for editing, not the section
        /// settings the real dialog shows.
        /// </summary>
        public void SectionFormatDialog(int pageIndex)
        {
            propertyDialog("Página", PageMargins);
        }
        #endregion
    }
}
