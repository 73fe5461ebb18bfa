using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using LdapSynchronizationEngine;
using ObleNia.Pages;

namespace ObleNia
{
    /// <summary>
    /// The wizard: directory connection, Norvinix login, relations, confirmation.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A saved config, when there is one, is shown on every page that can apply it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            pageLdapConnection.Spinner = spinner;
            pageNorvinixLogin.Spinner = spinner;
            pageNorvinixLdapRelations.Spinner = spinner;

            var config = Engine.Instance.LoadConfig();
            if (config != null)
            {
                foreach (var page in wizard.Pages.Select(c => c.Content).OfType<IConfigApplier>())
                {
                    page.ApplyConfig(config);
                }
            }
        }

        /// <summary>
        /// The move is held until the page's ValidateAndSet returns true: the directory and
        /// Norvinix pages check on the spinner's worker thread, the relations page on the UI thread.
        /// </summary>
        private void Wizard_OnNext(object sender, CancelEventArgs e)
        {
            var content = wizard.CurrentPage.Content;
            if (content == pageNorvinixLdapRelations)
            {
                e.Cancel = !pageNorvinixLdapRelations.ValidateAndSet();
                return;
            }

            Func<bool> validateAndSet = content == pageLdapConnection
                ? (Func<bool>)pageLdapConnection.ValidateAndSet
                : pageNorvinixLogin.ValidateAndSet;
            var next = wizard.Pages[wizard.Pages.IndexOf(wizard.CurrentPage) + 1];
            e.Cancel = true;
            spinner.AsyncExecute(() =>
            {
                if (validateAndSet())
                {
                    Dispatcher.Invoke(() => wizard.CurrentPage = next);
                }
            });
        }

        private void Wizard_OnPageChanged(object sender, EventArgs e)
        {
            if (wizard.CurrentPage.Content == pageConfirmation)
            {
                pageConfirmation.Refresh();
            }
        }

        /// <summary>
        /// Saves the config and installs the synchronization service, through "runas" when not
        /// running as administrator.
        /// </summary>
        private void Wizard_OnFinish(object sender, EventArgs e)
        {
            Engine.Instance.SaveConfig();
            var startInfo = new ProcessStartInfo(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NorvinixLdapSynchronizationService.exe"), "--install");
            if (!App.IsRunningAsAdministrator())
            {
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas";
            }
            try
            {
                Process.Start(startInfo).WaitForExit();
            }
            catch (Win32Exception)
            {
            }
            Close();
        }

        private void Wizard_OnCancel(object sender, EventArgs e)
        {
            Close();
        }
    }
}
