/*
 * Checks that the generated Kiota models for Calendar, Drive, Gmail and the sync client read
 * typical service payloads and write them back as equivalent JSON. Each test parses with the
 * model's CreateFromDiscriminatorValue factory through KiotaJson.Parse. It then asserts a few
 * fields, which shows that nested objects, lists and enums were read into typed properties.
 * Finally it compares KiotaJson.Write output with the input through KiotaJson.Same, which ignores
 * member order. Where the written JSON is passed as the failure message, a mismatch shows exactly
 * what the writer produced.
 */
using System.Linq;
using Google.Apis.Kiota.Calendar.Models;
using Google.Apis.Kiota.Drive.Models;
using Google.Apis.Kiota.Gmail.Models;
using MailClient.Sync.Client.Generated.Models;
using Xunit;

namespace MailClient.Tests.Kiota
{
    /// <summary>Each model family parses what its service sends and writes it back unchanged.</summary>
    public class KiotaModelsTests
    {
        [Fact]
        public void CalendarListEntryRoundTrips()
        {
            // The payload mixes scalars, a nested object holding a string array, an array of
            // objects and several booleans set to false. The false values must be written back
            // rather than dropped, or Same fails because the member sets differ.
            string json = "{\"kind\":\"calendar#calendarListEntry\",\"id\":\"team@example.org\",\"summary\":\"Team\",\"accessRole\":\"owner\"," +
                "\"conferenceProperties\":{\"allowedConferenceSolutionTypes\":[\"hangoutsMeet\"]}," +
                "\"defaultReminders\":[{\"method\":\"popup\",\"minutes\":10},{\"method\":\"email\",\"minutes\":1440}]," +
                "\"notificationSettings\":{\"notifications\":[{\"type\":\"eventCreation\",\"method\":\"email\"}]},\"primary\":true,\"selected\":false,\"hidden\":false,\"deleted\":false}";
            CalendarListEntry entry = KiotaJson.Parse(json, CalendarListEntry.CreateFromDiscriminatorValue);
            Assert.Equal("team@example.org", entry.Id);
            Assert.Equal(2, entry.DefaultReminders.Count);
            Assert.Equal("eventCreation", entry.NotificationSettings.Notifications.Single().Type);
            Assert.True(KiotaJson.Same(json, KiotaJson.Write(entry)), KiotaJson.Write(entry));
        }

        [Fact]
        public void DriveChangeRoundTrips()
        {
            // The change nests a drive that has capability and restriction objects, and a file
            // that has an owners array. Every nested member must come back out for the round trip
            // to hold.
            string json = "{\"kind\":\"drive#change\",\"changeType\":\"drive\",\"driveId\":\"d1\",\"removed\":false," +
                "\"drive\":{\"kind\":\"drive#drive\",\"id\":\"d1\",\"name\":\"Shared\",\"capabilities\":{\"canEdit\":true},\"restrictions\":{\"domainUsersOnly\":true}}," +
                "\"file\":{\"id\":\"f1\",\"name\":\"report.pdf\",\"owners\":[{\"displayName\":\"Ann\",\"emailAddress\":\"ann@example.org\"}]}}";
            Change change = KiotaJson.Parse(json, Change.CreateFromDiscriminatorValue);
            Assert.Equal("d1", change.DriveId);
            Assert.Equal("Shared", change.Drive.Name);
            Assert.True(KiotaJson.Same(json, KiotaJson.Write(change)), KiotaJson.Write(change));
        }

