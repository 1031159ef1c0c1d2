/*
 * Carries the two credentials the sign-in form posts; model validation fails while either one is
 * empty.
 */
using System.ComponentModel.DataAnnotations;

namespace StatusWebWebsite.Models
{
    // The login form of Views/Account/Login.
    public class LoginViewModel
    {
        [Required]
        [Display(Name = "Login name")]
        public string LoginName { get; set; }

        /// <summary>
        /// The Password data type makes editor helpers render a masked input.
        /// </summary>
        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; }
    }
}
