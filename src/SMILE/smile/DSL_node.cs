using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Smile {
// What a network and a node's info begin with: the addresses of id, name and description.
[StructLayout(LayoutKind.Explicit, Size = 20)]
internal struct DSL_header {
  [FieldOffset(8)] public int id;
  [FieldOffset(12)] public int name;
  [FieldOffset(16)] public int description;

  public static unsafe void own(DSL_header* h, bool copy) {
    for (int i = 0; i < 3; i++) {
      DSL_intArray.own((DSL_intArray*)(&h->id + i), 0, copy);
    }
  }
}

// A node's info: header, screen information (the wrapper's), user properties, documentation.
[StructLayout(LayoutKind.Explicit, Size = 156)]
internal struct DSL_nodeInfo {
  [FieldOffset(0)] public DSL_header header;
  [FieldOffset(88)] public DSL_userProperties props;
  [FieldOffset(148)] public DSL_stringArray docs;
}

// A node's value: evidence flags (1 evidence, 4 propagated, 8 controlled), the nodes indexing the value, the value,
// the evidence outcome and whether the value is valid.
[StructLayout(LayoutKind.Explicit, Size = 44)]
internal struct DSL_nodeValue {
  [FieldOffset(16)] public int flags;
  [FieldOffset(20)] public DSL_intArray indexing;
  [FieldOffset(28)] public DSL_doubleArray values;
  [FieldOffset(36)] public int evidence;
  [FieldOffset(40)] public int valid;
}

// A node's diagnostic attributes, and those of each outcome.
[StructLayout(LayoutKind.Explicit, Size = 216)]
internal struct DSL_extraDefinition {
  [FieldOffset(0)] public int diagType;
  [FieldOffset(4)] public int question;
  [FieldOffset(8)] public int mandatory;
  [FieldOffset(16)] public DSL_stringArray fixes;
  [FieldOffset(24)] public DSL_stringArray descriptions;
  [FieldOffset(32)] public DSL_stringArray labels;
  [FieldOffset(40)] public DSL_intArray faults;
  [FieldOffset(48)] public DSL_array<DSL_stringArray> docs;
  [FieldOffset(60)] public int defaultOutcome;
  [FieldOffset(214)] public byte hasDefault;
}

// A node's definition: its table, and per parent the noisy-MAX strengths (a permutation each), the noisy-adder
// distinguished outcome and the noisy-adder or MAU weight.
[StructLayout(LayoutKind.Explicit, Size = 428)]
internal struct DSL_nodeDefinition {
  [FieldOffset(0)] public DSL_doubleArray table;
  [FieldOffset(8)] public DSL_intArray strengths;
  [FieldOffset(16)] public DSL_intArray parentDist;
  [FieldOffset(24)] public DSL_doubleArray weights;
  [FieldOffset(328)] public int distinguished;
  [FieldOffset(424)] public int function;
}

// A node: the wrapper reads the addresses of its info (+8), value (+16) and extra definition (+24), all in its block.
[StructLayout(LayoutKind.Explicit, Size = 912)]
internal unsafe struct DSL_node {
  [FieldOffset(0)] public int type;
  [FieldOffset(4)] public int handle;
  [FieldOffset(8)] public int info;
  [FieldOffset(12)] public int target;
  [FieldOffset(16)] public int value;
  [FieldOffset(24)] public int extra;
  [FieldOffset(28)] public DSL_intArray parents;
  [FieldOffset(36)] public DSL_intArray children;
  [FieldOffset(44)] public DSL_stringArray outcomes;
  [FieldOffset(56)] public DSL_nodeInfo infoData;
  [FieldOffset(216)] public DSL_nodeValue valueData;
  [FieldOffset(264)] public DSL_extraDefinition extraData;
  [FieldOffset(480)] public DSL_nodeDefinition def;

  public const int Cpt = 18, TruthTable = 20, NoisyMax = 530, List = 17, Table = 8, Mau = 136, NoisyAdder = 2066;

  public static bool isChance(DSL_node* n) {
    return n->type != List && n->type != Table && n->type != Mau;
  }

  public static bool isUtility(DSL_node* n) {
    return n->type == Table || n->type == Mau;
  }

  public static int count(DSL_node* n) {
    return n->outcomes.addresses.count;
  }

  // Points the node's info, value and extra addresses into its block.
  public static void link(DSL_node* n) {
    n->info = (int)&n->infoData;
    n->value = (int)&n->valueData;
    n->extra = (int)&n->extraData;
  }

  // Frees the blocks the node holds, or, with copy, gives it copies of them.
  public static void own(DSL_node* n, bool copy) {
    DSL_intArray*[] plain = { &n->parents, &n->children, &n->valueData.indexing, (DSL_intArray*)&n->valueData.values,
      &n->extraData.faults, (DSL_intArray*)&n->def.table, &n->def.strengths, &n->def.parentDist,
      (DSL_intArray*)&n->def.weights, (DSL_intArray*)&n->extraData.question };
    DSL_intArray*[] strings = { &n->outcomes.addresses, &n->infoData.props.addresses, &n->infoData.docs.addresses,
      &n->extraData.fixes.addresses, &n->extraData.descriptions.addresses, &n->extraData.labels.addresses };
    for (int i = 0; i < plain.Length; i++) {
      DSL_intArray.own(plain[i], 0, copy);
    }
    for (int i = 0; i < strings.Length; i++) {
      DSL_intArray.own(strings[i], 1, copy);
    }
    DSL_intArray.own((DSL_intArray*)&n->extraData.docs, 2, copy);
    DSL_header.own(&n->infoData.header, copy);
  }

  // Outcome o's index after an outcome was inserted (delta 1) or deleted (-1) at pos; -1 for the deleted one.
  public static int fwd(int o, int pos, int delta) {
    return delta > 0 ? (o >= pos ? o + 1 : o) : (o == pos ? -1 : o > pos ? o - 1 : o);
  }

  // Index that outcome o had before that change; -1 for the inserted one.
  public static int back(int o, int pos, int delta) {
    return delta > 0 ? (o == pos ? -1 : o > pos ? o - 1 : o) : (o >= pos ? o + 1 : o);
  }

  public static T[] splice<T>(T[] a, int pos, int delta, T v) {
    List<T> l = new List<T>(a);
    if (delta > 0) {
      l.Insert(pos, v);
    }
    else {
      l.RemoveAt(pos);
    }
    return l.ToArray();
  }
}
}
