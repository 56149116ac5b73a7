using System;
using System.Runtime.InteropServices;

namespace Smile {
// The engine's memory: the wrapper keeps addresses in 32-bit ints, so every block comes from one arena below 2 GiB.
// Blocks are powers of two, with their size class in an 8-byte header; freed blocks go to a list per class.
internal static unsafe class NativeHeap {
  [DllImport("libc", SetLastError = true)]
  private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

  private const long ArenaSize = 1L << 30;
  private static byte* next, end;
  private static readonly IntPtr[] free = new IntPtr[40];

  public static void* New(long bytes) {
    int c = 4;
    while ((1L << c) < bytes + 8) {
      c++;
    }
    lock (free) {
      byte* b = (byte*)free[c];
      if (b != null) {
	free[c] = *(IntPtr*)(b + 8);
      }
      else if (IntPtr.Size == 4) {
	b = (byte*)Marshal.AllocHGlobal((IntPtr)(1L << c));
      }
      else {
	if (next == null) {
	  IntPtr a = mmap((IntPtr)0x10000000, (UIntPtr)ArenaSize, 3, 0x4022, -1, IntPtr.Zero);
	  if ((long)a <= 0 || (long)a + ArenaSize > 0x80000000L) {
	    throw new OutOfMemoryException("NativeHeap: no arena below 2 GiB");
	  }
	  next = (byte*)a;
	  end = next + ArenaSize;
	}
	if (next + (1L << c) > end) {
	  throw new OutOfMemoryException("NativeHeap: arena exhausted");
	}
	b = next;
	next += 1L << c;
      }
      *(long*)b = c;
      new Span<byte>(b + 8, (int)(1L << c) - 8).Clear();
      return b + 8;
    }
  }

  public static void Delete(void* p) {
    if (p == null) {
      return;
    }
    byte* b = (byte*)p - 8;
    lock (free) {
      *(IntPtr*)p = free[*(int*)b];
      free[*(int*)b] = (IntPtr)b;
    }
  }

  // Returns a new block holding what block p holds.
  public static void* Copy(void* p) {
    if (p == null) {
      return null;
    }
    long bytes = (1L << *(int*)((byte*)p - 8)) - 8;
    void* q = New(bytes);
    Buffer.MemoryCopy(p, q, bytes, bytes);
    return q;
  }
}
}
