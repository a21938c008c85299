// Stand-in for the user profile of the old Facebook REST toolkit: the fields the contact importer
// reads, set by whoever makes the user.
using System;
using System.Drawing;

namespace Facebook.Entity
{
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }

    public class User
    {
        public string Name { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public Gender Sex { get; set; }

        public DateTime? Birthday { get; set; }

        public string AboutMe { get; set; }

        public string Interests { get; set; }

        public Image Picture { get; set; }
    }
}
