/*
 * Holds the error code read from a failed username-change response body.
 */
namespace caldaZo.pages
{
    class ChangeUsernameErrorResponse
    {
        public string ErrorMessage { get; set; }
    }
}
