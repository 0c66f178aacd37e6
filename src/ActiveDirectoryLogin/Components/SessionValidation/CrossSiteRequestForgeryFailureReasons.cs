/*
 * Reasons a cross-site request forgery check can fail; TOKEN_MATCH is zero, so it is also the
 * enum's default value.
 */
namespace ActiveDirectoryLogin.Components.SessionValidation
{
    public enum CrossSiteRequestForgeryFailureReasons
    {
        TOKEN_MATCH     = 0,
        INVALID_ORIGIN  = 1,
        INVALID_TARGET  = 2,
        VERIFY_SCHEME   = 3,
        VERIFY_HOST     = 4,
        VERIFY_PORT     = 5
    }
}
