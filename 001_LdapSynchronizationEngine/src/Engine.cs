using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace LdapSynchronizationEngine
{
    /// <summary>
    /// The one engine that the wizard pages and the synchronization service share. It holds the
    /// current config and fills it as each page's values are checked against the servers.
    /// </summary>
    public class Engine
    {
        #region Constructor

        private static readonly Engine instance = new Engine();

        private Engine()
        {
            Config = new EngineConfig();
        }

        #endregion

        #region Properties

        public static Engine Instance
        {
            get { return instance; }
        }

        public EngineConfig Config { get; private set; }

        /// <summary>
        /// One XML file beside the program, so the wizard and the service read the same settings.
        /// </summary>
        public static string ConfigPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EngineConfig.xml"); }
        }

        #endregion

        #region Directory

        /// <summary>
        /// Binds with exactly these values; a failed bind throws and nothing is stored.
        /// </summary>
        public void SetLdapConnectionParams(string host, int port, string login, string password, AuthType authType,
            bool useSsl, bool useGlobalCatalog, string baseDn)
        {
            using (Connect(host, port, login, password, authType, useSsl))
            {
            }

            Config.LdapServer = host;
            Config.LdapPort = port;
            Config.LdapLogin = login;
            Config.LdapPassword = password;
            Config.LdapAuthType = authType;
            Config.LdapSsl = useSsl;
            Config.LdapGC = useGlobalCatalog;
            Config.LdapBaseDN = baseDn;
        }

        public IEnumerable<LdapGroup> GetAllLdapGroups()
        {
            return Search("(objectClass=group)", "name", "sAMAccountName", "distinguishedName")
                .Select(c => new LdapGroup(c)).ToList();
        }

        /// <summary>
        /// The name of each entry that the filter finds, or its DN when it has no name.
        /// </summary>
        public IEnumerable<string> TestLdapFilter(string filter)
        {
            return Search(filter, "name")
                .Select(c => c.Attributes.Contains("name") ? c.Attributes["name"][0].ToString() : c.DistinguishedName)
                .ToList();
        }

        private static LdapConnection Connect(string host, int port, string login, string password, AuthType authType,
            bool useSsl)
        {
            var connection = new LdapConnection(new LdapDirectoryIdentifier(host, port),
                new NetworkCredential(login, password), authType);
            connection.SessionOptions.ProtocolVersion = 3;
            connection.SessionOptions.SecureSocketLayer = useSsl;
            try
            {
                connection.Bind();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }

        /// <summary>
        /// Subtree search under the base DN on the stored connection; no attributes asked means all.
        /// </summary>
        private List<SearchResultEntry> Search(string filter, params string[] attributes)
        {
            using (var connection = Connect(Config.LdapServer, Config.LdapPort, Config.LdapLogin, Config.LdapPassword,
                Config.LdapAuthType, Config.LdapSsl))
            {
                var response = (SearchResponse)connection.SendRequest(new SearchRequest(Config.LdapBaseDN, filter,
                    SearchScope.Subtree, attributes.Length > 0 ? attributes : null));
                return response.Entries.Cast<SearchResultEntry>().ToList();
            }
        }

        #endregion

        #region Relations and mapping

        public void SetRelations(NorvinixLdapRelation[] relations)
        {
            Config.NorvinixLdapRelations = relations.ToList();
        }

        public void SeMapping(LdapFieldsMapping mapping)
        {
            Config.Mapping = mapping;
        }

        #endregion

        #region Config

        /// <summary>
        /// The settings as readable lines for the confirmation page; passwords are left out.
        /// </summary>
        public string GetConfigurationText()
        {
            var text = new StringBuilder();
            text.AppendLine("Directory server: " + Config.LdapServer);
            text.AppendLine("Port: " + Config.LdapPort);
            text.AppendLine("Login: " + Config.LdapLogin);
            text.AppendLine("Authentication: " + Config.LdapAuthType);
            text.AppendLine("SSL: " + (Config.LdapSsl ? "Yes" : "No"));
            text.AppendLine("Global catalog: " + (Config.LdapGC ? "Yes" : "No"));
            text.AppendLine("Base DN: " + Config.LdapBaseDN);
            text.AppendLine();
            text.AppendLine("Norvinix server: " + Config.NorvinixServer);
            text.AppendLine("Norvinix login: " + Config.NorvinixLogin);
            text.AppendLine("Proxy: " + (Config.NorvinixProxySettings == null
                ? "none"
                : Config.NorvinixProxySettings.Host + ":" + Config.NorvinixProxySettings.Port + " (" + Config.NorvinixProxySettings.Login + ")"));
            text.AppendLine();
            text.AppendLine("Relations:");
            foreach (var relation in Config.NorvinixLdapRelations)
            {
                text.AppendLine("  " + relation.LdapFilterName + ": " + relation.LdapFilter + " -> " + relation.NorvinixGroupName);
            }
            text.AppendLine();
            text.AppendLine("Attributes mapping:");
            if (Config.Mapping != null)
            {
                foreach (var property in typeof(LdapFieldsMapping).GetProperties().Where(c => c.PropertyType == typeof(string)))
                {
                    var attribute = (string)property.GetValue(Config.Mapping, null);
                    if (!string.IsNullOrWhiteSpace(attribute))
                    {
                        text.AppendLine("  " + property.Name + " <- " + attribute);
                    }
                }
            }
            return text.ToString();
        }

        public void SaveConfig()
        {
            using (var stream = File.Create(ConfigPath))
            {
                new XmlSerializer(typeof(EngineConfig)).Serialize(stream, Config);
            }
        }

        /// <summary>
        /// Makes the saved config the current one; null when nothing was saved yet.
        /// </summary>
        public EngineConfig LoadConfig()
        {
            if (!File.Exists(ConfigPath))
            {
                return null;
            }
            using (var stream = File.OpenRead(ConfigPath))
            {
                Config = (EngineConfig)new XmlSerializer(typeof(EngineConfig)).Deserialize(stream);
            }
            return Config;
        }

        #endregion
    }
}
