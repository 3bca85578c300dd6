/*
 * Keeps a document template in memory and moves it to and from an XML file: the template's name,
 * an ordered list of named SQL commands, and the text-control document bytes stored as base64.
 * cCommonConnection chooses a path by cnnType and casts the untyped connection to an OleDb, MySQL
 * or ADO object to return readers, data sets, recordsets or column names. Errors in both classes
 * are caught and stored in lastError rather than thrown. frmDefault is a read-only document
 * viewer: setInfo stores the file, mode and format, then the Load handler opens the file and
 * either prints it and closes, or shows it maximized, optionally deleting the file afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using TXTextControl;
using System.IO;
using System.Xml;
using System.Drawing.Imaging;
using System.Drawing;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Drawing.Printing;
using MySql.Data.MySqlClient;
using ADODB;

namespace dsgnTemplateTXTC2
{
    #region cTXTemplate: Plantilla
    /// <summary>
    /// loadXML clears DTemplate before adding the commands it reads, so only the loaded file's
    /// commands remain.
    /// </summary>
    public class cTXTemplate
    {
        public string Name;
        /// <summary>
        /// Reset to empty at the start of getDocument, getXML and loadXML, and set to the exception
        /// message when they fail, so callers read it after a false, null or empty result.
        /// </summary>
        public string lastError = "";
        /// <summary>
        /// Raw bytes of the text-control document; getDocument base64-encodes them, and
        /// Convert.ToBase64String throws on null, so getDocument then returns null with lastError
        /// set.
        /// </summary>
        public byte[] TxControlContent = null;          //<--- TEXTCONTROL
        /// <summary>
        /// Holds cDTemplate items; getDocument writes them in list order, and getADTemplate
        /// searches them in the same order.
        /// </summary>
        public System.Collections.ArrayList DTemplate = new System.Collections.ArrayList();

        /// <summary>
        /// Set only by loadXML, and only after the whole file has been parsed without error.
        /// </summary>
        public string currFileName = "";
        /// <summary>
        /// Exceptions from XmlDocument.Save are not caught here; the result is false when
        /// getDocument fails (lastError holds why), else whether a file exists at fileName after
        /// the write.
        /// </summary>
        public bool save(string fileName)
        {
            System.Xml.XmlDocument document = getDocument();
            if (document == null) return false;
            document.Save(fileName);
            if (System.IO.File.Exists(fileName))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Builds TXTemplate(Name) holding Commands with one DTemplate(Name, Sql) per command, then
        /// Content holding Data(TxControlContent); any exception gives null with the message in
        /// lastError.
        /// </summary>
        private System.Xml.XmlDocument getDocument()
        {
            try
            {
                lastError = "";
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                // The declaration is appended first, so the element appended next becomes
                // DocumentElement, which the following lines use as root.
                document.AppendChild(document.CreateXmlDeclaration("1.0", "UTF-8", ""));
                document.AppendChild(document.CreateElement("", "TXTemplate", ""));

                System.Xml.XmlElement root = document.DocumentElement;
                root.SetAttribute("Name", toUTF8(this.Name));

                System.Xml.XmlElement dTemp = document.CreateElement("Commands");
                root.AppendChild(dTemp);

                foreach (cDTemplate t in this.DTemplate)
                {
                    System.Xml.XmlElement dtMp = document.CreateElement("DTemplate");
                    dtMp.SetAttribute("Name", toUTF8(t.Name));
                    dtMp.SetAttribute("Sql", toUTF8(t.Sql));
                    dTemp.AppendChild(dtMp);
                }

                System.Xml.XmlElement content = document.CreateElement("Content");
                root.AppendChild(content);

                System.Xml.XmlElement dData = document.CreateElement("Data");
                // Base64 turns the bytes into attribute-safe text; for example the bytes 1, 2, 3
                // are written as "AQID".
                dData.SetAttribute("TxControlContent",Convert.ToBase64String(this.TxControlContent));
                content.AppendChild(dData);


                return document;
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// If getDocument fails it returns null, and reading InnerXml then throws; the catch here
        /// replaces lastError with that new message and returns an empty string.
        /// </summary>
        public string getXML()
        {
            try
            {
                lastError = "";
                System.Xml.XmlDocument doc = this.getDocument();
                return doc.InnerXml;
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                return "";
            }
        }
        /// <summary>
        /// Finds each element with getElement, which ignores case and searches at any depth; a
        /// missing element or attribute leads to a null reference, which the catch turns into false
        /// with the message in lastError.
        /// </summary>
        public bool loadXML(string fileName)
        {
            try
            {
                lastError = "";
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                document.Load(fileName);
                // The document's child nodes include the XML declaration, whose name does not
                // match, so the search continues to the root element.
                System.Xml.XmlNode root = getElement("TXTemplate", document.ChildNodes);
                this.Name = fromUTF8(root.Attributes.GetNamedItem("Name").Value);

                System.Xml.XmlNode childs = getElement("Commands", root.ChildNodes);
                DTemplate.Clear();
                // Every child node of Commands is read as a command, whatever its element name,
                // and each must carry Name and Sql attributes.
                foreach (System.Xml.XmlNode node in childs.ChildNodes)
                {
                    cDTemplate DT = new cDTemplate();
                    DT.Name = fromUTF8(node.Attributes.GetNamedItem("Name").Value);
                    DT.Sql = fromUTF8(node.Attributes.GetNamedItem("Sql").Value);
                    DTemplate.Add(DT);
                }
                System.Xml.XmlNode oContent = getElement("Content", root.ChildNodes);
                // Data is searched only inside Content, so a Data element elsewhere in the file is
                // not picked up.
                System.Xml.XmlNode oData = getElement("Data", oContent.ChildNodes);
                //TxControl
                this.TxControlContent = Convert.FromBase64String(oData.Attributes.GetNamedItem("TxControlContent").Value);
                this.currFileName = fileName;
                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Depth-first search in document order: each node is compared case-insensitively, and its
        /// children are searched before its next sibling, so the first match in that order wins;
        /// returns null when nothing matches.
        /// </summary>
        private XmlNode getElement(string nodeName, XmlNodeList childs)
        {
            foreach (XmlNode node in childs)
            {
                if (node.Name.ToLower() == nodeName.ToLower())
                {
                    //encontró <...>
                    return node;
                }
                else //probar sus childs
                {
                    if (node.ChildNodes.Count > 0)
                    {
                        XmlNode childnode = getElement(nodeName, node.ChildNodes);
                        if (childnode != null)
                        {
                            return childnode;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Case-insensitive linear search that returns the first command with a matching name, so
        /// with duplicate names only the first is reachable; returns null when there is none. A
        /// null sName throws here, since nothing is caught.
        /// </summary>
        public cDTemplate getADTemplate(string sName)
        {
            foreach (cDTemplate oDTemplate in this.DTemplate)
            {
                if (oDTemplate.Name.ToLower() == sName.ToLower())
                {
                    return oDTemplate;
                }
            }
            return null;
        }
        /// <summary>
        /// Encodes the text to UTF-8 bytes and decodes them again. The UTF8Encoding default
        /// replaces unpaired surrogates with U+FFFD, and a null input throws, which makes
        /// getDocument return null.
        /// </summary>
        private string toUTF8(string stext)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            Byte[] encodedBytes = encoding.GetBytes(stext);//stext utf8
            return encoding.GetString(encodedBytes);
        }
        /// <summary>
        /// Returns its argument unchanged, so loaded attribute values are used exactly as the XML
        /// parser decoded them.
        /// </summary>
        private string fromUTF8(string stext)
        {
            return stext;
        }
    }

    /// <summary>
    /// One named SQL command of a template; the name is the key used by getADTemplate.
    /// </summary>
    public class cDTemplate
    {
        public string Name; //Nombre del comando
        public string Sql;  //Instrucción SQL del comando
    }
    #endregion

    #region Clase cCommonConnection
    /// <summary>
    /// Conector para que sirva para varias connections de .Net como: oledb, mysql, adodb (classic asp)
    /// </summary>
    public partial class cCommonConnection
    {
        /// <summary>
        /// cOledb through cSQLClient take the implicit values 0 to 3, and cADODB is 100. Only
        /// cOledb, cMySQL and cADODB have working paths; cODBC and cSQLClient set lastError to "No
        /// implementado" and return null.
        /// </summary>
        public enum enumConnectionType
        {
            cOledb,
            cODBC,
            cMySQL,
            cSQLClient,
            cADODB = 100
        }

        /// <summary>
        /// Must describe the object actually held in connection, because each method casts
        /// connection according to this value; a mismatch raises InvalidCastException, which is
        /// caught into lastError.
        /// </summary>
        public cCommonConnection.enumConnectionType cnnType= cCommonConnection.enumConnectionType.cOledb;
        /// <summary>
        /// object? Aquí puede recibir un OleDbConnection, MySqlConnection o ADODB.Connection
        /// </summary>
        public object connection;
        /// <summary>
        /// Reset at the start of each query method and overwritten by caught exception messages or
        /// the unsupported-type messages.
        /// </summary>
        public string lastError = "";

        /// <summary>
        /// Devuelve el System.type equivalente a un ADOType, para enviar como tipo de campo al datatable
        /// </summary>
        /// <param name="adotype"></param>
        /// <returns></returns>
        public Type getTypeOfADOType(DataTypeEnum adotype)
        {
            //https://msdn.microsoft.com/es-es/library/ms403257(v=vs.100).aspx
            //https://msdn.microsoft.com/es-es/library/microsoft.visualbasic.vartype.aspx
            switch (adotype)
            {
                case DataTypeEnum.adBoolean: return typeof(bool);

                case DataTypeEnum.adChar: return typeof(Char);

                // adCurrency and adDecimal both map to decimal.
                case DataTypeEnum.adCurrency: return typeof(decimal);

                // The four date and time kinds all map to DateTime.
                case DataTypeEnum.adDate:
                case DataTypeEnum.adDBDate:
                case DataTypeEnum.adDBTime:
                case DataTypeEnum.adDBTimeStamp: return typeof(DateTime);

                case DataTypeEnum.adDecimal: return typeof(decimal);

                case DataTypeEnum.adDouble: return typeof(double);

                case DataTypeEnum.adInteger: return typeof(int);

                case DataTypeEnum.adBigInt: return typeof(long);

                // adNumeric maps to double, while adDecimal above maps to decimal.
                case DataTypeEnum.adNumeric: return typeof(double);

                case DataTypeEnum.adSingle: return typeof(Single);

                case DataTypeEnum.adSmallInt: return typeof(short);

                // adTinyInt maps to Int16, and adUnsignedTinyInt below maps to UInt16, so both
                // tiny kinds map to 16-bit types.
                case DataTypeEnum.adTinyInt: return typeof(short);

                case DataTypeEnum.adUnsignedBigInt: return typeof(UInt64);

                case DataTypeEnum.adUnsignedInt: return typeof(UInt32);

                case DataTypeEnum.adUnsignedSmallInt: return typeof(UInt16);

                case DataTypeEnum.adUnsignedTinyInt: return typeof(UInt16);

                // These kinds, including GUID, binary, variant and file time, map to string, the
                // same as any kind not listed, which falls through to the last line.
                case DataTypeEnum.adBSTR:
                case DataTypeEnum.adChapter:
                case DataTypeEnum.adEmpty:
                case DataTypeEnum.adError:
                case DataTypeEnum.adFileTime:
                case DataTypeEnum.adGUID:
                case DataTypeEnum.adIDispatch:
                case DataTypeEnum.adIUnknown:
                case DataTypeEnum.adLongVarBinary:
                case DataTypeEnum.adLongVarChar:
                case DataTypeEnum.adLongVarWChar:
                case DataTypeEnum.adVarChar:
                case DataTypeEnum.adVarNumeric:
                case DataTypeEnum.adVarWChar:
                case DataTypeEnum.adVariant:
                    return typeof(string);
            }
            return typeof(string);
        }

        /// <summary>
        /// oSqlResult must be the object returned by getASQLResult under the same cnnType, because
        /// it is cast by that value; failures go to lastError, and the ODBC and SQL Client types
        /// close nothing.
        /// </summary>
        public void closeThis(object oSqlResult)
        {
            try
            {
                switch (cnnType)
                {
                    case enumConnectionType.cOledb: ((OleDbDataReader)oSqlResult).Close(); break;
                    case enumConnectionType.cODBC: this.lastError = "No implementado"; break;
                    case enumConnectionType.cMySQL: ((MySqlDataReader)oSqlResult).Close(); break;
                    case enumConnectionType.cSQLClient: this.lastError = "No implementado"; break;
                    case enumConnectionType.cADODB: ((Recordset)oSqlResult).Close(); break;
                }
            }
            catch (Exception ex)
            {
                this.lastError = ex.Message;
            }
        }

        /// <summary>
        /// The single entry point for a result: ADO gets a recordset with a client-side cursor, and
        /// the other types go to getDataReader, which returns null for ODBC and SQL Client. Release
        /// the result with closeThis.
        /// </summary>
        public object getASQLResult(string sql)
        {
            this.lastError = "";
            switch (this.cnnType)
            {
                case enumConnectionType.cOledb:     return this.getDataReader(sql);
                case enumConnectionType.cODBC:      return this.getDataReader(sql);
                case enumConnectionType.cMySQL:     return this.getDataReader(sql);
                case enumConnectionType.cSQLClient: return this.getDataReader(sql);
                case enumConnectionType.cADODB:     return this.getADORecordset(sql, CursorLocationEnum.adUseClient);
            }
            return null;

        }

        public object getDataReader(string sql)
        {
            return this.getDataReader(sql, null);
        }

        /// <summary>
        /// Returns an open reader bound to the connection, or null with lastError set. trans is
        /// attached only in the OleDb branch and must then be an OleDbTransaction.
        /// </summary>
        public object getDataReader(string sql, object trans)
        {
            try
            {
                this.lastError = "";
                switch (this.cnnType)
                {
                    case enumConnectionType.cOledb:
                        OleDbCommand oCommand_oledb;
                        oCommand_oledb = ((OleDbConnection)this.connection).CreateCommand();
                        // OleDb refuses to run a command on a connection with a pending local
                        // transaction unless the command carries that transaction, so it is set
                        // before ExecuteReader.
                        if (trans != null) oCommand_oledb.Transaction = (OleDbTransaction)trans;
                        oCommand_oledb.CommandType = System.Data.CommandType.Text;
                        oCommand_oledb.CommandText = sql;
                        return oCommand_oledb.ExecuteReader();

                    case enumConnectionType.cODBC:
                        this.lastError = "No implementado";
                        break;

                    case enumConnectionType.cMySQL:

                        MySqlCommand oCommand_mysql = ((MySqlConnection)this.connection).CreateCommand();
                        oCommand_mysql.CommandType = System.Data.CommandType.Text;
                        oCommand_mysql.CommandText = sql;
                        return oCommand_mysql.ExecuteReader();

                    case enumConnectionType.cSQLClient:

                        this.lastError = "No implementado";
                        break;

                    case enumConnectionType.cADODB:
                        // ADO has no data reader here, so the message points the caller to
                        // getADORecordset.
                        this.lastError = "Error. Utilice getADORecordset() para ADODB.Connection";
                        return null;
                }
                return null;
            }
            catch (Exception ex)
            {
                this.lastError = ex.Message;
                return null;
            }
        }

        public System.Data.DataSet getDataSet(string sql)
        {
            return this.getDataSet(sql, null);
        }

        /// <summary>
        /// The adapter's Fill adds one DataTable per result set of the query. ODBC, SQL Client and
        /// ADO return null with lastError set, as does any failure.
        /// </summary>
        public System.Data.DataSet getDataSet(string sql, object trans)
        {
            //http://www.java2s.com/Code/CSharp/Database-ADO.net/populatetweodbcconnection.htm

            try
            {
                this.lastError = "";
                System.Data.DataSet dataset = null;

                switch (this.cnnType)
                {
                    case enumConnectionType.cOledb:

                        OleDbCommand oCommand_oledb;
                        oCommand_oledb = ((OleDbConnection)this.connection).CreateCommand();
                        oCommand_oledb.CommandType = System.Data.CommandType.Text;
                        oCommand_oledb.CommandText = sql;
                        if (trans != null) oCommand_oledb.Transaction = (OleDbTransaction)trans;

                        OleDbDataAdapter da_oledb;
                        da_oledb = new OleDbDataAdapter(oCommand_oledb);

                        dataset = new System.Data.DataSet();
                        da_oledb.Fill(dataset);

                        return dataset;

                    case enumConnectionType.cODBC:

                        this.lastError = "No implementado";
                        break;

                    case enumConnectionType.cMySQL:

                        MySqlDataAdapter da_mysql;
                        // The MySQL adapter is built directly from the SQL text and the
                        // connection; trans is not passed to it.
                        da_mysql = new MySqlDataAdapter(sql, (MySqlConnection)this.connection);

                        dataset = new System.Data.DataSet();
                        da_mysql.Fill(dataset);

                        return dataset;

                    case enumConnectionType.cSQLClient:

                        this.lastError = "No implementado";
                        break;

                    case enumConnectionType.cADODB:
                        this.lastError = "Error. Imposible ejecutar para ADODB.Connection";
                        return null;
                }

                return null;
            }
            catch (Exception ex)
            {
                this.lastError = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Solo devuelve la lista de los nombres de los campos según el parámetro sql
        /// Utiliza el CursorLocation Client para permitir el desplazamiento en memoria
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public System.Collections.ArrayList getJustFieldsName(string sql)
        {
            try
            {
                this.lastError = "";
                // Stays null for ODBC and SQL Client, so those types return null along with the
                // message in lastError.
                System.Collections.ArrayList oList = null;

                switch (this.cnnType)
                {
                    case enumConnectionType.cOledb: 
                        OleDbDataReader reader_oledb;
                        // Runs the full query only to read its column metadata; a null reader
                        // means getDataReader failed, and its message is kept in lastError.
                        reader_oledb = (OleDbDataReader)this.getDataReader(sql);
                        if (reader_oledb == null) return null;

                        oList = new System.Collections.ArrayList();
                        // Names are added in column ordinal order; for example "SELECT a, b FROM
                        // t" gives the list a, b.
                        for (int i = 0; i < reader_oledb.FieldCount; i++)
                        {
                            oList.Add(reader_oledb.GetName(i));
                        }

                        // The reader is closed before returning so it does not stay open on the
                        // shared connection.
                        reader_oledb.Close();
                        reader_oledb.Dispose();
                        reader_oledb = null;

                        break;

                    case enumConnectionType.cODBC:
                        this.lastError = "No implementado";

                        break;

                    case enumConnectionType.cMySQL: 
                        MySqlDataReader reader_mysql;
                        reader_mysql = (MySqlDataReader)this.getDataReader(sql);
                        if (reader_mysql == null) return null;

                        oList = new System.Collections.ArrayList();
                        for (int i = 0; i < reader_mysql.FieldCount; i++)
                        {
                            oList.Add(reader_mysql.GetName(i));
                        }

                        reader_mysql.Close();
                        reader_mysql.Dispose();
                        reader_mysql = null;

                        break;

                    case enumConnectionType.cSQLClient:
                        this.lastError = "No implementado";

                        break;

                    case enumConnectionType.cADODB:
                        Recordset oAdoRs;
                        // Uses the same client-side cursor as getASQLResult.
                        oAdoRs = this.getADORecordset(sql, CursorLocationEnum.adUseClient);
                        if (oAdoRs == null) return null;

                        oList = new System.Collections.ArrayList();
                        foreach (ADODB.Field oField in oAdoRs.Fields)
                        {
                            oList.Add(oField.Name);
                        }

                        // The recordset is closed once its field names have been copied.
                        oAdoRs.Close();
                        oAdoRs = null;

                        break;
                }

                return oList;
            }
            catch (Exception ex)
            {
                this.lastError = ex.Message;
                return null;
            }
        }
    }

    #endregion
    
    #region frmDefault

    /// <summary>
    /// The text control is read-only in page view, with rulers and a status bar; the toolbar offers
    /// save, print, copy and a zoom box whose list runs from 200 down to 10 and starts at 100.
    /// </summary>
    public class frmDefault : Form
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides the layout, this wires the Click, SelectedIndexChanged, KeyPress, Zoomed and
        /// Load handlers below.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDefault));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.guardarToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.imprimirToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.copiarToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsZoom = new System.Windows.Forms.ToolStripComboBox();
            this.textControlOnWindow = new TXTextControl.TextControl();
            this.rulerBar2 = new TXTextControl.RulerBar();
            this.rulerBar1 = new TXTextControl.RulerBar();
            this.statusBar1 = new TXTextControl.StatusBar();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.guardarToolStripButton,
            this.imprimirToolStripButton,
            this.toolStripSeparator,
            this.copiarToolStripButton,
            this.toolStripSeparator2,
            this.tsZoom});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(207, 25);
            this.toolStrip1.TabIndex = 11;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // guardarToolStripButton
            // 
            this.guardarToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.guardarToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("guardarToolStripButton.Image")));
            this.guardarToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.guardarToolStripButton.Name = "guardarToolStripButton";
            this.guardarToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.guardarToolStripButton.Text = "&Guardar";
            this.guardarToolStripButton.Click += new System.EventHandler(this.guardarToolStripButton_Click);
            // 
            // imprimirToolStripButton
            // 
            this.imprimirToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.imprimirToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("imprimirToolStripButton.Image")));
            this.imprimirToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.imprimirToolStripButton.Name = "imprimirToolStripButton";
            this.imprimirToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.imprimirToolStripButton.Text = "&Imprimir";
            this.imprimirToolStripButton.Click += new System.EventHandler(this.imprimirToolStripButton_Click);
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            this.toolStripSeparator.Size = new System.Drawing.Size(6, 25);
            // 
            // copiarToolStripButton
            // 
            this.copiarToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.copiarToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("copiarToolStripButton.Image")));
            this.copiarToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.copiarToolStripButton.Name = "copiarToolStripButton";
            this.copiarToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.copiarToolStripButton.Text = "&Copiar";
            this.copiarToolStripButton.Click += new System.EventHandler(this.copiarToolStripButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsZoom
            // 
            this.tsZoom.Items.AddRange(new object[] {
            "200",
            "150",
            "125",
            "100",
            "90",
            "75",
            "50",
            "25",
            "10"});
            this.tsZoom.Name = "tsZoom";
            this.tsZoom.Size = new System.Drawing.Size(75, 25);
            this.tsZoom.Text = "100";
            this.tsZoom.SelectedIndexChanged += new System.EventHandler(this.tsZoom_SelectedIndexChanged);
            this.tsZoom.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tsZoom_KeyPress);
            // 
            // textControlOnWindow
            // 
            this.textControlOnWindow.AllowDrag = true;
            this.textControlOnWindow.AllowDrop = true;
            this.textControlOnWindow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textControlOnWindow.EditMode = TXTextControl.EditMode.ReadOnly;
            this.textControlOnWindow.Font = new System.Drawing.Font("Arial", 10F);
this.textControlOnWindow.Location=new System.Drawing.Point(25, 50);
            this.textControlOnWindow.Name = "textControlOnWindow";
            this.textControlOnWindow.PageMargins.Bottom = 79;
            this.textControlOnWindow.PageMargins.Left = 79;
            this.textControlOnWindow.PageMargins.Right = 79;
            this.textControlOnWindow.PageMargins.Top = 79;
            this.textControlOnWindow.Size = new System.Drawing.Size(182, 36);
            this.textControlOnWindow.TabIndex = 12;
            this.textControlOnWindow.ViewMode = TXTextControl.ViewMode.PageView;
            this.textControlOnWindow.Zoomed += new System.EventHandler(this.textControlOnWindow_Zoomed);
            // 
            // rulerBar2
            // 
            this.rulerBar2.Alignment = TXTextControl.RulerBarAlignment.Vertical;
            this.rulerBar2.Dock = System.Windows.Forms.DockStyle.Left;
            this.rulerBar2.Location = new System.Drawing.Point(0, 50);
            this.rulerBar2.Name = "rulerBar2";
            this.rulerBar2.Size = new System.Drawing.Size(25, 0);
            this.rulerBar2.TabIndex = 13;
            this.rulerBar2.Text = "rulerBar2";
            // 
            // rulerBar1
            // 
            this.rulerBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.rulerBar1.Location = new System.Drawing.Point(0, 25);
            this.rulerBar1.Name = "rulerBar1";
            this.rulerBar1.Size = new System.Drawing.Size(207, 25);
            this.rulerBar1.TabIndex = 14;
            this.rulerBar1.Text = "rulerBar1";
            // 
            // statusBar1
            // 
            this.statusBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusBar1.Location = new System.Drawing.Point(0, 5);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Size = new System.Drawing.Size(207, 19);
            this.statusBar1.TabIndex = 15;
            // 
            // frmDefault
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(207, 24);
            this.Controls.Add(this.textControlOnWindow);
            this.Controls.Add(this.rulerBar2);
            this.Controls.Add(this.rulerBar1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusBar1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmDefault";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Visualización de documento";
            this.Load += new System.EventHandler(this.frmDefault_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #region ControlsAdd

        private ToolStrip toolStrip1;
        private ToolStripButton guardarToolStripButton;
        private ToolStripButton imprimirToolStripButton;
        private ToolStripSeparator toolStripSeparator;
        private ToolStripButton copiarToolStripButton;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripComboBox tsZoom;
        /// <summary>
        /// The control that every handler in this form loads, prints, copies, saves and zooms.
        /// </summary>
        private TXTextControl.TextControl textControlOnWindow;
        private RulerBar rulerBar2;
        private RulerBar rulerBar1;
        private TXTextControl.StatusBar statusBar1;
        #endregion

        /// <summary>
        /// This and the next three fields keep their defaults until setInfo runs, and only
        /// frmDefault_Load reads them.
        /// </summary>
        private string fileName="";
        private bool justPrint = false;
        private StreamType streamType= StreamType.All;
        private bool deleteFileAfterLoad = false;

        public frmDefault(){
            InitializeComponent();
        }
        /// <summary>
        /// Una vez llamado el método frmDefault.ShowDialog(), ejecuta frmDefault_Load(), por eso el llamado se debe hacer antes
        /// </summary>
        /// <param name="mFileName"></param>
        /// <param name="mJustPrint"></param>
        /// <param name="mStreamType"></param>
        public void setInfo(string mFileName, bool mJustPrint, StreamType mStreamType,  bool mdeleteFileAfterLoad)
        {
            // Only stores the values; once the form has loaded, later changes have no effect.
            this.fileName = mFileName;
            this.justPrint = mJustPrint;
            this.streamType = mStreamType;
            this.deleteFileAfterLoad = mdeleteFileAfterLoad;
        }
        /// <summary>
        /// Opens fileName in the chosen format, then either prints and closes or shows the document
        /// maximized, and finally deletes the file if asked. A missing file closes the form
        /// silently; any other failure shows a message and closes it.
        /// </summary>
        private void frmDefault_Load(object sender, EventArgs e) 
        {
            try
            {
                // An empty or wrong path makes File.Exists false, so the form closes without any
                // message.
                if (!System.IO.File.Exists(fileName))
                {
                    this.Close();
                    return;
                }
                this.textControlOnWindow.Load(fileName, streamType);

                if (justPrint)
                {
                    this.Text ="Imprimiendo";
                    // A new PrintDocument with default settings is used; the job is named after
                    // the file without its extension, so a path ending in report.rtf gives report.
                    System.Drawing.Printing.PrintDocument pd = new PrintDocument();
                    pd.DocumentName = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    this.textControlOnWindow.Print(pd);
                    // Close does not end this method, so the deletion step below still runs after
                    // printing.
                    this.Close();
                }
                else
                {
                    this.WindowState = FormWindowState.Maximized;
                }

                // The document is already in the control at this point, so deleting the file keeps
                // what is shown; a failed delete is ignored.
                if (deleteFileAfterLoad) 
                {
                    try 
                    {
                        System.IO.File.Delete(fileName);
                    }
                    catch (Exception exd) { }
                }

            }
            catch (Exception ex) 
            {
                // An exception from loading or printing skips the deletion step as well.
                MessageBox.Show(ex.Message, "Visualización", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.Close();
            }
        }

        /// <summary>
        /// Copies the control's current selection; any exception is ignored.
        /// </summary>
        private void copiarToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {                
                this.textControlOnWindow.Copy();
            }
            catch (Exception ex) 
            {               
            }
        }

        private void imprimirToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The file name without its extension is passed as the document name; a failure is
                // shown to the user.
                this.textControlOnWindow.Print(System.IO.Path.GetFileNameWithoutExtension(fileName));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Visualización", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void guardarToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                // An exception from saving is shown to the user.
                this.textControlOnWindow.Save();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Visualización", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Convert.ToInt32 parses the box text; text that does not parse, such as an empty box,
        /// throws, the exception is ignored and the zoom is left unchanged.
        /// </summary>
        private void setTextControlZoom()
        {
            try
            {
                this.textControlOnWindow.ZoomFactor = System.Convert.ToInt32(this.tsZoom.Text);
            }
            catch (Exception ex) 
            {            
            }
        }
        private void tsZoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            setTextControlZoom();            
        }

        /// <summary>
        /// Only digits and backspace reach the box. Typing 1, 5, 0 and then pressing Enter applies
        /// a zoom of 150.
        /// </summary>
        private void tsZoom_KeyPress(object sender, KeyPressEventArgs e)
        {

            // The typed value is applied before the checks below, which replace the Enter key with
            // '\0' because it is not a digit.
            if (e.KeyChar == (char)13)
            {
                setTextControlZoom();
            }

            // Returns early so the backspace key is not blanked by the digit filter below.
            if (e.KeyChar == 8) { return; }//backspace

            string sZkey = "0123456789";
            // Setting KeyChar to '\0' stops the key from reaching the box.
            if (!sZkey.Contains(e.KeyChar.ToString())) { e.KeyChar = '\0'; }
        }

        /// <summary>
        /// Copies the control's zoom into the box, so a zoom changed on the control itself also
        /// shows in the toolbar.
        /// </summary>
        private void textControlOnWindow_Zoomed(object sender, EventArgs e)
        {
            try
            {
                this.tsZoom.Text = this.textControlOnWindow.ZoomFactor.ToString();
            }
            catch (Exception ex) {               
            }

        }
    }
#endregion
}
