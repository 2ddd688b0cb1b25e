namespace SytaRen.Web
{
    /**
    * RegisterModel to hold user registration information
    */
    public class RegisterModel
    {
        public long? UserId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public long InstitutionId { get; set; }
        public bool IsTeacher { get; set; }
        public bool IsAdmin { get; set; }
        public bool ChangePassword { get; set; }

        /// <summary>
        /// Returns if the user's registration information seems valid
        /// </summary>
        public bool IsValid()
        {
            // Username, Password and FullName must be non-null. Email and UserId are not checked.
            // Minimums: username 3, password 5, full name 1, institution id 1.
            return Username.Length >= 3 &&
                   Password.Length >= 5 &&
                   FullName.Length >= 1 &&
                   InstitutionId >= 1;
        }
    }
}
