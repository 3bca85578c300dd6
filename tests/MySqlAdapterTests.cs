/*
 * Tests the MySQL data adapter through its four services: access (connect, setDB, logIn, ping),
 * definition (databases, tables, fields, indexes), manipulation (save, load, delete, locks,
 * transactions) and queries run from an XML command catalog. Cliente, Pedido and Partida are
 * entity classes whose fields match the tables the MySqlDatabase fixture creates, with Pedido
 * pointing to a Cliente and owning Partida children. The fixture builds one fresh database for the
 * test class, logs in as ADMIN and is shared by every test, so expected counts rest on the names
 * and amounts each test inserts. Some checks bypass the adapter and read the tables with plain
 * SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using talnoza.Data.DataAccess;
using talnoza.Data.DataModel;
using talnoza.Data.MySqlAdapter;
using Xunit;

namespace tests
{
    public class Cliente : Entity
    {
        /// <summary>
        /// The base name is the table; the declared fields must match the columns the fixture adds
        /// to cliente.
        /// </summary>
        public Cliente() : base("cliente")
        {
            addField(fieldTypes.String, "nombre", true, false);
            addField(fieldTypes.Decimal, "credito", true, false);
        }
        /// <summary>
        /// Typed properties cast the field looked up by name, so a wrong field class fails the cast
        /// at run time.
        /// </summary>
        public string nombre { get { return ((stringField)this["nombre"]).value; } set { ((stringField)this["nombre"]).value = value; } }
    }

    public class Pedido : Entity
    {
        public Pedido() : base("pedido")
        {
            addField(fieldTypes.String, "folio", false, false);
            addField(fieldTypes.Date, "fecha", true, false);
            ((entityField)addField(fieldTypes.Relationship, "cliente", true, false)).entity = "cliente";
            // Children are partida rows whose pedido column holds this order's key; Partida
            // declares that pedido relationship back.
            Childs c = (Childs)addField(fieldTypes.Childs, "partidas", true, false);
            c.childsEntityType = "partida";
            c.childsEntityFKey = "pedido";
        }
        public string folio { get { return ((stringField)this["folio"]).value; } set { ((stringField)this["folio"]).value = value; } }
        public Entity cliente { get { return (Entity)((entityField)this["cliente"]).value; } set { ((entityField)this["cliente"]).value = value; } }
        public Childs partidas { get { return (Childs)this["partidas"]; } }
    }

    public class Partida : Entity
    {
        public Partida() : base("partida")
        {
            addField(fieldTypes.String, "articulo", true, false);
            addField(fieldTypes.Integer, "cantidad", true, false);
            ((entityField)addField(fieldTypes.Relationship, "pedido", true, false)).entity = "pedido";
        }
        public int? cantidad { get { return ((intField)this["cantidad"]).value; } set { ((intField)this["cantidad"]).value = value; } }
    }

    /// <summary>A fresh database with the system tables and the sample tables, logged in as ADMIN.</summary>
    public class MySqlDatabase : IDisposable
    {
        public const string Commands = "<commands><command id=\"clientes\">SELECT nombre FROM cliente WHERE nombre LIKE @patron ORDER BY nombre</command>"
            + "<command id=\"contar\" engine=\"MY_SQL\">SELECT COUNT(*) FROM cliente WHERE credito &gt;= @minimo</command>"
            + "<command id=\"contar\" engine=\"MSAccess\">SELECT 0</command>"
            + "<command id=\"renombrar\">UPDATE cliente SET nombre=@nuevo WHERE sys_pk=@pk</command></commands>";
        public string Name = Db.NewName("t007_");
        public MySqlEngine Engine;
        public MySqlAccess Access;
        public MySqlDefinition Definition;

        public MySqlDatabase()
        {
            Engine = new MySqlEngine(Commands, 1) { Host = Db.Host, userName = Db.User, PWD = Db.Pwd, StringParameters = "SslMode=None" };
            Access = new MySqlAccess();
            // Each step's exception text is the failure message, so a broken server setup shows
            // its cause.
            Assert.True(Access.connect(Engine), "" + Access.LastException.Exception);
            Definition = (MySqlDefinition)Access.getDataDefinition();
            Assert.True(Definition.createDatabase(Name), "" + Access.LastException.Exception);
            // ADMIN with an empty password is accepted on the freshly created database.
            Assert.True(Access.logIn("ADMIN", "", "tests"));
            Assert.True(Definition.createTable("cliente") && Definition.createTable("pedido") && Definition.createTable("partida"));
            Assert.True(Definition.addFields("cliente", new List<object> { new stringFieldDef("nombre", 80), new decimalFieldDef("credito", 12, 2) }));
            Assert.True(Definition.addFields("pedido", new List<object> { new stringFieldDef("folio", 10) { required = true }, new dateFieldDef("fecha"), new entityFieldDef("cliente", "cliente") }), "" + Access.LastException.Exception);
            Assert.True(Definition.addFields("partida", new List<object> { new stringFieldDef("articulo", 40), new intFieldDef("cantidad"), new entityFieldDef("pedido", "pedido") }));
        }

        public void Dispose()
        {
            // The drop goes through the still-open connection, so disconnect comes last.
            Definition.dropDatabase(Name);
            Access.disconnect();
        }
    }

    public class MySqlAdapterTests : IClassFixture<MySqlDatabase>
    {
        MySqlDatabase db;
        MySqlManipulation dm;

        public MySqlAdapterTests(MySqlDatabase db)
        {
            this.db = db;
            dm = (MySqlManipulation)db.Access.getDataManipulation();
        }

        static MySqlEngine engine(string pwd)
        {
            // An empty command catalog is enough for the connection tests; the password is passed
            // in so the failing path can be tried.
            return new MySqlEngine("", 1) { Host = Db.Host, userName = Db.User, PWD = pwd, StringParameters = "SslMode=None" };
        }

        Cliente nuevoCliente(string nombre, decimal credito)
        {
            Cliente c = new Cliente { nombre = nombre };
            ((decimalField)c["credito"]).value = credito;
            Assert.True(dm.save(c), "" + db.Access.LastException.Exception);
            return c;
        }

        [Fact]
        public void ConnectAndSetDB()
        {
            MySqlAccess a = new MySqlAccess();
            // A wrong password makes connect return false and keeps the cause in LastException.
            Assert.False(a.connect(engine("mala")));
            Assert.NotNull(a.LastException.Exception);

            Assert.True(a.connect(engine(Db.Pwd)));
            Assert.True(a.setDB(db.Name));
            Assert.False(a.setDB("no_existe_" + db.Name));
            Assert.True(a.disconnect());
        }

        [Fact]
        public void CreateDatabaseMakesTheSystemTablesAndCatalog()
        {
            MySqlAccess a = new MySqlAccess();
            Assert.True(a.connect(engine(Db.Pwd)));
            MySqlDefinition d = (MySqlDefinition)a.getDataDefinition();
            string name = Db.NewName("t007c_");
            Assert.True(d.createDatabase(name));
            DataTable cat = sql(name, "SELECT objectname FROM sys_catalog ORDER BY sys_pk");
            // createDatabase is expected to register eleven system objects in this order, the
            // catalog itself first.
            Assert.Equal(new[] { "sys_catalog", "tuser", "profile", "sitem", "usergroup", "user_usergroup_", "qryGroupProfile", "qryUserProfile", "qryUsersByGroup", "sys_session", "sys_lockinfo" },
                cat.Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray());
            // A second create of the same name fails, and after the drop setDB can no longer reach
            // it.
            Assert.False(d.createDatabase(name));
            Assert.True(d.dropDatabase(name));
            Assert.False(a.setDB(name));
        }

        static DataTable sql(string database, string text)
        {
            DataTable t = new DataTable();
            // Bypasses the adapter with its own connection; Fill also runs statements that return
            // no rows, which lets a test create and fill a table.
            new MySql.Data.MySqlClient.MySqlDataAdapter(text, "Server=" + Db.Host + ";User Id=" + Db.User + ";Password=" + Db.Pwd + ";SslMode=None;Database=" + database).Fill(t);
            return t;
        }

        [Fact]
        public void TableAndFieldDefinition()
        {
            MySqlDefinition d = db.Definition;
            Assert.True(d.createTable("tmp_def"));
            Assert.False(d.createTable("tmp_def"));
            Assert.True(d.addFields("tmp_def", new List<object> { new boolFieldDef("activo"), new shortFieldDef("s"), new longFieldDef("l"), new binaryFieldDef("foto", 100),
                new stringFieldDef("notas", 9000), new datetimeFieldDef("dt"), new timeFieldDef("t"), new stringFieldDef("clave", 5) { unique = true } }));
            Assert.False(d.addFields("tmp_def", new List<object>()));
            Assert.Equal("longtext", sql(db.Name, "SELECT DATA_TYPE FROM information_schema.COLUMNS WHERE TABLE_SCHEMA='" + db.Name + "' AND TABLE_NAME='tmp_def' AND COLUMN_NAME='notas'").Rows[0][0]);
            Assert.True(d.addIndex("tmp_def", "ix_s", "s, l", false));
            Assert.True(d.dropIndex("tmp_def", "ix_s"));
            // Dropping an index or a field that is already gone returns false.
            Assert.False(d.dropIndex("tmp_def", "ix_s"));
            Assert.True(d.dropField("tmp_def", "t"));
            Assert.False(d.dropField("tmp_def", "t"));
            // update_table refuses the table the adapter created, but on viejo, made by plain SQL,
            // it succeeds and the existing row gets sys_recver 0.
            Assert.False(d.update_table("tmp_def"));
            Assert.True(d.dropTable("tmp_def"));
            Assert.False(d.createTable("tmp_def"));

            sql(db.Name, "CREATE TABLE viejo (sys_pk int AUTO_INCREMENT PRIMARY KEY, x int); INSERT INTO viejo (x) VALUES (1);");
            Assert.True(d.update_table("viejo"));
            Assert.Equal(0, Convert.ToInt32(sql(db.Name, "SELECT sys_recver FROM viejo").Rows[0][0]));
        }

        [Fact]
        public void LogInPingAndLogOut()
        {
            MySqlAccess a = new MySqlAccess();
            Assert.True(a.connect(engine(Db.Pwd)) && a.setDB(db.Name));
            // ping is false until logIn succeeds.
            Assert.False(a.ping());
            Assert.False(a.logIn("ADMIN", "mala", "x"));
            Assert.Null(a.Session);
            // The user name also matches in lower case, and the session token has 32 characters.
            Assert.True(a.logIn("admin", "", "x"));
            Assert.Equal(32, a.Session.Token.Length);
            Assert.True(a.ping());
            // The fixture's own ADMIN session stops answering ping once the same user logs in
            // here.
            Assert.False(db.Access.ping());
            Assert.True(a.logOut());
            Assert.False(a.logOut());
        }

        [Fact]
        public void SaveInsertsThenUpdatesAndRefusesAStaleVersion()
        {
            Cliente c = nuevoCliente("Ana", 10m);
            Assert.True(c.sys_pk > 0);
            // A just-saved entity counts as fully loaded and clean.
            Assert.Equal(loadLevel.All, c.LoadLevel);
            Assert.False(c.isdirty);

            Cliente a = new Cliente(), b = new Cliente();
            // Loading by key and by guid fills two copies of the same row.
            Assert.True(dm.load(a, c.sys_pk));
            Assert.True(dm.load(b, c.sys_guid));
            Assert.Equal("Ana", b.nombre);
            Assert.Equal(10m, ((decimalField)b["credito"]).value);

            a.nombre = "Ana María";
            Assert.True(a.isdirty);
            Assert.True(dm.save(a));
            ((decimalField)a["credito"]).value = 20m;
            Assert.True(dm.save(a), "a second save of the same entity");
            b.nombre = "Otra";
            // b was loaded before a's two saves, so its version is stale and the save is refused.
            Assert.False(dm.save(b));

            Cliente e = new Cliente();
            // A string argument loads by a WHERE condition.
            Assert.True(dm.load(e, "nombre='Ana María'"));
            Assert.Equal(c.sys_pk, e.sys_pk);
            // a's two updates leave sys_recver at 2; b's refused save does not count.
            Assert.Equal(2, e.sys_recver);
            Assert.False(dm.load(new Cliente(), 999999));
        }

        [Fact]
        public void RelationsAndChildsFollowTheLoadLevel()
        {
            Pedido p = new Pedido { folio = "A1", cliente = new Cliente { nombre = "Beto" } };
            for (int i = 1; i <= 3; i++)
                p.partidas.add(new Partida { cantidad = i });
            Assert.True(dm.save(p), "" + db.Access.LastException.Exception);
            // Saving the order also inserted its new Cliente.
            Assert.True(p.cliente.sys_pk > 0);

            Pedido h = new Pedido();
            // With loadLevel.All the cliente comes back only at Header level and no children are
            // read.
            Assert.True(dm.load(h, p.sys_pk, loadLevel.All));
            Assert.Equal(loadLevel.Header, h.cliente.LoadLevel);
            Assert.Empty(h.partidas);

            Pedido r = new Pedido();
            // Relationships loads the related Cliente in full and the children in order 1, 2, 3.
            Assert.True(dm.load(r, p.sys_pk, loadLevel.Relationships));
            Assert.Equal("Beto", ((Cliente)r.cliente).nombre);
            Assert.Equal(new int?[] { 1, 2, 3 }, r.partidas.Select(x => ((Partida)x).cantidad).ToArray());

            Pedido c = new Pedido();
            Assert.True(dm.load(c, p.sys_pk, loadLevel.Childs2));
            // With Childs2 each child's pedido field holds the very parent instance.
            Assert.Same(c, ((entityField)c.partidas.First()["pedido"]).value);

            Entity quitada = r.partidas.First();
            r.partidas.remove(quitada);
            // Saving the collection deletes the removed child from the table.
            Assert.True(dm.save(r.partidas));
            Assert.True(dm.load(r.partidas, loadLevel.All));
            Assert.Equal(2, r.partidas.Count());
            Assert.False(dm.load(new Partida(), quitada.sys_pk));

            // Without a NewItem the collection still loads its two children.
            r.partidas.NewItem = null;
            Assert.True(dm.load(r.partidas, loadLevel.All));
            Assert.Equal(2, r.partidas.Count());
            r.partidas.childsEntityType = "no_existe";
            // An unknown child type makes load fail and leaves the cause in LastException.
            Assert.False(dm.load(r.partidas, loadLevel.All));
            Assert.NotNull(db.Access.LastException.Exception);
        }

        [Fact]
        public void PlainEntityTakesAFieldForEachColumn()
        {
            Pedido p = new Pedido { folio = "B1" };
            p.partidas.add(new Partida { cantidad = 7 });
            Assert.True(dm.save(p));
            // An Entity with no declared fields takes its fields from the table's columns; the
            // relationship column pedido reads as an intField holding the parent's key.
            Entity e = new Entity("partida");
            Assert.True(dm.load(e, p.partidas.First().sys_pk));
            Assert.Equal(7, ((intField)e["cantidad"]).value);
            Assert.Equal(p.sys_pk, ((intField)e["pedido"]).value);

            Entity c = new Entity("cliente");
            Assert.True(dm.load(c, nuevoCliente("Dina", 12.5m).sys_pk));
            Assert.Equal(12.5m, ((decimalField)c["credito"]).value);
            // The scale comes from the column, which the fixture declared decimal(12,2).
            Assert.Equal(2, ((decimalField)c["credito"]).scale);
        }

        [Fact]
        public void DeleteMarksAndRemoveDeletesOnlyMarkedRows()
        {
            Cliente c = nuevoCliente("Borrar", 1m);
            // remove works only on rows already marked by delete; delete sets sys_deleted and the
            // row still loads until remove takes it out.
            Assert.False(dm.remove("cliente", c.sys_pk));
            Assert.True(dm.delete("cliente", c.sys_pk));
            Cliente d = new Cliente();
            Assert.True(dm.load(d, c.sys_pk));
            Assert.True(d.sys_deleted);
            Assert.True(dm.remove("cliente", c.sys_pk));
            Assert.False(dm.load(new Cliente(), c.sys_pk));
            Assert.False(dm.delete("cliente", c.sys_pk));
        }

        [Fact]
        public void LockCheckLockAndFree()
        {
            // A log-in of the same user elsewhere ends this session, so it starts a new one.
            Assert.True(db.Access.logIn("ADMIN", "", "tests"));
            Cliente c = nuevoCliente("Bloqueado", 1m);
            // A successful lock returns a positive id; an unknown table yields 0, as the last line
            // checks.
            int lockid = dm.lockEntity("cliente", c.sys_pk);
            Assert.True(lockid > 0);
            Assert.True(dm.checkLock(lockid, "cliente"));
            Cliente segundo = nuevoCliente("Segundo", 1m);
            int lock2 = dm.lockEntity("cliente", segundo.sys_pk);
            Assert.True(dm.checkLock(lock2, "cliente"));
            segundo.nombre = "Con candado";
            // Saving with the lock's id succeeds on the locked row.
            Assert.True(dm.save(segundo, lock2));

            Cliente otro = new Cliente();
            Assert.True(dm.load(otro, c.sys_pk));
            otro.nombre = "Sin candado";
            // Another entity on the locked row is refused unless it passes that lock id.
            Assert.False(dm.save(otro));
            Assert.True(dm.save(otro, lockid));

            Assert.True(dm.freeEntity(lockid));
            Assert.False(dm.checkLock(lockid, "cliente"));
            // After freeEntity the id is no longer valid, so checking or freeing it again gives
            // false.
            Assert.False(dm.freeEntity(lockid));
            Assert.Equal(0, dm.lockEntity("no_catalogada", 1));
        }

        [Fact]
        public void TransactionsCommitAndRollback()
        {
            Assert.False(dm.commit());
            Assert.True(dm.begin());
            Assert.True(dm.TransactionInProgress());
            Cliente c = nuevoCliente("Revertido", 1m);
            // rollback undoes the insert made inside the transaction, so the key no longer loads.
            Assert.True(dm.rollback());
            Assert.False(dm.load(new Cliente(), c.sys_pk));

            Assert.True(dm.begin());
            c = nuevoCliente("Confirmado", 1m);
            // After commit no transaction is in progress and the row stays.
            Assert.True(dm.commit());
            Assert.False(dm.TransactionInProgress());
            Assert.True(dm.load(new Cliente(), c.sys_pk));
        }

        [Fact]
        public void QueriesRunTheEngineCommands()
        {
            Cliente c = nuevoCliente("Quique", 500m);
            // Both names start with Q and no other test adds one, so Q% matches exactly these two;
            // of all clientes, only Queta's 600 reaches the minimum of 550.
            nuevoCliente("Queta", 600m);
            MySqlQuery q = (MySqlQuery)db.Access.getDataQuery();
            Parameters pars = new Parameters();
            pars.add("patron", "Q%");

            Assert.Equal(2, ((DataSet)q.dataset("clientes", pars)).Tables[0].Rows.Count);
            // ORDER BY nombre puts Queta before Quique.
            Assert.Equal("Queta", ((DataTable)q.datatable("clientes", pars)).Rows[0][0]);
            using (IDataReader r = (IDataReader)q.rowset("clientes", pars))
                Assert.True(r.Read());

            Parameters min = new Parameters();
            min.add("minimo", 550m);
            Assert.Equal(1L, Convert.ToInt64(q.scalar("contar", min)));

            Parameters ren = new Parameters();
            ren.add("nuevo", "Enrique");
            ren.add("pk", c.sys_pk);
            // execute returns the number of rows changed, here 1.
            Assert.Equal(1, q.execute("renombrar", ren));
            Parameters nulo = new Parameters();
            nulo.add("nuevo", null);
            nulo.add("pk", c.sys_pk);
            // A null parameter value is written as SQL NULL.
            Assert.Equal(1, q.execute("renombrar", nulo));
            Assert.Equal(DBNull.Value, sql(db.Name, "SELECT nombre FROM cliente WHERE sys_pk=" + c.sys_pk).Rows[0][0]);

            // An unknown command id yields null without recording an exception.
            Assert.Null(q.scalar("no_existe", pars));
            Assert.Null(db.Access.LastException.Exception);
            Parameters guid = new Parameters();
            guid.add("nuevo", Guid.Empty);
            guid.add("pk", c.sys_pk);
            Assert.Equal(1, q.execute("renombrar", guid));
        }
    }
}
