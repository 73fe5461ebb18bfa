using System.DirectoryServices.Protocols;
using LdapSynchronizationEngine;
using Xunit;

// Every test shares Engine.Instance and its config, so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LdapSynchronizationEngine.Tests
{
    /// <summary>
    /// The values that stubs/ldap/start.sh and its seed give the directory stand-in.
    /// </summary>
    internal static class DirectoryStandIn
    {
        public const string Host = "127.0.0.1";
        public const int Port = 3890;
        public const string Login = "cn=admin,dc=example,dc=org";
        public const string Password = "secret";
        public const string BaseDn = "dc=example,dc=org";

        // Built as PageLdapFilter builds it for one group, the DN's parentheses escaped.
        public const string SalesFilter =
            "(&(objectCategory=person)(objectClass=user)(memberOf=cn=Sales \\28EU\\29,ou=Groups,dc=example,dc=org))";

        public static void Connect()
        {
            Engine.Instance.SetLdapConnectionParams(Host, Port, Login, Password, AuthType.Basic, false, false, BaseDn);
        }

        /// <summary>
        /// Connects both stand-ins and relates the Sales (EU) group to the Norvinix group.
        /// </summary>
        public static void RelateSales(string norvinixServer, string norvinixGroupName, LdapFieldsMapping mapping)
        {
            Connect();
            Engine.Instance.SetNorvinixConnectionParams(norvinixServer, "operator", "secret", null);
            Engine.Instance.SetRelations(new[]
            {
                new NorvinixLdapRelation { LdapFilterName = "Sales (EU)", LdapFilter = SalesFilter, NorvinixGroupName = norvinixGroupName }
            });
            Engine.Instance.SetMapping(mapping);
        }
    }
}
