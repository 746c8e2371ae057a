/*
 * Carries a sign-in result as settable properties: a numeric id, two token strings, a display name
 * and a refresh period in milliseconds.
 */
using System;
namespace caldaZo.Common.library.models
{
    public class SigninResponse
    {
        public int UniqueId { get; set; }
        public String AuthToken { get; set; }
        public String DisplayName { get; set; }	
        public double RefreshPeriodMS { get; set; }
        public String TransferToken { get; set; }
    }
}
