using Yummy.Types;

namespace Yummy.Central.Messages
{
    /// <summary>
    /// A user's main details, shared by the register and change-info commands. The class has no
    /// rules on its values.
    /// </summary>
    public class UserPrimeInfo 
    {
        public int Id {get; set;}

        /// <summary>
        /// User's login
        /// </summary>
        public string Username {get; set;}

        /// <summary>
        /// User's email address
        /// </summary>
        public string Email {get; set;}

        /// <summary>
        /// Common name of the user.  Typically: "First Last"
        /// </summary>
        public string DisplayName {get; set;}
    }
}
