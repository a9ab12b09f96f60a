using System;

namespace Evvevia.Lib
{
    /// <summary>
    /// Contains information about an active promotional discount.
    /// </summary>
    internal class DiscountInfo
    {
        #region Properties

        /// <summary>
        /// Returns "True" if there is an active discount.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets the percentage rate of the active discount.
        /// </summary>
        public int Percentage { get; set; }

        /// <summary>
        /// Gets the message displayed along with the discount.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets the date until when the discount is valid.
        /// </summary>
        public DateTime? EndDate { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public DiscountInfo()
        {
            // Message starts empty rather than null.
            Message = string.Empty;
        }

        #endregion

        /// <summary>
        /// Builds the UI headline to be displayed in the application.
        /// </summary>
        public string BuildHeadline()
        {
            // A null message is treated as empty, and the surrounding whitespace is trimmed.
            string message = (Message ?? string.Empty).Trim();

            // A zero or negative percentage means no discount wording; the message is returned
            // alone, and it may be empty.
            if (Percentage <= 0)
                return message;

            string discountText = string.Format("{0}% discount", Percentage);

            if (message.Length == 0)
                return discountText;

            // If the message already contains the percentage digits, it is returned unchanged so
            // the number is not repeated. Any occurrence counts, so 10 also matches inside "2010".
            if (message.IndexOf(Percentage.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                return message;

            // Trailing dashes and spaces are removed so the joined text does not end up as "Sale -
            // - ...".
            return string.Format("{0} - {1}", message.TrimEnd(new[] { '-', ' ' }), discountText);
        }

        /// <summary>
        /// Builds the UI text related to when the promotion discount expires.
        /// </summary>
        public string BuildExpiryText()
        {
            // With no end date there is no expiry text, and the result is empty rather than null.
            if (!EndDate.HasValue)
                return string.Empty;

            return string.Format("The {0}% discount ends on {1:D}.", Percentage, EndDate.Value);
        }
    }
}
