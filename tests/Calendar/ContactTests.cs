/*
 * Checks vCard reading and writing with Card and ContactConvert. The same contact, written once in
 * 3.0 syntax and once in 4.0 syntax, is parsed into an IContact and flattened by Describe into one
 * pipe-separated string. It is then composed back at the given version and parsed again, and both
 * passes must give the same string. The other tests cover several cards in one stream, text that
 * holds no card, the mailing name of an address, linked attachments, telephones and members set
 * directly, and structured values kept by Clone.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MailClient.Contact;
using MailClient.iCalendar;
using Xunit;

namespace MailClient.Tests.Calendar
{
    public class ContactTests
    {
        /// <summary>
        /// Card30 and Card40 hold the same data and differ only in version syntax: 3.0 writes TYPE
        /// lists unquoted and the birthday with dashes, while 4.0 gives telephones as tel: URIs,
        /// quotes a TYPE list with two values and writes the birthday without dashes. Both escape a
        /// comma in NOTE.
        /// </summary>
        private const string Card30 =
            "BEGIN:VCARD\r\nVERSION:3.0\r\n" +
            "N:Doe;Jane;Quinn;Dr.;PhD\r\nFN:Jane Doe\r\n" +
            "ORG:Example Ltd;Research\r\nTITLE:Chemist\r\n" +
            "EMAIL;TYPE=INTERNET,WORK:jane@example.org\r\nEMAIL;TYPE=INTERNET,HOME:jane.home@example.net\r\n" +
            "TEL;TYPE=WORK,VOICE:+420 123 456 789\r\nTEL;TYPE=CELL:+420 777 000 111\r\n" +
            "ADR;TYPE=HOME:;;Main Street 1;Prague;;11000;Czech Republic\r\n" +
            "BDAY:1985-04-12\r\nURL:http://example.org/jane\r\nNOTE:Met at the conference\\, 2023\r\n" +
            "END:VCARD\r\n";

        private const string Card40 =
            "BEGIN:VCARD\r\nVERSION:4.0\r\nKIND:individual\r\n" +
            "N:Doe;Jane;Quinn;Dr.;PhD\r\nFN:Jane Doe\r\n" +
            "ORG:Example Ltd;Research\r\nTITLE:Chemist\r\n" +
            "EMAIL;TYPE=work:jane@example.org\r\nEMAIL;TYPE=home:jane.home@example.net\r\n" +
            "TEL;VALUE=uri;TYPE=\"voice,work\":tel:+420-123-456-789\r\nTEL;VALUE=uri;TYPE=cell:tel:+420-777-000-111\r\n" +
            "ADR;TYPE=home:;;Main Street 1;Prague;;11000;Czech Republic\r\n" +
            "BDAY:19850412\r\nURL:http://example.org/jane\r\nNOTE:Met at the conference\\, 2023\r\n" +
            "END:VCARD\r\n";

        /// <summary>
        /// Encodes the text as UTF-8 into a memory stream, the form the Card constructor reads.
        /// </summary>
        private static Card Read(string text)
        {
            return new Card(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Joins the compared fields in a fixed order, so any field lost or changed by a round trip
        /// shows as a string difference. Each list becomes comma-separated Purpose=value pairs.
        /// </summary>
        private static string Describe(IContact c)
        {
            return string.Join("|", new[] {
                c.Name.DisplayName, c.Name.FirstName, c.Name.MiddleName, c.Name.LastName, c.Name.Prefix, c.Name.Suffix,
                c.Organization, c.Department, c.Title, c.Comment, c.Birthday.ToString("yyyy-MM-dd"),
                string.Join(",", c.Emails.Select(e => e.Purpose + "=" + e.Email.Address)),
                string.Join(",", c.Telephones.Select(t => t.Purpose + "=" + t.Telephone)),
                string.Join(",", c.Addresses.Select(a => a.Purpose + "=" + a.Street + "/" + a.City + "/" + a.Zip + "/" + a.Country)),
                string.Join(",", c.URIs.Select(u => u.Purpose + "=" + u.Url)) });
        }

        [Theory]
        [InlineData(Card30, 3, "+420 123 456 789", "+420 777 000 111")]
        [InlineData(Card40, 4, "tel:+420-123-456-789", "tel:+420-777-000-111")]
        public void VCardConvertsToAContactAndBack(string text, int version, string workPhone, string cellPhone)
        {
            // Only the telephone values depend on the version, so they come from the theory data.
            // Everything else must match for both cards, including numbered purposes such as
            // EMAIL_1 and WORK_1, and the NOTE with its backslash escape removed.
            string expected = "Jane Doe|Jane|Quinn|Doe|Dr.|PhD|Example Ltd|Research|Chemist|Met at the conference, 2023|1985-04-12|" +
                "EMAIL_1=jane@example.org,EMAIL_2=jane.home@example.net|WORK_1=" + workPhone + ",CELL_1=" + cellPhone + "|" +
                "HOME_1=Main Street 1/Prague/11000/Czech Republic|URL_1=http://example.org/jane";

            IContact contact = ContactConvert.ToContact(Read(text));
            Assert.Equal(expected, Describe(contact));

            // Passing a null card by ref leaves UpdateCardFromContact to create the card itself,
            // at the requested version.
            Card card = null;
            ContactConvert.UpdateCardFromContact(ref card, contact, new Version(version, 0));
            string composed = card.Compose();

            Assert.Contains("VERSION:" + version + ".0\r\n", composed);
            // The composed text is parsed again and must describe the same contact, so nothing is
            // lost when writing.
            Assert.Equal(expected, Describe(ContactConvert.ToContact(Read(composed))));
        }

        [Fact]
        public void CardsOfOneFileAreReadOneAfterAnotherAndTextWithoutACardIsRejected()
        {
            // Both cards share one reader, and each Card constructed on it must take exactly one
            // card, so the second one reads VERSION 4.0. An N line with no BEGIN:VCARD around it
            // must throw FormatException.
            CalendarStreamReader reader = new CalendarStreamReader(new MemoryStream(Encoding.UTF8.GetBytes(Card30 + "\r\n" + Card40)));

            Assert.Equal("3.0", new Card(reader).Properties.GetTextValueProperty("VERSION"));
            Assert.Equal("4.0", new Card(reader).Properties.GetTextValueProperty("VERSION"));
            Assert.Throws<FormatException>(() => Read("N:Doe;Jane\r\n"));
        }

        [Fact]
        public void TheMailingNameOfAnAddressIsReadAsWritten()
        {
            // Fills the second ADR field, which is empty in Card30. It must come back as the
            // MailingName of the only address.
            IContact contact = ContactConvert.ToContact(Read(Card30.Replace(":;;Main Street 1", ":;Flat 2;Main Street 1")));

            Assert.Equal("Flat 2", contact.Addresses.Single().MailingName);
        }

        [Fact]
        public void AnImportedCardKeepsTheLinkOfALinkedAttachment()
        {
            // An ATTACH line is inserted before END:VCARD, and its URI must survive as
            // ReferenceUri.
            ContactComposer contact = new ContactComposer(Read(Card30.Replace("END:VCARD", "ATTACH:http://example.org/map.png\r\nEND:VCARD")));

            Assert.Equal("http://example.org/map.png", contact.Attachments.Single().ReferenceUri);
        }

        [Fact]
        public void TelephonesAndMembersSetOnACardAreReadBack()
        {
            Card card = new Card();
            card.Telephones = new IContactTelephone[] { new ContactTelephone("", "+420 123 456 789", "", "WORK_1", "", false) };
            card.Members = new[] { new Member("mailto:bob@example.org", "Bob") };

            Assert.Equal("+420 123 456 789", card.Telephones.Single().Telephone);
            Assert.Equal("mailto:bob@example.org", card.Members.Single().Uri);
        }

        [Fact]
        public void ACopiedCardKeepsItsStructuredValues()
        {
            // Clone must keep ORG as two components of one value each, not flatten them into one
            // string.
            Card copy = (Card)Read(Card30).Clone();

            Assert.Equal(new[] { new[] { "Example Ltd" }, new[] { "Research" } }, copy.Organization);
        }
    }
}
