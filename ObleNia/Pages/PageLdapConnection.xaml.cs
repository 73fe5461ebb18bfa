/*
 * A wizard page that collects LDAP connection settings and passes them to Engine.Instance. Any
 * edit hides okImage, the success mark, and rechecks whether the login button and the wizard's
 * Next step are allowed. Toggling SSL or global catalog rewrites the port to the matching standard
 * port. The login button runs ValidateAndSet through the Spinner: it reads the controls on the UI
 * dispatcher, hands the values to the engine and reports failures in a message box. ApplyConfig
 * fills the controls from a saved EngineConfig.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LdapSynchronizationEngine;
using ObleNia.Controls;

namespace ObleNia.Pages
{
  public partial class PageLdapConnection : UserControl, IConfigApplier
  {
    /// <summary>
    /// LoginBtn_Click runs its work through this Spinner's AsyncExecute.
    /// </summary>
    public static readonly DependencyProperty SpinnerProperty = DependencyProperty.Register("Spinner", typeof(Spinner), typeof(PageLdapConnection), new PropertyMetadata(null)); public Spinner Spinner
    {
      get { return (Spinner)GetValue(SpinnerProperty); }
      set { SetValue(SpinnerProperty, value); }
    }

    public PageLdapConnection()
    {
      InitializeComponent();
      // The success mark stays hidden until a login attempt succeeds.
      okImage.Visibility = Visibility.Collapsed;
      // Default authentication type, which ApplyConfig can later overwrite.
      cbxAuthType.SelectedItem = System.DirectoryServices.Protocols.AuthType.Negotiate;
    }

    private void ServerTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      SetLoginBtnEnabled();
      okImage.Visibility = Visibility.Collapsed;
    }

    private void LoginTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      SetLoginBtnEnabled();
      if (okImage != null)
      {
        okImage.Visibility = Visibility.Collapsed;
      }
    }

    private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
      SetLoginBtnEnabled();
      okImage.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Picks the port from the two checkboxes and overwrites any port typed by hand: SSL with GC
    /// gives 3269, SSL alone 636, GC alone 3268, neither 389.
    /// </summary>
    private void UpdatePortValue()
    {
      bool isSsl = sslCheckBox.IsChecked == true;
      bool isGc = globalCatalogCheckBox.IsChecked == true;
      if (isSsl)
      {
        portTextBox.Text = isGc ? "3269" : "636";
      }
      else
      {
        portTextBox.Text = isGc ? "3268" : "389";
      }
    }

    /// <summary>
    /// Each checkbox change clears an earlier success, rechecks the login button and recomputes the
    /// port.
    /// </summary>
    private void SslCheckBox_OnChecked(object sender, RoutedEventArgs e)
    {
      SetLoginBtnEnabled();
      okImage.Visibility = Visibility.Collapsed;
      UpdatePortValue();
    }

    private void SslCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
    {
      SetLoginBtnEnabled();
      okImage.Visibility = Visibility.Collapsed;
      UpdatePortValue();
    }

    private void GlobalCatalogCheckBox_OnChecked(object sender, RoutedEventArgs e)
    {
      SetLoginBtnEnabled();
      okImage.Visibility = Visibility.Collapsed;
      UpdatePortValue();
    }

    private void GlobalCatalogCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
    {
      SetLoginBtnEnabled();
      okImage.Visibility = Visibility.Collapsed;
      UpdatePortValue();
    }

    /// <summary>
    /// Marks typed input as handled, which blocks it, when it contains any non-digit: "7" is
    /// accepted, "-" or "a" is rejected.
    /// </summary>
    private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
    {
      System.Text.RegularExpressions.Regex regex =
        new System.Text.RegularExpressions.Regex("[^0-9]+");
      e.Handled = regex.IsMatch(e.Text);
    }

    /// <summary>
    /// Returns true once the engine has accepted the values. Any exception is shown in a message
    /// box and gives false, including one from parsing the port, from the auth type cast or from
    /// the engine. It may run off the UI thread through the Spinner.
    /// </summary>
    public bool ValidateAndSet()
    {
      try
      {
        string host = null;
        int port = 0;
        string baseDn = null;
        string login = null;
        string password = null;
        bool useSsl = false;
        bool useGlobalCatalog = false;
        System.DirectoryServices.Protocols.AuthType authType =
          System.DirectoryServices.Protocols.AuthType.Anonymous;
        // Controls are read inside a synchronous Dispatcher.Invoke so they are accessed on the UI
        // thread and the locals are filled before the engine call.
        Application.Current.Dispatcher.Invoke(() =>
        {
          host = serverTextBox.Text;
          login = loginTextBox.Text;
          password = passwordTextBox.Password;
          baseDn = baseDnTextBox.Text;
          // An empty port throws FormatException and a value above int.MaxValue throws
          // OverflowException; both land in the catch below.
          port = int.Parse(portTextBox.Text);
          useSsl = sslCheckBox.IsChecked == true;
          useGlobalCatalog = globalCatalogCheckBox.IsChecked == true;
          // With no auth type selected, this unboxing cast throws and the catch reports it.
          authType = (System.DirectoryServices.Protocols.AuthType)cbxAuthType.SelectedItem;
        });
        Engine.Instance.SetLdapConnectionParams(host, port, login, password, authType, useSsl,
          useGlobalCatalog, baseDn);
        return true;
      }
      catch (Exception e)
      {
        // The message box is shown through the dispatcher because the failure may have been caught
        // on a worker thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
          System.Windows.MessageBox.Show(e.Message ?? "", "Connection error", MessageBoxButton.OK, MessageBoxImage.Stop);
        });
        return false;
      }
    }

    /// <summary>
    /// Shows the success mark only if ValidateAndSet succeeds; both outcomes change visibility on
    /// the UI thread.
    /// </summary>
    private void LoginBtn_Click(object sender, RoutedEventArgs e)
    {
      Spinner.AsyncExecute(() =>
      {
        if (ValidateAndSet())
        {
          Application.Current.Dispatcher.Invoke(() =>
          {
            okImage.Visibility = Visibility.Visible;
          });
        }
        else
        {
          Application.Current.Dispatcher.Invoke(() =>
          {
            okImage.Visibility = Visibility.Collapsed;
          });
        }
      });
    }

    /// <summary>
    /// Does nothing while loginBtn is not yet assigned.
    /// </summary>
    private void SetLoginBtnEnabled()
    {
      if (loginBtn != null)
      {
        // Server, login and password must be non-empty, and port and base DN must hold
        // non-whitespace text. The same result decides whether the wizard may move to its next
        // page, which assumes this control's parent is a WizardPage.
        loginBtn.IsEnabled = !string.IsNullOrEmpty(serverTextBox.Text) &&
            !string.IsNullOrEmpty(loginTextBox.Text) && !string.IsNullOrEmpty(passwordTextBox.Password) &&
                             !string.IsNullOrWhiteSpace(portTextBox.Text) && !string.IsNullOrWhiteSpace(baseDnTextBox.Text);
        (this.Parent as Xceed.Wpf.Toolkit.WizardPage).CanSelectNextPage = loginBtn.IsEnabled;
      }
    }

    /// <summary>
    /// A different auth type clears an earlier successful login.
    /// </summary>
    private void CbxAuthType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      okImage.Visibility = Visibility.Collapsed;
    }

    private void PageLdapConnection_OnLoaded(object sender, RoutedEventArgs e)
    {
    }

    public void ApplyConfig(EngineConfig config)
    {
      if (config == null)
      {
        throw new ArgumentNullException("config");
      }
      // Checkboxes are applied before the port because their Checked and Unchecked handlers
      // overwrite portTextBox; setting the port last keeps the configured value.
      sslCheckBox.IsChecked = config.LdapSsl;
      globalCatalogCheckBox.IsChecked = config.LdapGC;
      serverTextBox.Text = config.LdapServer;
      loginTextBox.Text = config.LdapLogin;
      passwordTextBox.Password = config.LdapPassword;
      baseDnTextBox.Text = config.LdapBaseDN;
      portTextBox.Text = config.LdapPort.ToString();
      cbxAuthType.SelectedItem = config.LdapAuthType;
    }
  }
}
