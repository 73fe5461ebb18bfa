// Stand-in for the Norvinix client library: the Norvinix server can't be had here, so this client
// keeps each server's recipient groups and their recipients in one XML file per server under the
// temp folder, where the wizard, the service and the tests all see them. It accepts any non-empty
// login and password, and takes a proxy that it has no use for, as it reaches no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Xml.Serialization;
using NorvinixServices.Model;

namespace NorvinixServices
{
    public class NorvinixServiceClient
    {
        private readonly string login;
        private readonly string password;
        private readonly string dataPath;

        /// <summary>
        /// Refuses a server address that is not an absolute http or https URL.
        /// </summary>
        public NorvinixServiceClient(string serverAddress, string login, string password, IWebProxy proxy = null)
        {
            Uri server;
            if (!Uri.TryCreate(serverAddress, UriKind.Absolute, out server) ||
                (server.Scheme != Uri.UriSchemeHttp && server.Scheme != Uri.UriSchemeHttps))
            {
                throw new ArgumentException("Norvinix server address must be an absolute http or https URL: " + serverAddress);
            }
            this.login = login;
            this.password = password;
            dataPath = Path.Combine(Path.GetTempPath(), "NorvinixServices", server.Host + "_" + server.Port + ".xml");
        }

        public void Login()
        {
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
            {
                throw new AuthenticationException("Login failed");
            }
        }

        public List<RecipientGroup> GetRecipientGroups()
        {
            return Load().Groups;
        }

        public RecipientGroup AddRecipientGroup(string name, bool isUsbAttack)
        {
            var data = Load();
            var group = new RecipientGroup
            {
                Id = data.Groups.Select(c => c.Id).DefaultIfEmpty().Max() + 1,
                Name = name,
                IsUsbAttack = isUsbAttack
            };
            data.Groups.Add(group);
            Save(data);
            return group;
        }

        /// <summary>
        /// Removes the group and its recipients.
        /// </summary>
        public void DeleteRecipientGroup(RecipientGroup group)
        {
            var data = Load();
            data.Groups.RemoveAll(c => c.Id == group.Id);
            data.Recipients.RemoveAll(c => c.GroupId == group.Id);
            Save(data);
        }

        public List<Recipient> GetRecipients(RecipientGroup group)
        {
            return Load().Recipients.Where(c => c.GroupId == group.Id).ToList();
        }

        /// <summary>
        /// The recipients become the group's only ones.
        /// </summary>
        public void SetRecipients(RecipientGroup group, IEnumerable<Recipient> recipients)
        {
            var data = Load();
            data.Recipients.RemoveAll(c => c.GroupId == group.Id);
            foreach (var recipient in recipients)
            {
                recipient.GroupId = group.Id;
                data.Recipients.Add(recipient);
            }
            Save(data);
        }

        private ServerData Load()
        {
            if (!File.Exists(dataPath))
            {
                return new ServerData();
            }
            using (var stream = File.OpenRead(dataPath))
            {
                return (ServerData)new XmlSerializer(typeof(ServerData)).Deserialize(stream);
            }
        }

        private void Save(ServerData data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(dataPath));
            using (var stream = File.Create(dataPath))
            {
                new XmlSerializer(typeof(ServerData)).Serialize(stream, data);
            }
        }

        /// <summary>
        /// What the stand-in keeps for one server.
        /// </summary>
        public class ServerData
        {
            public List<RecipientGroup> Groups { get; set; } = new List<RecipientGroup>();

            public List<Recipient> Recipients { get; set; } = new List<Recipient>();
        }
    }
}
