using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;

namespace LdapSynchronizationEngine
{
    /// <summary>
    /// Everything the wizard sets and the synchronization service reads: the directory connection,
    /// the Norvinix connection, the relations and the attribute mapping.
    /// </summary>
    [Serializable]
    public class EngineConfig
    {
        public string LdapServer { get; set; }

        public int LdapPort { get; set; }

        public string LdapLogin { get; set; }

        public string LdapPassword { get; set; }

        public AuthType LdapAuthType { get; set; }

        public bool LdapSsl { get; set; }

        public bool LdapGC { get; set; }

        public string LdapBaseDN { get; set; }

        public string NorvinixServer { get; set; }

        public string NorvinixLogin { get; set; }

        public string NorvinixPassword { get; set; }

        /// <summary>
        /// Null means no proxy.
        /// </summary>
        public NorvinixProxySettings NorvinixProxySettings { get; set; }

        public List<NorvinixLdapRelation> NorvinixLdapRelations { get; set; } = new List<NorvinixLdapRelation>();

        public LdapFieldsMapping Mapping { get; set; }
    }
}
