/*
 * Checks that Program.SynchronizeOnce works from the saved config file rather than from the config
 * that Engine.Instance holds in memory.
 */
using System;
using System.Linq;
using NorvinixLdapSynchronizationService;
using NorvinixServices;
using Xunit;

namespace LdapSynchronizationEngine.Tests
{
    public class SynchronizationServiceTests
    {
        [Fact]
        public void SavedConfigFillsItsGroup()
        {
            var server = "http://" + Guid.NewGuid().ToString("N") + ".test/";
            DirectoryStandIn.RelateSales(server, "Sales", new LdapFieldsMapping { FullName = "cn" });
            Engine.Instance.SaveConfig();
            // Only the saved config relates anything, so the service must load it.
            Engine.Instance.SetRelations(new NorvinixLdapRelation[0]);

            Program.SynchronizeOnce();

            var client = new NorvinixServiceClient(server, "operator", "secret");
            var group = client.GetRecipientGroups().Single(c => c.Name == "Sales");
            // Both Sales (EU) members arrive even though the mapping sets only FullName.
            Assert.Equal(2, client.GetRecipients(group).Count);
        }
    }
}
