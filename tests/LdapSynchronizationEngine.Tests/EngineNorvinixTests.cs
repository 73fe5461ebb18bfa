/*
 * Drives the Norvinix side of Engine.Instance: creating, listing and deleting groups, refusing a
 * malformed server address, and synchronizing the Sales (EU) LDAP group. Each test first points
 * Engine.Instance at its own server, and the synchronization test then reads the result back
 * through a separate NorvinixServiceClient.
 */
using System;
using System.Linq;
using NorvinixServices;
using Xunit;

namespace LdapSynchronizationEngine.Tests
{
    public class EngineNorvinixTests
    {
        // Each test gets a server of its own, so it starts with no groups in the stand-in.
        private readonly string server = "http://" + Guid.NewGuid().ToString("N") + ".test/";

        [Fact]
        public void GroupsAreAddedListedAndDeleted()
        {
            Engine.Instance.SetNorvinixConnectionParams(server, "operator", "secret", null);
            // The second argument sets IsUsbAttack, which is checked on the listed group below.
            Engine.Instance.AddNorvinixGroup("Sales", true);
            Engine.Instance.AddNorvinixGroup("Engineering", false);

            var sales = Engine.Instance.GetAllNorvinixGroups().Single(c => c.Name == "Sales");
            Assert.True(sales.IsUsbAttack);
            Engine.Instance.DeleteNorvinixGroup(sales);
            // Only Engineering remains, so deleting removes just the group that was passed in.
            Assert.Equal(new[] { "Engineering" }, Engine.Instance.GetAllNorvinixGroups().Select(c => c.Name));
        }

        [Fact]
        public void MalformedServerAddressIsRefused()
        {
            Engine.Instance.SetNorvinixConnectionParams(server, "operator", "secret", null);
            // An address without a scheme throws ArgumentException, and the next assert shows that
            // the earlier server stays in Config.
            Assert.Throws<ArgumentException>(() =>
                Engine.Instance.SetNorvinixConnectionParams("norvinix.test", "operator", "secret", null));
            Assert.Equal(server, Engine.Instance.Config.NorvinixServer);
        }

        [Fact]
        public void SynchronizationFillsGroupWithMappedUsers()
        {
            DirectoryStandIn.RelateSales(server, "Sales (EU)", new LdapFieldsMapping
            {
                FullName = "cn", EmailAddress = "mail", PhoneNumber = "telephoneNumber", Gender = "gender", Location = "l"
            });

            // After a second run the report still counts two members, and the Single below shows
            // that the second run adds no second group.
            Engine.Instance.Synchronize();
            var report = Engine.Instance.Synchronize();

            Assert.Equal(2, report["Sales (EU)"]);
            var client = new NorvinixServiceClient(server, "operator", "secret");
            var group = client.GetRecipientGroups().Single();
            var recipients = client.GetRecipients(group).OrderBy(c => c.Name).ToList();
            // The names come back without the comma that TestLdapFilter shows, and "Jones Bob"
            // sorts first, so recipients[0] is Bob.
            Assert.Equal(new[] { "Jones Bob", "Smith Alice" }, recipients.Select(c => c.Name));
            var bob = recipients[0];
            var alice = recipients[1];
            Assert.Equal("+15550100", alice.Phone);
            // Bob is expected with no phone and no gender, and Alice with both.
            Assert.Null(bob.Phone);
            Assert.Equal("m", alice.Gender);
            Assert.Null(bob.Gender);
            Assert.Equal("\\0a\\ff\\3c\\1d\\5e\\6f\\70\\81\\92\\a3\\b4\\c5\\d6\\e7\\f8\\09", alice.ObjectGuid);
            Assert.Equal("alice.smith@example.org", alice.Mail);
            // ObjectGuid and DistinguishedName are filled even though the mapping names neither of
            // them.
            Assert.Equal("uid=asmith,ou=Users,dc=example,dc=org", alice.DistinguishedName);
            // FirstName is not set in this mapping and stays null.
            Assert.Null(alice.FirstName);
        }

        [Fact]
        public void EmptyMappingIsRefused()
        {
            DirectoryStandIn.RelateSales(server, "Sales (EU)", new LdapFieldsMapping());
            // A mapping with no fields set makes Synchronize throw.
            Assert.Throws<ApplicationException>(() => Engine.Instance.Synchronize());
        }
    }
}
