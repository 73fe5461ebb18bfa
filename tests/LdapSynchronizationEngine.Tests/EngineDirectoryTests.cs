/*
 * Checks the LDAP side of Engine.Instance against the directory described by DirectoryStandIn:
 * connecting, listing groups, running a filter, and saving then loading the config. Every test
 * calls DirectoryStandIn.Connect first, because the shared Engine.Instance keeps whatever config
 * an earlier test left behind.
 */
using System.DirectoryServices.Protocols;
using System.IO;
using System.Linq;
using Xunit;

namespace LdapSynchronizationEngine.Tests
{
    public class EngineDirectoryTests
    {
        [Fact]
        public void ConnectionStoresItsValuesAndAWrongPasswordThrows()
        {
            DirectoryStandIn.Connect();
            Assert.Equal(DirectoryStandIn.Port, Engine.Instance.Config.LdapPort);
            Assert.Equal(DirectoryStandIn.BaseDn, Engine.Instance.Config.LdapBaseDN);

            // The wrong password has to make SetLdapConnectionParams itself throw, so the call
            // reaches the directory before it returns.
            Assert.ThrowsAny<LdapException>(() => Engine.Instance.SetLdapConnectionParams(DirectoryStandIn.Host,
                DirectoryStandIn.Port, DirectoryStandIn.Login, "wrong", AuthType.Basic, false, false, "dc=other"));
            // The failing call passed dc=other as the base DN, so finding the earlier value shows
            // that a failed connection leaves Config unchanged.
            Assert.Equal(DirectoryStandIn.BaseDn, Engine.Instance.Config.LdapBaseDN);
        }

        [Fact]
        public void SeededGroupsAreListed()
        {
            DirectoryStandIn.Connect();
            var groups = Engine.Instance.GetAllLdapGroups().ToList();
            Assert.Equal(new[] { "Engineering", "Sales (EU)" }, groups.Select(c => c.Name).OrderBy(c => c));
            var sales = groups.Single(c => c.Name == "Sales (EU)");
            Assert.Equal("sales-eu", sales.SamAccountName);
            Assert.Equal("cn=Sales (EU),ou=Groups,dc=example,dc=org", sales.DistinguishedName);
        }

        [Fact]
        public void GroupFilterFindsItsMembersAndAnUnmatchedFilterNobody()
        {
            DirectoryStandIn.Connect();
            // TestLdapFilter yields display names such as "Jones, Bob". They are sorted here so
            // that the check does not depend on directory order.
            Assert.Equal(new[] { "Jones, Bob", "Smith, Alice" }, Engine.Instance.TestLdapFilter(DirectoryStandIn.SalesFilter).OrderBy(c => c));
            Assert.Empty(Engine.Instance.TestLdapFilter("(&(objectClass=user)(sAMAccountName=nobody))"));
        }

        [Fact]
        public void SavedConfigLoadsBack()
        {
            DirectoryStandIn.Connect();
            Engine.Instance.SetRelations(new[] { new NorvinixLdapRelation { LdapFilterName = "Sales (EU)", LdapFilter = DirectoryStandIn.SalesFilter, NorvinixGroupName = "Sales" } });
            Engine.Instance.SetMapping(new LdapFieldsMapping { FullName = "cn", EmailAddress = "mail" });
            File.Delete(Engine.ConfigPath);
            // With the file deleted, LoadConfig returns null instead of throwing.
            Assert.Null(Engine.Instance.LoadConfig());

            Engine.Instance.SaveConfig();
            var loaded = Engine.Instance.LoadConfig();

            // LoadConfig both returns the loaded config and installs it as Engine.Instance.Config.
            Assert.Same(loaded, Engine.Instance.Config);
            Assert.Equal(DirectoryStandIn.Password, loaded.LdapPassword);
            Assert.Equal(AuthType.Basic, loaded.LdapAuthType);
            Assert.Equal(DirectoryStandIn.SalesFilter, loaded.NorvinixLdapRelations.Single().LdapFilter);
            Assert.Equal("mail", loaded.Mapping.EmailAddress);
            var text = Engine.Instance.GetConfigurationText();
            // The text shows each relation as "name: filter -> group" and leaves out the LDAP
            // password.
            Assert.Contains("Sales (EU): " + DirectoryStandIn.SalesFilter + " -> Sales", text);
            Assert.DoesNotContain(DirectoryStandIn.Password, text);
        }
    }
}
