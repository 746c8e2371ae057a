/*
 * The result of signing in: a unique id, an auth token, a display name, a refresh period in
 * milliseconds and a transfer token.
 */
namespace caldaZo.library.models
{
    public class SigninResponse
    {
        public int UniqueId { get; set; }
        public string AuthToken { get; set; }
        public string DisplayName { get; set; }
        public double RefreshPeriodMS { get; set; }
        public string TransferToken { get; set; }
    }
}
