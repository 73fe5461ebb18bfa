// Stand-in for the Norvinix client library's recipient model: see NorvinixServiceClient.cs.
namespace NorvinixServices.Model
{
    public class Recipient
    {
        /// <summary>
        /// The recipient group it belongs to; set by the client.
        /// </summary>
        public int GroupId { get; set; }

        public string Name { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Mail { get; set; }

        public string Phone { get; set; }

        public string Location { get; set; }

        public string StaffType { get; set; }

        public string Description { get; set; }

        public string Link { get; set; }

        public string Language { get; set; }

        public string Division { get; set; }

        public string Gender { get; set; }

        public string ObjectGuid { get; set; }

        public string DistinguishedName { get; set; }
    }
}
