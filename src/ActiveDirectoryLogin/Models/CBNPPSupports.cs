/*
 * Tests numbered feature flags against a byte array. The first byte counts unused trailing bits,
 * and the following bytes hold one flag per bit, most significant bit first.
 */
namespace ActiveDirectoryLogin.Models
{
    public class CBNPPSupports
    {
        public enum PP_SUPPORTS
        {
            PP_RANGE = 0,
            PP_OVERRIDE = 1,
            PP_32_CHAR_DESCRIPTORS = 2,
            PP_AUTO_MANUAL_OOS = 3,
            PP_MIN_ON_OFF = 4,
            PP_BACNET_RUNTIME_LOGS = 5,
            PP_BACNET_RUNTIME_LOGS_CONTROL = 6,
            PP_BACNET_SOFT_INPUT_CONTROL = 7,
            PP_NEW_CUSTOMS = 8,
            PP_EXECUTEONCE_AUTOMANUAL = 9,
            PP_GLOBAL_GROUPS = 10,
            PP_CURRENTALARMS = 11,
            PP_MEMORY_USAGE = 12,
            PP_BACNET_BACSET = 13,
            PP_BACNET_CLIENT = 14,
            PP_MASTER_PASS = 15,
            PP_COV_PROPRIETARY = 16,
            PP_BACNET_MANPTREPORT = 17,
            PP_BACNET_ARRAYS = 18,
            PP_SEG_WINDOW = 19,
            PP_OPEN_UNITS = 20,
            PP_ENHANCED_GROUPS = 21
        }

        private byte[] data;

        public CBNPPSupports(byte[] data)
        {
            this.data = data;
        }

        public bool IsSupported(PP_SUPPORTS v)
        {
            bool supported = false;

            // At least two bytes are needed; an empty or one-byte array reports every feature as
            // unsupported.
            int bitsRemaining = data.Length - 1;
            if (data.Length > 0 && bitsRemaining > 0)
            {
                int ignoreBits = data[0];
                // Example: data {3, 0xA0} gives 8 - 3 = 5 usable bits. PP_RANGE (0) shifts 0xA0
                // right by 7 and reads 1, so it is true. PP_OVERRIDE (1) shifts by 6 and reads 0,
                // so it is false. PP_NEW_CUSTOMS (8) is not below 5, so it is false.
                int actualBits = (bitsRemaining * 8) - ignoreBits;
                if ((int)v < actualBits)
                {
                    int bytePosition = (int)v / 8;
                    int bitPosition = (int)v % 8;

                    // The +1 skips the count byte, and shifting by 7 - bitPosition puts flag 0 in
                    // the high bit of its byte.
                    if (((data[bytePosition + 1] >> (8 - bitPosition - 1)) & 0x1) != 0)
                    {
                        supported = true;
                    }
                }
            }

            return supported;
        }
    }
}
