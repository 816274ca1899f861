/*
 * Holds a user's user name, email, first name, surname and retailer id as strings.
 */
namespace Cydarex.Models.Entities
{
    public class UserEntity
    {
        public string UserName { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string Surname { get; set; }

        public string RetailerGuid { get; set; }
    }
}
