/*
 * Builds a flat user record from one LDAP search result entry, reading each attribute whose name
 * is given by the supplied field mapping. The constructor takes only the first value of each
 * attribute. GetIfExist returns null for an absent attribute and turns a binary value into escaped
 * hex text. Names, phone and gender are normalized once at construction, and private setters keep
 * every value fixed afterwards. IsValidPhone checks the stored phone each time it is read, and
 * ValidPhone returns the phone only when that check passes.
 */
using System;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text;

namespace LdapSynchronizationEngine
{
    internal class LdapUser
    {
        /// <summary>
        /// Throws before reading anything when the mapping is null or empty. A mapping field left
        /// blank or whitespace skips its attribute, so that property stays null.
        /// </summary>
        public LdapUser(SearchResultEntry userItem, LdapFieldsMapping mapping)
        {
            if (mapping == null || mapping.IsEmpty)
            {
                throw new ApplicationException("Ldap fields mapping not set or empty");
            }

            // The distinguished name is read directly rather than through GetIfExist, so the entry
            // must carry it. The objectGUID value comes back from GetIfExist in escaped hex form
            // when it is stored as bytes.
            DistinguishedName = userItem.Attributes["distinguishedName"][0].ToString();
            ObjectGuid = GetIfExist(userItem, "objectGUID");

            if (!string.IsNullOrWhiteSpace(mapping.FullName))
            {
                // Commas are stripped from the three name fields only, so "Doe, John" becomes "Doe
                // John".
                Name = userItem.Attributes.Contains(mapping.FullName)
                    ? userItem.Attributes[mapping.FullName][0].ToString().Replace(",", string.Empty)
                    : null;
            }

            if (!string.IsNullOrWhiteSpace(mapping.FirstName))
            {
                FirstName = userItem.Attributes.Contains(mapping.FirstName)
                    ? userItem.Attributes[mapping.FirstName][0].ToString().Replace(",", string.Empty)
                    : null;
            }

            if (!string.IsNullOrWhiteSpace(mapping.LastName))
            {
                LastName = userItem.Attributes.Contains(mapping.LastName)
                    ? userItem.Attributes[mapping.LastName][0].ToString().Replace(",", string.Empty)
                    : null;
            }

            if (!string.IsNullOrWhiteSpace(mapping.EmailAddress))
            {
                Mail = GetIfExist(userItem, mapping.EmailAddress);
            }

            if (!string.IsNullOrWhiteSpace(mapping.PhoneNumber))
            {
                Phone = GetIfExist(userItem, mapping.PhoneNumber);
                // Every space is removed, so "+44 20 7946" is stored as "+44207946".
                if (Phone != null)
                    Phone = Phone.Replace(" ", string.Empty);
            }

            if (!string.IsNullOrWhiteSpace(mapping.Location))
            {
                Location = GetIfExist(userItem, mapping.Location);
            }

            if (!string.IsNullOrWhiteSpace(mapping.StaffType))
            {
                StaffType = GetIfExist(userItem, mapping.StaffType);
            }

            if (!string.IsNullOrWhiteSpace(mapping.Comment))
            {
                Description = GetIfExist(userItem, mapping.Comment);
            }

            if (!string.IsNullOrWhiteSpace(mapping.Link))
            {
                Link = GetIfExist(userItem, mapping.Link);
            }

            if (!string.IsNullOrWhiteSpace(mapping.Language))
            {
                Language = GetIfExist(userItem, mapping.Language);
            }

            if (!string.IsNullOrWhiteSpace(mapping.Division))
            {
                Division = GetIfExist(userItem, mapping.Division);
            }

            if (!string.IsNullOrWhiteSpace(mapping.Gender))
            {
                // The value is lowercased and trimmed before matching, so " Female " becomes
                // "female" and then "f". Values already equal to "m" or "f" are kept, and any
                // other value becomes null.
                Gender = GetIfExist(userItem, mapping.Gender)?.ToLower()?.Trim();
                if (Gender != null)
                {
                    if (Gender.Equals("male", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Gender = "m";
                    }
                    else if (Gender.Equals("female", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Gender = "f";
                    }
                    else if (Gender != "m" && Gender != "f")
                    {
                        Gender = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the attribute is absent. A byte array becomes escaped hex text, and
        /// any other value is converted with ToString.
        /// </summary>
        private static string GetIfExist(SearchResultEntry userItem, string prop)
        {
            if (!userItem.Attributes.Contains(prop))
            {
                return null;
            }

            if (userItem.Attributes[prop][0] is byte[])
            {
                var s = new StringBuilder();
                foreach (byte b in (byte[])userItem.Attributes[prop][0])
                {
                    // Each byte becomes a backslash followed by two lowercase hex digits, so bytes
                    // 0x0A and 0xFF give "\0a\ff".
                    s.Append(string.Format("\\{0:x2}", b));
                }
                return s.ToString();
            }

            return userItem.Attributes[prop][0]?.ToString();
        }

        public string Name { get; private set; }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }

        public string Mail { get; private set; }

        public string Description { get; private set; }

        public string DistinguishedName { get; private set; }

        public string Phone { get; private set; }

        public string Location { get; private set; }

        public string StaffType { get; private set; }

        public string Link { get; private set; }

        public string Language { get; private set; }

        public string Division { get; private set; }

        public string Gender { get; private set; }

        public string ObjectGuid { get; private set; }

        public string ValidPhone
        {
            get
            {
                if (!IsValidPhone)
                    return null;
                return Phone;
            }
        }

        /// <summary>
        /// The phone must not be blank, must contain no spaces and must hold at least three digits.
        /// Every character must be a digit, except for a '+' in the first position.
        /// </summary>
        public bool IsValidPhone
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Phone))
                    return false;
                if (Phone.Contains(" "))
                    return false;
                if (Phone.Count(char.IsDigit) < 3)
                    return false;
                for (int i = 0; i < Phone.Length; i++)
                {
                    if (char.IsDigit(Phone[i]))
                        continue;
                    // A non-digit passes only when it is a '+' at index 0. "+4412" is valid, but
                    // "44+12" and "44-12" are not.
                    if (i != 0 || Phone[i] != '+')
                        return false;
                }

                return true;
            }
        }
    }
}
