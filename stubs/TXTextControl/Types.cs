// Stand-in for TX Text Control for Windows Forms, a commercial editor control that can't be had
// here: the types and members 001 uses, under TX Text Control's published names. The document is
// kept simple (text lines, text fields, tables and images) and drawn as plain text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace TXTextControl
{
    /// <summary>
    /// Imitates the editor's document model as plain lists. TextField, Table and Image objects are
    /// placed at the input position through collections that call back into their owning
    /// TextControl (insert, remove, startOf, currentCell, changed). A table stores its cells as
    /// rows of item lists. Each GetItem call builds a new TableCell around the same list, so
    /// setting a cell's Text changes the table itself.
    /// </summary>
    public enum EditMode { Edit, ReadAndSelect, ReadOnly }

    public enum ViewMode { Normal, PageView, SimpleControl }

    public enum BinaryStreamType { InternalFormat, InternalUnicodeFormat }

    public enum StreamType { All = -1, InternalFormat = 1, InternalUnicodeFormat = 64, PlainText = 4 }

    public enum RulerBarAlignment { Horizontal, Vertical }

    public enum TableAddPosition { Before, After }

    public enum ImageInsertionMode { AsCharacter, DisplaceText, InsertOrAdd }

    public enum ImageSaveMode { SaveAsData, Unpacked }

    public delegate void TextFieldEventHandler(object sender, TextFieldEventArgs e);

    public class TextFieldEventArgs : EventArgs
    {
        private TextField textField;
        public TextFieldEventArgs(TextField textField) { this.textField = textField; }
        public TextField TextField { get { return textField; } }
    }

    public class PageMargins
    {
        public double Bottom { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
    }

    public class InputPosition
    {
        public InputPosition(int textPosition) { TextPosition = Math.Max(0, textPosition); }
        public int TextPosition { get; private set; }
        /// <summary>Where the position is drawn, in pixels.</summary>
        public Point Location { get; internal set; }
    }

    public class TextField
    {
        private string text = "";
        internal TextControl owner;

        public string Name { get; set; }
        public bool Deleteable { get; set; }
        public bool Editable { get; set; }
        public bool ShowActivated { get; set; }
        /// <summary>First text position of the field in its control.</summary>
        public int Start { get { return owner == null ? -1 : owner.startOf(this); } }

        public string Text
        {
            get { return text; }
            set
            {
                if (text == value) return;
                text = value ?? "";
                if (owner != null) owner.fieldChanged(this);
            }
        }
    }

    public class Image
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public bool Sizeable { get; set; }
        public bool Moveable { get; set; }
        public int HorizontalScaling { get; set; }
        public int VerticalScaling { get; set; }
        public ImageSaveMode SaveMode { get; set; }
    }

    public class TableCell
    {
        private Table table;
        internal List<object> items;

        internal TableCell(Table table, int row, List<object> items)
        {
            this.table = table;
            Row = row;
            this.items = items;
        }

        public int Row { get; private set; }
        public int Start { get { return table.owner.startOf(items); } }

        /// <summary>The cell's text; setting it replaces its fields and text.</summary>
        public string Text
        {
            get { return TextControl.textOf(items); }
            set
            {
                foreach (object o in items)
                    if (o is TextField) ((TextField)o).owner = null;
                items.Clear();
                items.Add(value ?? "");
                table.owner.changed();
            }
        }
    }

    public class Table
    {
        internal TextControl owner;
        internal List<List<List<object>>> cells = new List<List<List<object>>>();

        internal Table(TextControl owner, int rows, int columns, int id)
        {
            this.owner = owner;
            ID = id;
            for (int r = 0; r < rows; r++)
                cells.Add(newRow(columns));
            Rows = new TableRowCollection(this);
            Columns = new TableColumnCollection(this);
            Cells = new TableCellCollection(this);
        }

        internal static List<List<object>> newRow(int columns)
        {
            List<List<object>> row = new List<List<object>>();
            for (int c = 0; c < columns; c++)
                row.Add(new List<object>());
            return row;
        }

        public int ID { get; set; }
        public TableRowCollection Rows { get; private set; }
        public TableColumnCollection Columns { get; private set; }
        public TableCellCollection Cells { get; private set; }
    }

    public class TableCellCollection : IEnumerable
    {
        private Table table;
        internal TableCellCollection(Table table) { this.table = table; }

        /// <summary>row and column count from 1.</summary>
        public TableCell GetItem(int row, int column)
        {
            return new TableCell(table, row, table.cells[row - 1][column - 1]);
        }

        public IEnumerator GetEnumerator()
        {
            for (int r = 0; r < table.cells.Count; r++)
                for (int c = 0; c < table.cells[r].Count; c++)
                    yield return GetItem(r + 1, c + 1);
        }
    }

    public class TableRowCollection
    {
        private Table table;
        internal TableRowCollection(Table table) { this.table = table; }

        public int Count { get { return table.cells.Count; } }

        /// <summary>Adds rows before or after the row of the input position.</summary>
        public bool Add(TableAddPosition position, int count)
        {
            int row = table.owner.currentCell(table).Y + (position == TableAddPosition.After ? 1 : 0);
            for (int i = 0; i < count; i++)
                table.cells.Insert(row, Table.newRow(table.cells[0].Count));
            table.owner.changed();
            return true;
        }

        public bool Remove()
        {
            if (table.cells.Count < 2) return false;
            table.cells.RemoveAt(table.owner.currentCell(table).Y);
            table.owner.changed();
            return true;
        }
    }

    public class TableColumnCollection
    {
        private Table table;
        internal TableColumnCollection(Table table) { this.table = table; }

        public int Count { get { return table.cells[0].Count; } }

        public bool Add(TableAddPosition position)
        {
            int column = table.owner.currentCell(table).X + (position == TableAddPosition.After ? 1 : 0);
            foreach (List<List<object>> row in table.cells)
                row.Insert(column, new List<object>());
            table.owner.changed();
            return true;
        }

        public bool Remove()
        {
            if (Count < 2) return false;
            int column = table.owner.currentCell(table).X;
            foreach (List<List<object>> row in table.cells)
                row.RemoveAt(column);
            table.owner.changed();
            return true;
        }
    }

    public class TextFieldCollection : IEnumerable
    {
        private TextControl owner;
        internal TextFieldCollection(TextControl owner) { this.owner = owner; }

        /// <summary>Inserts the field at the input position.</summary>
        public bool Add(TextField textField)
        {
            textField.owner = owner;
            owner.insert(textField, false);
            return true;
        }

        public void Remove(TextField textField)
        {
            owner.remove(textField);
        }

        /// <summary>The field at the input position, or null.</summary>
        public TextField GetItem()
        {
            return owner.itemAtInput() as TextField;
        }

        public IEnumerator GetEnumerator() { return owner.all<TextField>().GetEnumerator(); }
    }

    public class TableCollection : IEnumerable
    {
        private TextControl owner;
        internal TableCollection(TextControl owner) { this.owner = owner; }

        public int Count { get { return owner.all<Table>().Count; } }

        public bool Add(int rows, int columns)
        {
            return Add(rows, columns, 0);
        }

        public bool Add(int rows, int columns, int id)
        {
            owner.insert(new Table(owner, Math.Max(1, rows), Math.Max(1, columns), id), true);
            return true;
        }

        /// <summary>Removes the table at the input position.</summary>
        public bool Remove()
        {
            Table t = GetItem();
            if (t == null) return false;
            owner.remove(t);
            return true;
        }

        /// <summary>The table at the input position, or null.</summary>
        public Table GetItem()
        {
            return owner.tableAtInput();
        }

        public IEnumerator GetEnumerator() { return owner.all<Table>().GetEnumerator(); }
    }

    public class ImageCollection : IEnumerable
    {
        private TextControl owner;
        internal ImageCollection(TextControl owner) { this.owner = owner; }

        /// <summary>
        /// This stub ignores location and insertionMode and inserts the image at the input
        /// position. TX Text Control uses them to place the image at the given location in the
        /// given mode.
        /// </summary>
        public bool Add(Image image, Point location, ImageInsertionMode insertionMode)
        {
            owner.insert(image, true);
            return true;
        }

        public IEnumerator GetEnumerator() { return owner.all<Image>().GetEnumerator(); }
    }
}
