/*
 * Checks pure rules of the shared core library with no UI: culture-dependent currency formatting
 * and number parsing, card type from the number's prefix, day-of-month suffixes and countdown
 * text, bid increment range bounds, and whether now falls before the pre-auction period. Each fact
 * calls static helpers or model members directly. The only state any of them changes is the
 * thread's current culture, which the first fact sets and then restores.
 */
using System;
using System.Globalization;
using System.Linq;
using caldaZo.Common.library.models;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.library.utility;
using Xunit;

namespace caldaZo.Tests
{
    /// <summary>
    /// The rules of the app's non-UI core that the jobs rest on.
    /// </summary>
    public class CoreRulesTests
    {
        [Fact]
        public void CurrencyAndNumbersFollowTheCulture()
        {
            // The current culture belongs to the running thread, and later tests may run on it.
            // Saving it lets the finally block restore it even when an assertion throws.
            var before = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                // Format.Currency follows the current culture, so under en-US it gives a comma for
                // thousands and two decimals.
                Assert.Equal("1,234.50", Format.Currency(1234.5m));
                // The second argument is what comes back when the text does not parse, as the next
                // assert shows with -1 for a word.
                Assert.Equal(1234.5m, Util.CulturedNumberToDecimal("1,234.50", -1));
                Assert.Equal(-1, Util.CulturedNumberToDecimal("twelve", -1));

                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                // Under de-DE the dot groups thousands and the comma marks decimals, so the same
                // value parses from the swapped separators.
                Assert.Equal(1234.5m, Util.CulturedNumberToDecimal("1.234,50", -1));
                // The amount sent to the server does not change with the culture.
                Assert.Equal("1234.50", Format.CurrencyUSD(1234.5m));
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void CardTypeComesFromTheNumberPrefix()
        {
            // Spaces inside the number are accepted, and the type is read from the leading digits.
            Assert.Equal("Visa", "4111 1111 1111 1111".GetCreditCardType());
            Assert.Equal("MasterCard", "5500 0000 0000 0004".GetCreditCardType());
            // A 2221 prefix also maps to MasterCard, so that check reaches beyond numbers starting
            // with 5.
            Assert.Equal("MasterCard", "2221 0000 0000 0009".GetCreditCardType());
            Assert.Equal("American Express", "3782 822463 10005".GetCreditCardType());
            Assert.Equal("Discover", "6011 1111 1111 1117".GetCreditCardType());
            // A prefix that matches no rule yields the text Unknown rather than null or an
            // exception.
            Assert.Equal("Unknown", "9999 0000 0000 0000".GetCreditCardType());
        }

        [Fact]
        public void DaySuffixesAndTimeLeft()
        {
            // 11, 12 and 13 take th even though they end in 1, 2 and 3, while 21 to 23 take st, nd
            // and rd again, so the suffix depends on more than the last digit.
            Assert.Equal(new[] { "st", "nd", "rd", "th", "th", "th", "th", "st", "nd", "rd" },
                new[] { 1, 2, 3, 4, 11, 12, 13, 21, 22, 23 }.Select(Util.GetDaySuffix));

            // The argument is in milliseconds. With 2 days, 3 hours, 4 minutes and 5 seconds,
            // every unit is printed.
            Assert.Equal("2d 3h 4m 5s", Util.GetTimeLeftText((long)new TimeSpan(2, 3, 4, 5).TotalMilliseconds));
            // Leading zero units are dropped: with no days or hours, only minutes and seconds
            // appear.
            Assert.Equal("4m 5s", Util.GetTimeLeftText((long)new TimeSpan(0, 0, 4, 5).TotalMilliseconds));
            Assert.Equal("5s", Util.GetTimeLeftText(5000));
            // Zero time left gives a fixed phrase instead of 0s.
            Assert.Equal("Any Second Now...", Util.GetTimeLeftText(0));
        }

        [Fact]
        public void IncrementRangesIncludeTheirStartButNotTheirEnd()
        {
            // The low band is 0 up to but not including 100, and the top band starts at 100, so a
            // bid of exactly 100 lies only in the top band.
            var low = new BidIncrement { RangeStart = 0, RangeEnd = 100, Increment = 5 };
            var top = new BidIncrement { RangeStart = 100, RangeEnd = null, Increment = 10 };
            Assert.True(low.RangeIncludes(0));
            Assert.True(low.RangeIncludes(99.99m));
            Assert.False(low.RangeIncludes(100));
            Assert.True(top.RangeIncludes(100));
            // A null RangeEnd leaves the band open upward, so any large amount is included.
            Assert.True(top.RangeIncludes(1000000));
        }

        [Fact]
        public void PreAuctionPeriodIsWorkedOutFromTheSessionDate()
        {
            // The session starts two hours from now. With no PreAuctionPeriod set, the property is
            // null rather than true or false.
            var details = new SessionDetails { auction = new AuctionPublic { SessionDate = DateTime.UtcNow.AddHours(2) } };
            Assert.Null(details.isNowBeforePreAuctionPeriod);

            details.PreAuctionPeriod = 3600; // opens an hour before the session: not yet
            // The period opens at the session date minus the period: now + 2 h − 1 h = now + 1 h,
            // which is still ahead.
            Assert.True(details.isNowBeforePreAuctionPeriod);

            details.PreAuctionPeriod = 3 * 3600; // opened an hour ago
            Assert.False(details.isNowBeforePreAuctionPeriod);
        }
    }
}
