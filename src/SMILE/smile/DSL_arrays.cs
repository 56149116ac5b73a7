global using DSL_intArray = Smile.DSL_array<int>;
global using DSL_doubleArray = Smile.DSL_array<double>;
global using DSL_userProperties = Smile.DSL_stringArray;
using System;
using System.Text;

namespace Smile {
// An array in the engine's memory: the 32-bit address of its items, and their count.
internal unsafe struct DSL_array<T> where T : unmanaged {
  public int items;
  public int count;

  public static T[] toEA(DSL_array<T>* a) {
    return new Span<T>((T*)a->items, a->count).ToArray();
  }

  // Replaces the items with those of v.
  public static void set(DSL_array<T>* a, T[] v) {
    NativeHeap.Delete((void*)a->items);
    a->items = (int)NativeHeap.New(v.Length * sizeof(T));
    v.CopyTo(new Span<T>((T*)a->items, v.Length));
    a->count = v.Length;
  }

  // Frees the blocks the array holds, `depth` levels down (1: its items are addresses of blocks, 2: its items
  // are string arrays), or, with copy, gives it copies of them.
  public static void own(DSL_intArray* a, int depth, bool copy) {
    if (copy) {
      a->items = (int)NativeHeap.Copy((void*)a->items);
    }
    for (int i = 0; depth > 0 && i < a->count; i++) {
      own((DSL_intArray*)(a->items + 4 * depth * i), depth - 1, copy);
    }
    if (!copy) {
      NativeHeap.Delete((void*)a->items);
    }
  }
}

// Strings in the engine's memory: the addresses of NUL-terminated UTF-8 strings, "" held as 0.
internal unsafe struct DSL_stringArray {
  public DSL_intArray addresses;

  public static string[] toEA(DSL_stringArray* a) {
    return Array.ConvertAll(DSL_intArray.toEA(&a->addresses), str);
  }

  public static void set(DSL_stringArray* a, string[] v) {
    DSL_intArray.own(&a->addresses, 1, false);
    a->addresses.items = 0;
    DSL_intArray.set(&a->addresses, Array.ConvertAll(v, str));
  }

  public static string str(int address) {
    return new string((sbyte*)address);
  }

  // Returns the address of a new copy of s.
  public static int str(string s) {
    if (string.IsNullOrEmpty(s)) {
      return 0;
    }
    byte[] bytes = Encoding.UTF8.GetBytes(s);
    byte* p = (byte*)NativeHeap.New(bytes.Length + 1);
    bytes.CopyTo(new Span<byte>(p, bytes.Length));
    return (int)p;
  }

  // Replaces the string at address *field with s.
  public static void str(int* field, string s) {
    NativeHeap.Delete((void*)*field);
    *field = str(s);
  }
}
}

namespace Smile {
// An array with its item count kept beside it.
internal unsafe struct DSL_holder<T> where T : unmanaged {
  public DSL_array<T> pastedArray;
  public int lenght;

  public static void set(DSL_holder<T>* l, T[] v) {
    DSL_array<T>.set(&l->pastedArray, v);
    l->lenght = v.Length;
  }
}
}
