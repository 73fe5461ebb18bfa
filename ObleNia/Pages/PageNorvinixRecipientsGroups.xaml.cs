/*
 * Lists Norvinix recipient groups with a name filter and lets the user add, delete and select one
 * for the wizard. LoadGroups rebuilds the list from the engine and rebinds it; it runs again after
 * each add or delete and from Refresh. ValidateAndReturn gives the wizard the selected group or
 * reports that none is chosen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LdapSynchronizationEngine;
using ObleNia.Controls;
using ObleNia.Dialogs;
using NorvinixServices.Model;

namespace ObleNia.Pages
{
    /// <summary>
    /// Логика взаимодействия для PageNorvinixRecipientsGroups.xaml
    /// </summary>
    public partial class PageNorvinixRecipientsGroups : UserControl
    {
        /// <summary>
        /// Replaced by a new list on every load and never updated in place.
        /// </summary>
        private List<RecipientGroup> groups;

        public PageNorvinixRecipientsGroups()
        {
            InitializeComponent();
        }

        public Spinner Spinner
        {
            get { return (Spinner)GetValue(SpinnerProperty); }
            set { SetValue(SpinnerProperty, value); }
        }

        public static readonly DependencyProperty SpinnerProperty =
            DependencyProperty.Register("Spinner", typeof(Spinner), typeof(PageNorvinixRecipientsGroups), new PropertyMetadata(null));

        private void LoadGroups()
        {
            // The list is created and filled through the dispatcher, so the loop can run inside
            // the spinner callback while the list itself is only changed on the UI thread.
            Application.Current.Dispatcher.Invoke(() => groups = new List<RecipientGroup>());
            foreach (var groupItem in Engine.Instance.GetAllNorvinixGroups())
            {
                Application.Current.Dispatcher.Invoke(() => groups.Add(groupItem));
            }

            // Binding a new list creates a new default view, so the filter has to be attached
            // again each time.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Configure the norvinixGroup to use the group view
                norvinixGroups.ItemsSource = groups;

                // Configure the View to use the filter
                CollectionViewSource.GetDefaultView(norvinixGroups.ItemsSource).Filter = UserFilter;
            });
        }

        private bool UserFilter(object item)
        {
            // Matches a case-insensitive substring of the name; for example, the filter "adm"
            // keeps "Domain Admins". An empty filter keeps every group.
            if (String.IsNullOrEmpty(groupFilter.Text))
                return true;
            else
                return ((item as RecipientGroup).Name.IndexOf(groupFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void NorvinixGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Delete and the wizard's Next are both enabled only while a group is selected. The
            // parent must be an Xceed WizardPage.
            delGroupBtn.IsEnabled = norvinixGroups.SelectedItem != null;
            ((Xceed.Wpf.Toolkit.WizardPage) Parent).CanSelectNextPage = delGroupBtn.IsEnabled;
        }

        private void AddGroupBtn_Click(object sender, RoutedEventArgs e)
        {
            AddRecipientGroup dlg = new AddRecipientGroup { Owner = Window.GetWindow(this) };
            if (dlg.ShowDialog() == true)
            {
                // The engine call runs on the UI thread; only the reload goes through the spinner.
                Engine.Instance.AddNorvinixGroup(dlg.GroupName, dlg.IsUsbAttack);
                Spinner.AsyncExecute(LoadGroups);
            }
        }

        private void DelGroupBtn_Click(object sender, RoutedEventArgs e)
        {
            // Relies on delete being enabled only while a group is selected, so SelectedItem is
            // non-null here.
            var group = (RecipientGroup) norvinixGroups.SelectedItem;
            if (MessageBox.Show("Delete '" + group.Name + "' recipient group?", "Delete confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Engine.Instance.DeleteNorvinixGroup(group);
                Spinner.AsyncExecute(LoadGroups);
            }
        }

        public bool ValidateAndReturn(out RecipientGroup selectedItem)
        {
            RecipientGroup group = null;
            // Returns false and shows an error box when nothing is selected; selectedItem is then
            // null.
            Application.Current.Dispatcher.Invoke(() => { group = (RecipientGroup) norvinixGroups.SelectedItem; });
            selectedItem = group;
            if (selectedItem == null)
            {
                Application.Current.Dispatcher.Invoke(()=> MessageBox.Show("Please select recipients group", "Recipients groups error", MessageBoxButton.OK, MessageBoxImage.Error));
                return false;
            }
            return true;
        }

        public void Refresh(bool showSpinner)
        {
            // Without the spinner, LoadGroups runs synchronously on the calling thread.
            if (showSpinner)
            {
                Spinner.AsyncExecute(LoadGroups);
            }
            else
            {
                LoadGroups();
            }
        }

        private void GroupFilter_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(norvinixGroups.ItemsSource).Refresh();
        }
    }
}