        [Fact]
        public void GmailCseIdentityAndFilterRoundTrip()
        {
            string identity = "{\"emailAddress\":\"ann@example.org\",\"signAndEncryptKeyPairs\":{\"signingKeyPairId\":\"s1\",\"encryptionKeyPairId\":\"e1\"}}";
            // Parsing and writing in one expression checks only the round trip, here for the
            // nested key-pair object.
            Assert.True(KiotaJson.Same(identity, KiotaJson.Write(KiotaJson.Parse(identity, CseIdentity.CreateFromDiscriminatorValue))));

            // The filter combines criteria with a boolean and an action with two label lists and a
            // forward address. Typed reads of both parts are checked before the round trip.
            string filter = "{\"id\":\"ANe1Bmj\",\"criteria\":{\"from\":\"boss@example.org\",\"hasAttachment\":true}," +
                "\"action\":{\"addLabelIds\":[\"STARRED\"],\"removeLabelIds\":[\"UNREAD\"],\"forward\":\"me@example.org\"}}";
            Filter parsed = KiotaJson.Parse(filter, Filter.CreateFromDiscriminatorValue);
            Assert.Equal("boss@example.org", parsed.Criteria.From);
            Assert.True(parsed.Criteria.HasAttachment);
            // RemoveLabelIds is a string list, compared element by element with the expected
            // array.
            Assert.Equal(new[] { "UNREAD" }, parsed.Action.RemoveLabelIds);
            Assert.True(KiotaJson.Same(filter, KiotaJson.Write(parsed)), KiotaJson.Write(parsed));
        }

        [Fact]
        public void GmailEnumsReadTheWireValues()
        {
            // The wire value pending, written in lower case, must map to the Pending enum member.
            DelegateObject delegateObject = KiotaJson.Parse("{\"delegateEmail\":\"b@example.org\",\"verificationStatus\":\"pending\"}", DelegateObject.CreateFromDiscriminatorValue);
            Assert.Equal(Delegate_verificationStatus.Pending, delegateObject.VerificationStatus);
            // This is the opposite direction: enum members set in code must be written as their
            // camel-case wire values, here leaveInInbox.
            AutoForwarding forwarding = new AutoForwarding { Disposition = AutoForwarding_disposition.LeaveInInbox, Enabled = true };
            Assert.True(KiotaJson.Same("{\"disposition\":\"leaveInInbox\",\"enabled\":true}", KiotaJson.Write(forwarding)));
            // The key pair's enablement state parses to an enum, and each entry of its metadata
            // array holds a nested object that must not come back null.
            CseKeyPair keyPair = KiotaJson.Parse("{\"keyPairId\":\"k1\",\"enablementState\":\"disabled\",\"privateKeyMetadata\":[{\"kaclsKeyMetadata\":{\"kaclsUri\":\"https://kacls.example.org\"}}]}", CseKeyPair.CreateFromDiscriminatorValue);
            Assert.Equal(CseKeyPair_enablementState.Disabled, keyPair.EnablementState);
            Assert.NotNull(keyPair.PrivateKeyMetadata.Single().KaclsKeyMetadata);
        }

        [Fact]
        public void SyncResultsRoundTrip()
        {
            // The result mixes a number, a boolean and three arrays of small objects with
            // different member sets.
            string result = "{\"globalVersion\":12,\"more\":false,\"accepted\":[{\"id\":\"a1\",\"version\":3}]," +
                "\"conflicts\":[{\"id\":\"c1\",\"serverVersion\":5}],\"items\":[{\"id\":\"i1\",\"entityType\":\"folder\",\"deleted\":false}]}";
            ScopeSyncResult parsed = KiotaJson.Parse(result, ScopeSyncResult.CreateFromDiscriminatorValue);
            // GlobalVersion is compared as a long, so the version is read into a 64-bit property.
            Assert.Equal(12L, parsed.GlobalVersion);
            // The accepted entry's id is found in AdditionalData, the dictionary Kiota fills with
            // members a model does not declare. Writing must still emit it for the round trip to
            // pass.
            Assert.Equal("a1", parsed.Accepted.Single().AdditionalData["id"]);
            Assert.True(KiotaJson.Same(result, KiotaJson.Write(parsed)), KiotaJson.Write(parsed));

            // The organizations member is keyed by an id rather than a fixed name, and the empty
            // items array must be written back as an empty array rather than left out.
            string response = "{\"user\":{\"globalVersion\":7,\"items\":[]},\"organizations\":{\"org1\":{\"globalVersion\":2}}}";
            Assert.True(KiotaJson.Same(response, KiotaJson.Write(KiotaJson.Parse(response, SyncResponse.CreateFromDiscriminatorValue))));
        }
    }
}
