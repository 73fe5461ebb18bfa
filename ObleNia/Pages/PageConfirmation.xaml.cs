/*
 * Shows configuration text in resultTextBox: either the engine's current configuration text or a
 * string from the caller. Both writes go through the dispatcher, so callers need not be on the UI
 * thread.
 */
using LdapSynchronizationEngine;
using System.Windows.Controls;
using System.Windows;

namespace ObleNia.Pages
{
    /// <summary>
    /// Логика взаимодействия для PageConfirmation.xaml
    /// </summary>
    public partial class PageConfirmation: UserControl
    {

        public PageConfirmation()
        {
            InitializeComponent();
        }

        public void Refresh()
        {
            Application.Current.Dispatcher.Invoke(() => resultTextBox.Text = Engine.Instance.GetConfigurationText());
        }

        public void Refresh(string text)
        {
            Application.Current.Dispatcher.Invoke(() => resultTextBox.Text = text);
        }
    }
}
