/*
 * Checks the iCalendar value types. Durations must parse to a TimeSpan and survive composing and
 * parsing again, malformed durations must throw FormatException, and quoted parameter values must
 * be read and written without their quotes.
 */
using System;
using MailClient.iCalendar;
using Xunit;

namespace MailClient.Tests.Calendar
{
    public class ValueTests
    {
        [Theory]
        [InlineData("PT15M", 0, 15, 0)]
        [InlineData("-PT15M", 0, -15, 0)]
        [InlineData("P1DT2H", 26, 0, 0)]
        [InlineData("P2W", 336, 0, 0)]
        [InlineData("PT0S", 0, 0, 0)]
        public void DurationsParseAndComposeAsRfc5545Says(string text, int hours, int minutes, int seconds)
        {
            // The TimeSpan constructor normalizes its hours, so P2W's 336 hours (2 × 7 × 24)
            // become 14 days, and P1DT2H's 26 hours become one day and two hours.
            TimeSpan expected = new TimeSpan(hours, minutes, seconds);
            DurationValue value = new DurationValue(text);

            Assert.Equal(expected, value.DurationData);
            // The expected TimeSpan is composed to text and that text is parsed back; whatever
            // form Compose writes, it must yield the same value.
            Assert.Equal(expected, new DurationValue(new DurationValue(expected).Compose()).DurationData);
        }

        [Theory]
        [InlineData("P")]
        [InlineData("1H")]
        [InlineData("P1H")]
        [InlineData("PT1X")]
        public void MalformedDurationsAreRejected(string text)
        {
            Assert.Throws<FormatException>(() => new DurationValue(text));
        }

        [Fact]
        public void ParameterValuesKeepTheirTextWithoutQuotes()
        {
            IProperty organizer = new Property("ORGANIZER;CN=\"Doe, Jane\":mailto:jane@example.org", (CalendarStreamReader)null);

            Assert.Equal("Doe, Jane", organizer.Parameters.GetParameterValueParameter("CN"));
            organizer.Parameters.SetParameterValueParameter("CN", "Smith; John", true);
            Assert.StartsWith("ORGANIZER;CN=\"Smith; John\":", organizer.Compose());
            // A value given with its quotes must equal the same value given without them.
            Assert.Equal(new ParameterValue("\"x\"", true), new ParameterValue("x", true));
        }
    }
}
