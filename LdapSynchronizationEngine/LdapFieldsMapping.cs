/*
 * Holds twelve settable string fields, one per person attribute such as name, email or division,
 * in a serializable class. IsEmpty reports whether none of them carries text.
 */
using System;

namespace LdapSynchronizationEngine
{
    /// <summary>
    /// The Serializable attribute lets runtime serializers write and read every property value of a
    /// mapping as one object.
    /// </summary>
    [Serializable]
    public class LdapFieldsMapping
    {
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string Location { get; set; }
        public string StaffType { get; set; }
        public string Comment { get; set; }
        public string Link { get; set; }
        public string Language { get; set; }
        public string Division { get; set; }

        public bool IsEmpty
        {
            // True only when all twelve strings are null, empty or whitespace. A single non-blank
            // field, such as EmailAddress set to "mail", makes it false.
            get { return String.IsNullOrWhiteSpace(FullName) && String.IsNullOrWhiteSpace(FirstName) && String.IsNullOrWhiteSpace(LastName) && String.IsNullOrWhiteSpace(Gender) && String.IsNullOrWhiteSpace(EmailAddress) && String.IsNullOrWhiteSpace(PhoneNumber) && String.IsNullOrWhiteSpace(Location) && String.IsNullOrWhiteSpace(StaffType) && String.IsNullOrWhiteSpace(Comment) && String.IsNullOrWhiteSpace(Link) && String.IsNullOrWhiteSpace(Language) && String.IsNullOrWhiteSpace(Division); }
        }
    }
}
