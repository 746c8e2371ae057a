using System;
using System.Globalization;

namespace caldaZo.Common.library.utility
{
    /// <summary>
    /// Money amounts as text. The currency code is written by the caller after the amount.
    /// </summary>
    public static class Format
    {
        /// <summary>
        /// An amount for display, with group separators and two decimals in the user's culture,
        /// e.g. 1234.5 gives "1,234.50".
        /// </summary>
        public static string Currency(decimal amount)
        {
            return amount.ToString("N2", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// An amount as the server reads it, whatever the user's culture: a point before two
        /// decimals and no group separators, e.g. 1234.5 gives "1234.50".
        /// </summary>
        public static string CurrencyUSD(decimal amount)
        {
            return amount.ToString("F2", CultureInfo.InvariantCulture);
        }
    }
}
