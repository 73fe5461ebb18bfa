using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using NorvinixServices;
using NorvinixServices.Model;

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

        #region Norvinix

        /// <summary>
        /// Logs in with these values, through the proxy when one is given; a failure throws and
        /// nothing is stored.
        /// </summary>
        public void SetNorvinixConnectionParams(string server, string login, string password,
            NorvinixProxySettings proxySettings)
        {
            CreateNorvinixClient(server, login, password, proxySettings);

            Config.NorvinixServer = server;
            Config.NorvinixLogin = login;
            Config.NorvinixPassword = password;
            Config.NorvinixProxySettings = proxySettings;
        }

        public IEnumerable<RecipientGroup> GetAllNorvinixGroups()
        {
            return CreateNorvinixClient().GetRecipientGroups();
        }

        public RecipientGroup AddNorvinixGroup(string name, bool isUsbAttack)
        {
            return CreateNorvinixClient().AddRecipientGroup(name, isUsbAttack);
        }

        public void DeleteNorvinixGroup(RecipientGroup group)
        {
            CreateNorvinixClient().DeleteRecipientGroup(group);
        }

        /// <summary>
        /// A client logged in on the stored connection.
        /// </summary>
        private NorvinixServiceClient CreateNorvinixClient()
        {
            return CreateNorvinixClient(Config.NorvinixServer, Config.NorvinixLogin, Config.NorvinixPassword,
                Config.NorvinixProxySettings);
        }

        private static NorvinixServiceClient CreateNorvinixClient(string server, string login, string password,
            NorvinixProxySettings proxySettings)
        {
            WebProxy proxy = null;
            if (proxySettings != null)
            {
                proxy = new WebProxy(proxySettings.Host, proxySettings.Port)
                {
                    Credentials = new NetworkCredential(proxySettings.Login, proxySettings.Password)
                };
            }
            var client = new NorvinixServiceClient(server, login, password, proxy);
            client.Login();
            return client;
        }

        #endregion

        #region Synchronization

        /// <summary>
        /// For each relation, the users that its filter finds become the recipients of its Norvinix
        /// group, replacing those it had; a group that does not exist yet is created. Returns how
        /// many users each group got.
        /// </summary>
        public Dictionary<string, int> Synchronize()
        {
            var client = CreateNorvinixClient();
            var report = new Dictionary<string, int>();
            foreach (var relation in Config.NorvinixLdapRelations)
            {
                var users = Search(relation.LdapFilter).Select(c => new LdapUser(c, Config.Mapping)).ToList();
                var group = client.GetRecipientGroups().FirstOrDefault(c =>
                                c.Name.Equals(relation.NorvinixGroupName, StringComparison.InvariantCultureIgnoreCase))
                            ?? client.AddRecipientGroup(relation.NorvinixGroupName, false);
                client.SetRecipients(group, users.Select(c => new Recipient
                {
                    Name = c.Name,
                    FirstName = c.FirstName,
                    LastName = c.LastName,
                    Mail = c.Mail,
                    Phone = c.ValidPhone,
                    Location = c.Location,
                    StaffType = c.StaffType,
                    Description = c.Description,
                    Link = c.Link,
                    Language = c.Language,
                    Division = c.Division,
                    Gender = c.Gender,
                    ObjectGuid = c.ObjectGuid,
                    DistinguishedName = c.DistinguishedName
                }));
                report[relation.NorvinixGroupName] = users.Count;
            }
            return report;
        }

        #endregion

        #region Relations and mapping

        public void SetRelations(NorvinixLdapRelation[] relations)
        {
            Config.NorvinixLdapRelations = relations.ToList();
        }

        public void SetMapping(LdapFieldsMapping mapping)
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
