/*
 * Collects the Norvinix server address, credentials and optional proxy settings, and passes them
 * to the engine when the user clicks Login or when ValidateAndSet is called. Every input change
 * reruns SetLoginBtnEnabled, which gates both the Login button and the wizard's Next, and hides
 * the tick that a successful login shows. ApplyConfig fills the fields from a saved EngineConfig.
 * A separate button runs the service executable's uninstaller when that service is registered.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LdapSynchronizationEngine;
using ObleNia.Controls;

namespace ObleNia.Pages
{
    /// <summary>
    /// Логика взаимодействия для PageNorvinixLogin.xaml
    /// </summary>
    public partial class PageNorvinixLogin : UserControl, IConfigApplier
    {
        public PageNorvinixLogin()
        {
            InitializeComponent();
            okImage.Visibility = Visibility.Hidden;
            dontUseProxyCbx.IsChecked = true;

            // The remove button is enabled only when a service with this name, compared ignoring
            // case, is registered on the machine.
            if (ServiceController.GetServices().Any(s => s.ServiceName.Equals("Norvinix Ldap Synchronization Service", StringComparison.InvariantCultureIgnoreCase)))
            {
                removeServiceBtn.IsEnabled = true;
            }
        }

        public Spinner Spinner
        {
            get { return (Spinner)GetValue(SpinnerProperty); }
            set { SetValue(SpinnerProperty, value); }
        }

        public static readonly DependencyProperty SpinnerProperty =
            DependencyProperty.Register("Spinner", typeof(Spinner), typeof(PageNorvinixLogin), new PropertyMetadata(null));

        /// <summary>
        /// Returns true once SetNorvinixConnectionParams completes. Any exception is shown in a
        /// message box and yields false, including a FormatException from int.Parse on an empty or
        /// non-numeric proxy port. Control values are read through the dispatcher, so this can run
        /// inside the spinner callback.
        /// </summary>
        public bool ValidateAndSet()
        {
            try
            {
                string server = null, login = null, password = null;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    server = serverTextBox.Text;
                    login = loginTextBox.Text;
                    password = passwordTextBox.Password;
                });

                NorvinixProxySettings proxySettings = null;
                bool useCustomProxy = false;
                // An unchecked or indeterminate (null) "don't use proxy" box means a custom proxy
                // is used.
                Application.Current.Dispatcher.Invoke(() => { useCustomProxy = !(dontUseProxyCbx.IsChecked ?? false); });
                if (useCustomProxy)
                {
                    proxySettings = new NorvinixProxySettings();
                    Application.Current.Dispatcher.Invoke(()=>
                    {
                        proxySettings.Host = proxyHostTxt.Text;
                        proxySettings.Port = int.Parse(proxyPortTxt.Text);
                        proxySettings.Login = proxyLoginTxt.Text;
                        proxySettings.Password = proxyPasswordTxt.Password;
                    });
                }

                Engine.Instance.SetNorvinixConnectionParams(server, login, password, proxySettings);
                
                return true;
            }
            catch (Exception exception)
            {
                Application.Current.Dispatcher.Invoke(()=> MessageBox.Show(exception.Message ?? "", "Login error", MessageBoxButton.OK, MessageBoxImage.Error));
                return false;
            }
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            Spinner.AsyncExecute(() => 
            {
                // The tick is shown only after a successful call; a failure hides it again.
                if (ValidateAndSet())
                {
                    Application.Current.Dispatcher.Invoke(() => okImage.Visibility = Visibility.Visible);
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() => okImage.Visibility = Visibility.Hidden);
                }
            });
        }


        private void ServerTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetLoginBtnEnabled();
            okImage.Visibility = Visibility.Hidden;
        }

        private void LoginTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetLoginBtnEnabled();
            okImage.Visibility = Visibility.Hidden;
        }

        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetLoginBtnEnabled();
            okImage.Visibility = Visibility.Hidden;
        }

        private void SetLoginBtnEnabled()
        {
            // Login is allowed once server, login and password are all non-empty, and either no
            // proxy is used or a proxy host is given. Proxy port, login and password are not
            // required here. For example, with the proxy box unchecked and the host empty, the
            // result is false.
            loginBtn.IsEnabled = !string.IsNullOrEmpty(serverTextBox.Text) &&
                                 !string.IsNullOrEmpty(loginTextBox.Text) &&
                                 !string.IsNullOrEmpty(passwordTextBox.Password) &&
                                 (dontUseProxyCbx.IsChecked == true || dontUseProxyCbx.IsChecked != true && !string.IsNullOrEmpty(proxyHostTxt.Text));

            // The wizard's Next follows the Login button. The parent must be an Xceed WizardPage
            // for this cast to succeed.
            if (Parent != null)
            {
                ((Xceed.Wpf.Toolkit.WizardPage)Parent).CanSelectNextPage = loginBtn.IsEnabled;
            }
        }

        private void RemoveServiceBtn_Click(object sender, RoutedEventArgs e)
        {
            string serviceLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "NorvinixLdapSynchronizationService.exe");
            ProcessStartInfo startInfo;
            // Without admin rights, the uninstaller is started with the "runas" verb, which needs
            // UseShellExecute and raises an elevation prompt.
            if (!App.IsRunningAsAdministrator())
            {
                startInfo = new ProcessStartInfo(serviceLocation, "--uninstall") { UseShellExecute = true, Verb = "runas" };
            }
            else
            {
                startInfo = new ProcessStartInfo(serviceLocation, "--uninstall");
            }

            // A Win32Exception, such as a declined elevation prompt or a missing executable, is
            // ignored and the button stays enabled.
            try
            {
                var process = Process.Start(startInfo);
                // Waits synchronously for the uninstaller; only exit code 0 disables the button.
                process.WaitForExit();
                if (process.ExitCode == 0)
                {
                    removeServiceBtn.IsEnabled = false;
                }
            }
            catch (Win32Exception)
            {
            }
        }

        private void PageNorvinixLogin_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        public void ApplyConfig(EngineConfig config)
        {
            // Throws ArgumentNullException for a null config. When there are no proxy settings,
            // the proxy fields and checkbox are left as they are.
            if (config == null) throw new ArgumentNullException("config");

            serverTextBox.Text = config.NorvinixServer;
            loginTextBox.Text = config.NorvinixLogin;
            passwordTextBox.Password = config.NorvinixPassword;
            if (config.NorvinixProxySettings != null)
            {
                dontUseProxyCbx.IsChecked = false;
                proxyHostTxt.Text = config.NorvinixProxySettings.Host;
                proxyPortTxt.Text = config.NorvinixProxySettings.Port.ToString();
                proxyLoginTxt.Text = config.NorvinixProxySettings.Login;
                proxyPasswordTxt.Password = config.NorvinixProxySettings.Password;
            }
        }

        private void DontUseProxyCbx_OnChecked(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) state counts as unchecked, so the proxy grid is shown.
            bool enabled = dontUseProxyCbx.IsChecked ?? false;
            proxyGrid.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;
            SetLoginBtnEnabled();
            okImage.Visibility = Visibility.Hidden;
        }

        private void ProxyPortTxt_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int port;
            // Checks the text as it would read with the new input appended at the end, rejecting
            // non-digits and values outside 1 to 65535. For example, "6553" plus "6" gives 65536
            // and is blocked, and "0" typed into an empty box gives 0 and is blocked.
            if (!int.TryParse(proxyPortTxt.Text + e.Text, out port))
            {
                e.Handled = true;
                return;
            }

            if (port <= 0 || port > 65535)
            {
                e.Handled = true;
                return;
            }
            
            e.Handled = false;
        }

        private void ProxyHostTxt_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SetLoginBtnEnabled();
            okImage.Visibility = Visibility.Hidden;
        }

        private void ProxyPortTxt_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SetLoginBtnEnabled();
            okImage.Visibility = Visibility.Hidden;
        }

        private void ProxyLoginTxt_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SetLoginBtnEnabled();
            okImage.Visibility = Visibility.Hidden;
        }

        private void ProxyPasswordTxt_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            SetLoginBtnEnabled();
            okImage.Visibility = Visibility.Hidden;
        }
    }
}
