// Stand-in for ADOX.Catalog, Microsoft's COM catalog library that creates MS Access databases.
// There is no COM and no Access OLE DB provider here, so nothing reaches it; it keeps the one
// member 004 calls.
using System;

namespace ADOX
{
    public class Catalog
    {
        public object Create(string ConnectString)
        {
            throw new NotSupportedException("ADOX no está disponible: " + ConnectString);
        }
    }
}
