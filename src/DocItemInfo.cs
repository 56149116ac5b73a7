/*
 * Holds a title and a path string, in sequential layout that keeps their declared order.
 */
using System.Runtime.InteropServices;

namespace Smile {
    [StructLayout(LayoutKind.Sequential)]
    public struct DocItemInfo
    {
        public string title;
        public string path;
    }

}
