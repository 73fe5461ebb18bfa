/*
 * Extends LdapGroup, built from an existing group, with an IsChecked flag that starts false and is
 * used for checklist binding.
 */
using LdapSynchronizationEngine;

namespace ObleNia.Dialogs
{
    public class LdapGroupWrapper : LdapGroup
    {
        public bool IsChecked { get; set; }

        public LdapGroupWrapper(LdapGroup groupItem)
            : base(groupItem)
        {
            this.IsChecked = false;
        }
    }
}
