using System;

namespace tests
{
    /// <summary>The database settings the tests read, as test.sh sets them up.</summary>
    static class Db
    {
        public static string Host = Environment.GetEnvironmentVariable("ENTERPRISE_DB_HOST") ?? "localhost";
        public static string User = Environment.GetEnvironmentVariable("ENTERPRISE_DB_USER") ?? "enterprise";
        public static string Pwd = Environment.GetEnvironmentVariable("ENTERPRISE_DB_PWD") ?? "enterprise";

        public static string NewName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }
    }
}
