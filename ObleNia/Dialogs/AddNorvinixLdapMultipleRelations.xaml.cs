/*
 * Lets the user pick LDAP groups from a filterable checklist and turns each checked group into a
 * Norvinix-LDAP relation. On load, the engine's groups are wrapped with a check flag and bound
 * with a name filter. The OK handler builds one memberOf query per checked group into result,
 * which the static ShowDialog returns to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LdapSynchronizationEngine;
using ObleNia.Controls;

namespace ObleNia.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для AddNorvinixLdapMultipleRelations.xaml
    /// </summary>
    public partial class AddNorvinixLdapMultipleRelations : Window
    {
        /// <summary>
        /// Built by OkBtn_OnClick and read by ShowDialog once the dialog has returned true.
        /// </summary>
        private List<NorvinixLdapRelation> result;
        /// <summary>
        /// The full, unfiltered list of wrapped groups. The filter only hides items in the view, so
        /// checked state survives typing in the filter box.
        /// </summary>
        private List<LdapGroupWrapper> groups;

        private AddNorvinixLdapMultipleRelations()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null unless the dialog ends with DialogResult true.
        /// </summary>
        public static IEnumerable<NorvinixLdapRelation> ShowDialog(Window owner)
        {
            var dialog = new AddNorvinixLdapMultipleRelations();
            dialog.Owner = owner;
            if (dialog.ShowDialog() != true) return null;
            return dialog.result;
        }

        private void AddNorvinixLdapMultipleRelations_OnLoaded(object sender, RoutedEventArgs e)
        {
            Spinner.AsyncExecute(() =>
            {
                // Every change to groups goes through the dispatcher, so the list is changed on
                // the UI thread even though this loop runs inside the spinner callback.
                Application.Current.Dispatcher.Invoke(() => groups = new List<LdapGroupWrapper>());
                foreach (var groupItem in Engine.Instance.GetAllLdapGroups())
                {
                    // Groups without a distinguished name are skipped, because the DN is the value
                    // put into the memberOf query on OK.
                    if (groupItem.DistinguishedName != null)
                    {
                        Application.Current.Dispatcher.Invoke(() => groups.Add(new LdapGroupWrapper(groupItem)));
                    }
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Items must be empty before ItemsSource can be set, otherwise WPF throws.
                    ldapGroups.Items.Clear();
                    ldapGroups.ItemsSource = groups;

                    // Configure the View to use the filter
                    CollectionViewSource.GetDefaultView(ldapGroups.ItemsSource).Filter = UserFilter;
                });
            });
        }

        private bool UserFilter(object item)
        {
            if(String.IsNullOrEmpty(groupFilter.Text))
                return true;
            else
                return ((item as LdapGroupWrapper).Name.IndexOf(groupFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static string EscapeLdapFilterValue(string value)
        {
            // Null or empty input is returned unchanged. Each backslash, asterisk, parenthesis and
            // NUL becomes a backslash plus two hex digits; for example, "CN=Sales (EU)" becomes
            // "CN=Sales \28EU\29".
            if (string.IsNullOrEmpty(value)) return value;
            var escaped = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        private void OkBtn_OnClick(object sender, RoutedEventArgs e)
        {
            result = new List<NorvinixLdapRelation>();

            // Checked groups hidden by the current filter are still included, because this
            // iterates the full list.
            foreach (var group in groups.Where(c => c.IsChecked))
            {
                result.Add(new NorvinixLdapRelation()
                {
                    LdapFilterName = group.Name,
                    LdapFilter = "(&(objectCategory=person)(objectClass=user)(memberOf=" + EscapeLdapFilterValue(group.DistinguishedName) + "))",
                    NorvinixGroupName = group.Name
                });
            }
            DialogResult = true;
        }

        private void CancelBtn_OnClick(object sender, RoutedEventArgs e)
        {
            result = null;
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // Enables OK while at least one group in the full list is checked, including groups
            // hidden by the filter.
            okBtn.IsEnabled = groups.Any(c => c.IsChecked);
        }

        private void GroupFilter_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(ldapGroups.ItemsSource).Refresh();
        }
    }
}
