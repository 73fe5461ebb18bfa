using System;

namespace LdapSynchronizationEngine
{
    /// <summary>
    /// One configured link from a named directory filter to a Norvinix group.
    /// </summary>
    [Serializable]
    public class NorvinixLdapRelation
    {
        public string LdapFilterName { get; set; }

        public string LdapFilter { get; set; }

        public string NorvinixGroupName { get; set; }
    }
}
