/*
 * Builds a group record holding a name, an account name and a distinguished name. The values come
 * from a Protocols SearchResultEntry, a DirectoryServices SearchResult, or another group.
 */
using System.DirectoryServices;
using System.DirectoryServices.Protocols;

namespace LdapSynchronizationEngine
{
    public class LdapGroup
    {
        #region Constructor

        /// <summary>
        /// Reads only the first value of each attribute. An entry that lacks any of the three
        /// attributes throws instead of giving a null property.
        /// </summary>
        internal LdapGroup(SearchResultEntry groupItem)
        {
            Name = groupItem.Attributes["name"][0].ToString();
            SamAccountName = groupItem.Attributes["samaccountname"][0].ToString();
            DistinguishedName = groupItem.Attributes["distinguishedName"][0].ToString();
        }

        /// <summary>
        /// Reads the same three values from the Properties of a DirectoryServices search result,
        /// again at index 0.
        /// </summary>
        internal LdapGroup(SearchResult groupItem)
        {
            Name = groupItem.Properties["name"][0].ToString();
            SamAccountName = groupItem.Properties["samaccountname"][0].ToString();
            DistinguishedName = groupItem.Properties["distinguishedName"][0].ToString();
        }

        /// <summary>
        /// Lets derived types start from an existing group without querying the directory again.
        /// </summary>
        protected LdapGroup(LdapGroup groupItem)
        {
            Name = groupItem.Name;
            SamAccountName = groupItem.SamAccountName;
            DistinguishedName = groupItem.DistinguishedName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setters are private, so the values are fixed once construction finishes.
        /// </summary>
        public string Name { get; private set; }
        public string SamAccountName { get; private set; }
        public string DistinguishedName { get; private set; }

        #endregion
    }
}
