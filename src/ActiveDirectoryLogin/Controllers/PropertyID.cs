/*
 * Named integer property identifiers, with a separate group for trend objects.
 */
namespace ActiveDirectoryLogin.Controllers
{
    public enum PropertyID
    {
        PROPID_DESCRIPTION = 28,
        PROPID_OBJECT_NAME = 77,
        PROPID_STATUS_FLAGS = 111,

        // Trend Objects
        PROPID_BUFFER_SIZE = 126,
        PROPID_CLIENT_COV_INCREMENT = 127,
        PROPID_LOG_DEVICE_OBJECT_PROPERTY = 132,
        PROPID_LOG_ENABLE = 133,
        PROPID_LOG_INTERVAL = 134,
        /// <summary>
        /// LOGGING_TYPE is 197, out of order with its neighbours, so never derive a value from its
        /// position in the list.
        /// </summary>
        PROPID_LOGGING_TYPE = 197,
        PROPID_RECORD_COUNT = 141,
        PROPID_START_TIME = 142,
        PROPID_STOP_TIME = 143,
        PROPID_STOP_WHEN_FULL = 144,
        PROPID_PP_HALF_FLOAT = 1167
    }
}
