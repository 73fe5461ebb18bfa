// Stand-in for the Norvinix client library's recipient group model: see NorvinixServiceClient.cs.
namespace NorvinixServices.Model
{
    public class RecipientGroup
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsUsbAttack { get; set; }
    }
}
