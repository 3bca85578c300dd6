// Stand-in for the ERP that hosts 003 and 005: the two host types with the members the parts
// call. The ERP's database is erp-db.sql beside this file.
namespace EDOFx
{
    /// <summary>The host's global object; ADOCnn is its open connection to the ERP database.</summary>
    public class EDO_Fx
    {
        public ADODB.Connection ADOCnn;
    }
}

namespace eUISS
{
    /// <summary>The host's user management, which 005 holds a field of.</summary>
    public class UserManagment
    {
    }
}
