using LdapSynchronizationEngine;

namespace ObleNia.Dialogs
{
    /// <summary>
    /// Adds a checkbox state to a copy of a directory group; every copy starts unchecked.
    /// </summary>
    public class LdapGroupWarpper : LdapGroup
    {
        public bool IsChecked { get; set; }

        public LdapGroupWarpper(LdapGroup groupItem)
            : base(groupItem)
        {
            this.IsChecked = false;
        }
    }
}
