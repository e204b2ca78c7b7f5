/*
 * Holds form input for registration and login, checked by DataAnnotations before use; neither
 * class is a set of the context, so nothing here is stored directly.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class RegistrationViewModel
    {
        [Required(ErrorMessage = "First name is required")]
        public string Mem_Name { get; set; }
        public string Mem_LName { get; set; }
        [Required(ErrorMessage = "Email is required"), EmailAddress]
        public string Email { get; set; }
        [Required(ErrorMessage = "Password is required")]
        public string Password { get; set; }
        /// <summary>
        /// Compare fails whenever the two values differ, so a null confirmation with a set password
        /// is rejected even without Required.
        /// </summary>
        [Compare("Password", ErrorMessage = "Passwords do not match")]
        public string ConfirmPassword { get; set; }
        public string Mem_Gender { get; set; }
        public int Mem_Login_Status { get; set; }
        public int requestId { get; set; }
    }

    public class LoginViewModel
    {
        [Required]
        public string Email { get; set; }
        [Required]
        public string Password { get; set; }
        public int requestId { get; set; }
    }
}
