using System;

namespace Smile {
    public partial class SmileException : System.Exception {
        internal SmileException(string msg, int smileErrorCode) : base(MsgFromSmileErr(msg, smileErrorCode)) { }

        public SmileException(string message): base(message) {
        }

        public static void CheckSmileStatus(string msg, int smileErrorCode) {
            if (0 != smileErrorCode) {
                throw new SmileException(msg, smileErrorCode);
            }
        }
    }

}
