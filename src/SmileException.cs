/*
 * CheckSmileStatus turns a nonzero status code into an exception whose message has the code
 * appended; zero returns without effect.
 */
using System;

namespace Smile {
    public partial class SmileException : System.Exception {
        internal SmileException(string msg, int smileErrorCode) : base(MsgFromSmileErr(msg, smileErrorCode)) { }

        public SmileException(string message): base(message) {
        }

        // The message with the error code.
        internal static string MsgFromSmileErr(string msg, int smileErrorCode) {
            // Example: "Load failed" with code 3 becomes "Load failed (SMILE error 3)".
            return msg + " (SMILE error " + smileErrorCode + ")";
        }

        public static void CheckSmileStatus(string msg, int smileErrorCode) {
            // Only zero counts as success, so negative codes also throw.
            if (0 != smileErrorCode) {
                throw new SmileException(msg, smileErrorCode);
            }
        }
    }

}
