/*
 * Shows a modal WPF dialog where the user picks which LDAP attribute names feed each field of an
 * LdapFieldsMapping. ShowDialog creates the window with the caller's mapping, or a default one
 * when none is given. The Loaded handler fills the combo boxes with suggested attribute names and
 * copies the mapping's values into the inputs. On OK, the mapping is rebuilt from the inputs. The
 * caller receives that new mapping only when OK was pressed; otherwise it gets null.
 */
using System.Windows;
using LdapSynchronizationEngine;

namespace ObleNia.Dialogs
{
    /// <summary>
    /// Interaction logic for LdapAttributesMapping.xaml
    /// </summary>
    public partial class LdapAttributesMapping
    {
        /// <summary>
        /// Suggestion lists for the combo boxes; the one name list serves full, first and last name
        /// alike. The saved values come from each control's Text, not from these arrays.
        /// </summary>
        private static readonly string[] defaultNameFields = new[] { "cn", "commonName", "displayName", "name", "middleName", "givenName", "sn", "surname" };
        private static readonly string[] defaultMailFields = new[] { "mail", "otherMailbox", "mailAddress" };
        private static readonly string[] defaultPhoneFields = new[] { "telephoneNumber", "otherTelephone", "mobile", "otherMobile", "primaryInternationalISDNNumber", "ipPhone", "otherIpPhone", "homePhone", "otherHomePhone", "facsimileTelephoneNumber", "otherFacsimileTelephoneNumber" };
        private static readonly string[] defaultLocationFields = new [] { "location", "meetingLocation", "birthLocation", "l" };
        private static readonly string[] defaultLanguageFields = new [] { "preferredLanguage", "meetingLanguage" };
        /// <summary>
        /// Mapping being edited: assigned by ShowDialog before the window is shown, then replaced
        /// by a new object on OK.
        /// </summary>
        private LdapFieldsMapping mapping;

        public static LdapFieldsMapping ShowDialog(Window owner, LdapFieldsMapping mapping)
        {
            // The default mapping leaves StaffType, Comment, Link and Gender unset.
            var window = new LdapAttributesMapping
            {
                Owner = owner,
                mapping = mapping ?? new LdapFieldsMapping
                {
                    FullName = "cn",
                    FirstName = "givenName",
                    LastName = "sn",
                    EmailAddress = "mail",
                    PhoneNumber = "telephoneNumber",
                    Location = "l",
                    Language = "preferredLanguage",
                    Division = "ou"
                }
            };
            // Window.ShowDialog returns bool?; only true, set by the OK handler, yields the
            // mapping, while false or null (window closed another way) yields null.
            return window.ShowDialog() == true ? window.mapping : null;
        }

        private LdapAttributesMapping()
        {
            InitializeComponent();
        }

        private void OkBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // A new object is built instead of editing the passed-in one, so a cancelled dialog
            // leaves the caller's mapping unchanged.
            mapping = new LdapFieldsMapping
            {
                FullName = fullNameCbx.Text,
                FirstName = firstNameCbx.Text,
                LastName = lastNameCbx.Text,
                EmailAddress = emailAddressCbx.Text,
                PhoneNumber = phoneNumberCbx.Text,
                Location = locationCbx.Text,
                StaffType = staffTypeTxb.Text,
                Comment = commentTxb.Text,
                Link = linkTxb.Text,
                Language = languageCbx.Text,
                Division = divisionTxb.Text,
                Gender = genderTxb.Text
            };
            // Setting DialogResult closes the modal window and becomes ShowDialog's return value.
            DialogResult = true;
        }

        private void CancelBtn_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Runs after ShowDialog has set mapping, so mapping is never null here.
        /// </summary>
        private void LdapAttributesMapping_OnLoaded(object sender, RoutedEventArgs e)
        {
            foreach (var field in defaultNameFields)
            {
                fullNameCbx.Items.Add(field);
                firstNameCbx.Items.Add(field);
                lastNameCbx.Items.Add(field);
            }

            foreach (var field in defaultMailFields)
            {
                emailAddressCbx.Items.Add(field);
            }

            foreach (var field in defaultPhoneFields)
            {
                phoneNumberCbx.Items.Add(field);
            }

            foreach (var field in defaultLocationFields)
            {
                locationCbx.Items.Add(field);
            }

            foreach (var field in defaultLanguageFields)
            {
                languageCbx.Items.Add(field);
            }

            // Values are copied after the suggestion items are added; each input shows the
            // mapping's current attribute name.
            fullNameCbx.Text = mapping.FullName;
            firstNameCbx.Text = mapping.FirstName;
            lastNameCbx.Text = mapping.LastName;
            emailAddressCbx.Text = mapping.EmailAddress;
            phoneNumberCbx.Text = mapping.PhoneNumber;
            locationCbx.Text = mapping.Location;
            staffTypeTxb.Text = mapping.StaffType;
            commentTxb.Text = mapping.Comment;
            linkTxb.Text = mapping.Link;
            languageCbx.Text = mapping.Language;
            divisionTxb.Text = mapping.Division;
            genderTxb.Text = mapping.Gender;
        }
    }
}
