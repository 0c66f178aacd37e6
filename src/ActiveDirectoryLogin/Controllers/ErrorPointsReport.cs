/*
 * Result codes for points report operations, numbered like ErrorNotificationClass from 501 up,
 * although here 512 means SavedWithErrors rather than a delete failure.
 */
namespace ActiveDirectoryLogin.Controllers
{
    public enum ErrorPointsReport
    {
        ErrorPointsReport_Success = 200,
        ErrorPointsReport_Forbidden = 403,

        // Applications errors
        ErrorPointsReport_CannotAccessSystem = 501,
        ErrorPointsReport_NoAccess = 502,
    
        ErrorPointsReport_Unknown = 504,
        ErrorPointsReport_SiteDoesNotExists = 505,
        ErrorPointsReport_InsufficientPrivileges = 506,
        ErrorPointsReport_UnsupportedPointsReport = 507,
        ErrorPointsReport_BACnetError = 508,
        ErrorPointsReport_UnableToCreatePointsReport = 509,
        ErrorPointsReport_LoadInProgress = 510,
        ErrorPointsReport_UserCancelled = 511,
        ErrorPointsReport_SavedWithErrors = 512,

        ErrorPointsReport_RCWebViewServiceError = 513,  //RCWebView component support errors
        ErrorPointsReport_IllegalDescriptor = 522,
        /// <summary>
        /// The values 517 through 519 come after 522 in declaration order, but every value is still
        /// distinct, so casting an int back gives a single name.
        /// </summary>
        ErrorPointsReport_SystemDoesNotExist = 517,
        ErrorPointsReport_MneHasPropertyReference = 518,
        ErrorPointsReport_IsPRG = 519
    }
}
