/*
 * Result codes for notification class operations: 200 and 403 use the same numbers as HTTP success
 * and forbidden, and application errors run from 501 upward with gaps.
 */
namespace ActiveDirectoryLogin.Controllers
{
    public enum ErrorNotificationClass
    {
        ErrorNotificationClass_Success = 200,
        ErrorNotificationClass_Forbidden = 403,

        // Applications errors
        ErrorNotificationClass_CannotAccessSystem = 501,
        ErrorNotificationClass_NoAccess = 502,

        ErrorNotificationClass_Unknown = 504,
        ErrorNotificationClass_SiteDoesNotExists = 505,
        ErrorNotificationClass_InsufficientPrivileges = 506,
        ErrorNotificationClass_UnsupportedNotificationClass = 507,
        ErrorNotificationClass_BACnetError = 508,
        ErrorNotificationClass_UnableToCreateNotificationClass = 509,
        ErrorNotificationClass_OperationInProgress = 510,
        ErrorNotificationClass_UserCancelled = 511,
        ErrorNotificationClass_UnableToDeleteNotificationClass = 512,
        ErrorNotificationClass_RCWebViewServiceError = 513,
        ErrorNotificationClass_IllegalDescriptor = 522,
        /// <summary>
        /// SystemDoesNotExist is 517 but is declared after 522, so the numbers do not follow
        /// declaration order; map codes by name, not by position.
        /// </summary>
        ErrorNotificationClass_SystemDoesNotExist = 517,

    }
}
