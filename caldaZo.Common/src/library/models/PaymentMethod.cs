/*
 * Describes one payment method, with an optional regular-expression pattern and a flag that turns
 * on a Luhn checksum test.
 */
namespace caldaZo.Common.library.models
{
    public class PaymentMethod
    {
        public int PaymentMethodID { get; set; }
        public string Name { get; set; }
        public bool IsCreditCard { get; set; }
        public string ApplyRegEx { get; set; }
        public bool ApplyLUHNFormula { get; set; }
    }
}
