using System.Windows;

namespace ObleNia.Dialogs
{
    /// <summary>
    /// Asks for a new recipient group's name and whether it is a USB attack group.
    /// </summary>
    public partial class AddRecipientGroup : Window
    {
        public AddRecipientGroup()
        {
            InitializeComponent();
        }

        public string GroupName
        {
            get { return groupNameTxb.Text; }
        }

        public bool IsUsbAttack
        {
            get { return usbAttackCbx.IsChecked == true; }
        }

        private void OkBtn_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
