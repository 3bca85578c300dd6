// The caller's part for 007: a talnoza.Data session over MySQL, from a new database to its drop.
using System;
using System.Collections.Generic;
using System.Data;
using talnoza.Data.DataAccess;
using talnoza.Data.DataModel;
using talnoza.Data.MySqlAdapter;

namespace examples
{
    static partial class Program
    {
        // Database settings: ENTERPRISE_DB_HOST, ENTERPRISE_DB_USER, ENTERPRISE_DB_PWD.
        static string dbHost = Environment.GetEnvironmentVariable("ENTERPRISE_DB_HOST") ?? "localhost";
        static string dbUser = Environment.GetEnvironmentVariable("ENTERPRISE_DB_USER") ?? "enterprise";
        static string dbPwd = Environment.GetEnvironmentVariable("ENTERPRISE_DB_PWD") ?? "enterprise";

        /// <summary>
        /// Builds the order's shape: a folio, a relationship to a cliente entity, and a partidas
        /// list of partida entities tied back by their pedido field. It is used both for the order
        /// that is saved and for the empty one loaded into, so both have the same fields.
        /// </summary>
        static Entity nuevoPedido()
        {
            Entity pedido = new Entity("pedido");
            pedido.addField(fieldTypes.String, "folio", false, false);
            ((entityField)pedido.addField(fieldTypes.Relationship, "cliente", true, false)).entity = "cliente";
            Childs partidas = (Childs)pedido.addField(fieldTypes.Childs, "partidas", true, false);
            partidas.childsEntityType = "partida";
            partidas.childsEntityFKey = "pedido";
            return pedido;
        }

        static int mysql()
        {
            // The XML names the SQL commands the engine can run; the query near the end runs
            // "clientes" by that id and binds @patron from its Parameters.
            MySqlEngine engine = new MySqlEngine("<commands><command id=\"clientes\">SELECT nombre FROM cliente WHERE nombre LIKE @patron</command></commands>", 1);
            engine.Host = dbHost;
            engine.userName = dbUser;
            engine.PWD = dbPwd;
            engine.StringParameters = "SslMode=None";
            MySqlAccess access = new MySqlAccess();
            // Each failing step returns through falla with exit code 1. A failure after
            // createDatabase returns before the dropDatabase at the end, so ejemplo_talnoza is
            // left in place.
            if (!access.connect(engine))
                return falla(access, "connect");
            MySqlDefinition dd = (MySqlDefinition)access.getDataDefinition();
            string db = "ejemplo_talnoza";
            if (!dd.createDatabase(db) || !access.logIn("ADMIN", "", "ejemplo"))
                return falla(access, "createDatabase/logIn");
            // The tables are created before their fields; entityFieldDef ties pedido.cliente to
            // the cliente table and partida.pedido to pedido.
            if (!dd.createTable("cliente") || !dd.createTable("pedido") || !dd.createTable("partida")
                || !dd.addFields("cliente", new List<object> { new stringFieldDef("nombre", 80) })
                || !dd.addFields("pedido", new List<object> { new stringFieldDef("folio", 10), new entityFieldDef("cliente", "cliente") })
                || !dd.addFields("partida", new List<object> { new stringFieldDef("articulo", 40), new entityFieldDef("pedido", "pedido") }))
                return falla(access, "createTable/addFields");

            MySqlManipulation dm = (MySqlManipulation)access.getDataManipulation();
            Entity pedido = nuevoPedido();
            ((stringField)pedido["folio"]).value = "A-1";
            Entity cliente = new Entity("cliente");
            ((stringField)cliente.addField(fieldTypes.String, "nombre", true, false)).value = "Ana";
            ((entityField)pedido["cliente"]).value = cliente;
            foreach (string articulo in new[] { "tornillo", "tuerca" })
            {
                Entity partida = new Entity("partida");
                ((stringField)partida.addField(fieldTypes.String, "articulo", true, false)).value = articulo;
                ((entityField)partida.addField(fieldTypes.Relationship, "pedido", true, false)).entity = "pedido";
                ((Childs)pedido["partidas"]).add(partida);
            }
            if (!dm.save(pedido))
                return falla(access, "save");

            // Loads into a fresh shell built the same way, using the sys_pk that pedido holds
            // after save. It asks for loadLevel.Relationships, and the cast of cliente's value to
            // Entity below reads what that level loads.
            Entity leido = nuevoPedido();
            if (!dm.load(leido, pedido.sys_pk, loadLevel.Relationships))
                return falla(access, "load");
            Console.WriteLine("pedido " + ((stringField)leido["folio"]).value + " (" + leido.sys_guid + ") de "
                + ((Entity)((entityField)leido["cliente"]).value)["nombre"].getValue());
            foreach (Entity partida in (Childs)leido["partidas"])
                Console.WriteLine("  partida " + partida.sys_pk + ": " + partida["articulo"].getValue());

            // The lock id goes to checkLock and freeEntity; their results are only printed, so a
            // failed lock does not stop the run.
            int lockid = dm.lockEntity("pedido", pedido.sys_pk);
            Console.WriteLine("lockEntity: " + lockid + ", checkLock: " + dm.checkLock(lockid, "pedido") + ", freeEntity: " + dm.freeEntity(lockid));

            Parameters pars = new Parameters();
            // The pattern "A%" makes the LIKE in the "clientes" command match names starting with
            // A, such as "Ana" saved above.
            pars.add("patron", "A%");
            DataTable clientes = (DataTable)((MySqlQuery)access.getDataQuery()).datatable("clientes", pars);
            Console.WriteLine("clientes que empiezan con A: " + clientes.Rows.Count);

            Console.WriteLine("logOut: " + access.logOut() + ", dropDatabase: " + dd.dropDatabase(db));
            access.disconnect();
            return 0;
        }

        /// <summary>
        /// Prints the step and the exception that access last recorded, then returns 1 as Main's
        /// exit code.
        /// </summary>
        static int falla(MySqlAccess access, string paso)
        {
            Console.WriteLine("Error en " + paso + ": " + access.LastException.Exception);
            return 1;
        }
    }
}
