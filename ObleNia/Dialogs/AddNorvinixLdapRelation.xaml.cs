using System;
using System.Windows;
using LdapSynchronizationEngine;
using NorvinixServices.Model;

namespace ObleNia.Dialogs
{
    /// <summary>
    /// A directory filter, then the Norvinix recipient group that its users go to.
    /// </summary>
    public partial class AddNorvinixLdapRelation : Window
    {
        private NorvinixLdapRelation result;

        private AddNorvinixLdapRelation()
        {
            InitializeComponent();
            pageLdapFilter.Spinner = spinner;
            pageNorvinixRecipientsGroups.Spinner = spinner;
        }

        /// <summary>
        /// Returns null when the dialog is cancelled.
        /// </summary>
        public static NorvinixLdapRelation ShowDialog(Window owner)
        {
            var dialog = new AddNorvinixLdapRelation { Owner = owner };
            return dialog.ShowDialog() == true ? dialog.result : null;
        }

        private void AddNorvinixLdapRelation_OnLoaded(object sender, RoutedEventArgs e)
        {
            pageLdapFilter.Refresh(true);
            pageNorvinixRecipientsGroups.Refresh(true);
        }

        /// <summary>
        /// The dialog stays open while either page's choice is missing; the page has said why.
        /// </summary>
        private void Wizard_OnFinish(object sender, EventArgs e)
        {
            string filter;
            string filterName;
            RecipientGroup group;
            if (!pageLdapFilter.ValidateAndReturn(out filter, out filterName) ||
                !pageNorvinixRecipientsGroups.ValidateAndReturn(out group))
            {
                return;
            }
            result = new NorvinixLdapRelation { LdapFilterName = filterName, LdapFilter = filter, NorvinixGroupName = group.Name };
            DialogResult = true;
        }

        private void Wizard_OnCancel(object sender, EventArgs e)
        {
            DialogResult = false;
        }
    }
}
