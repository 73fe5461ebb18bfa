using System.Security.Principal;
using System.Windows;

namespace ObleNia
{
    /// <summary>
    /// The wizard's start: opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
        public static bool IsRunningAsAdministrator()
        {
            // Under UAC this is false for an administrator's unelevated process, because only an
            // elevated token holds the role.
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
