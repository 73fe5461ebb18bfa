/*
 * Holds the host, port, login and password of a proxy as serializable settings.
 */
using System;

namespace LdapSynchronizationEngine
{
    [Serializable]
    public class NorvinixProxySettings
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }
    }
}
