// Stand-in for the user profile of the old Facebook REST toolkit: the fields the contact importer
// reads, set by whoever makes the user (a text the profile lacks is empty).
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
        public string Name { get; set; } = string.Empty;

        public string FirstName { get; set; } = string.Empty;

        public string LastName { get; set; } = string.Empty;

        public Gender Sex { get; set; }

        public DateTime? Birthday { get; set; }

        public string AboutMe { get; set; } = string.Empty;

        public string Interests { get; set; } = string.Empty;

        public Image Picture { get; set; }
    }
}
