/*
 * Holds one name and value string pair, in sequential layout that keeps their declared order.
 */
using System.Runtime.InteropServices;

namespace Smile {
    [StructLayout(LayoutKind.Sequential)]
    public struct UserProperty
    {
        public string name; 
        public string value;
    }

}
