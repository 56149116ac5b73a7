using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Smile {
// A network: its header, user properties, the node table (node addresses by handle, 0 for a deleted node),
// the node count and the inference algorithms.
[StructLayout(LayoutKind.Explicit, Size = 368)]
internal unsafe struct DSL_network {
  [FieldOffset(0)] public DSL_header header;
  [FieldOffset(28)] public DSL_userProperties props;
  [FieldOffset(40)] public DSL_intArray nodes;
  [FieldOffset(156)] public int nodeCount;
  [FieldOffset(172)] public int bayesianAlgorithm;
  [FieldOffset(176)] public int idAlgorithm;

  public static void construct(DSL_network* net) {
    net->header.id = DSL_stringArray.str("Network1");
    net->header.name = DSL_stringArray.str("Network1");
  }

  // Frees the blocks the network holds, or, with copy, gives it copies of them.
  public static void own(DSL_network* net, bool copy) {
    DSL_header.own(&net->header, copy);
    DSL_intArray.own(&net->props.addresses, 1, copy);
    if (copy) {
      net->nodes.items = (int)NativeHeap.Copy((void*)net->nodes.items);
    }
    foreach (int h in handles(net)) {
      DSL_node* n = copy ? (DSL_node*)NativeHeap.Copy(node(net, h)) : node(net, h);
      DSL_node.own(n, copy);
      DSL_node.link(n);
      ((int*)net->nodes.items)[h] = (int)n;
      if (!copy) {
	NativeHeap.Delete(n);
      }
    }
    if (!copy) {
      NativeHeap.Delete((void*)net->nodes.items);
    }
  }

  public static DSL_node* node(DSL_network* net, int h) {
    return h >= 0 && h < net->nodes.count ? (DSL_node*)((int*)net->nodes.items)[h] : null;
  }

  public static int beginNode(DSL_network* net) {
    return nextNode(net, -1);
  }

  public static int nextNode(DSL_network* net, int h) {
    return handles(net).Where(x => x > h).DefaultIfEmpty(-1).First();
  }

  public static int[] handles(DSL_network* net) {
    return Enumerable.Range(0, net->nodes.count).Where(h => node(net, h) != null).ToArray();
  }

  public static int findNode(DSL_network* net, string id) {
    return handles(net).Where(h => DSL_stringArray.str(node(net, h)->infoData.header.id) == id).DefaultIfEmpty(-1).First();
  }

  public static int[] parents(DSL_network* net, int h) {
    return DSL_intArray.toEA(&node(net, h)->parents);
  }

  public static HashSet<int> ancestors(DSL_network* net, int h) {
    HashSet<int> found = new HashSet<int>();
    Stack<int> todo = new Stack<int>(new int[] { h });
    while (todo.Count > 0) {
      foreach (int p in parents(net, todo.Pop())) {
	if (found.Add(p)) {
	  todo.Push(p);
	}
      }
    }
    return found;
  }

  // Makes every node's value invalid.
  public static void invalidate(DSL_network* net) {
    foreach (int h in handles(net)) {
      node(net, h)->valueData.valid = 0;
    }
  }

  // Sets the evidence flags of node h (1 observed, 9 controlled, 0 none) and its outcome.
  public static void setEvidence(DSL_network* net, int h, int outcome, int flags) {
    DSL_nodeValue* v = &node(net, h)->valueData;
    v->evidence = outcome;
    v->flags = flags;
    invalidate(net);
  }

  // Returns the definition as the wrapper shows it: the MAU weights, noisy-MAX columns in each parent's strength
  // order, else the table; with v, sets it from v.
  public static double[] definition(DSL_network* net, DSL_node* n, double[] v) {
    DSL_doubleArray* a = n->type == DSL_node.Mau ? &n->def.weights : &n->def.table;
    double[] t = DSL_doubleArray.toEA(a), r = v ?? new double[t.Length];
    int size = Math.Max(1, DSL_node.count(n)), start = 0;
    int[] col = Enumerable.Range(0, t.Length / size).ToArray(), s = DSL_intArray.toEA(&n->def.strengths);
    foreach (int p in n->type == DSL_node.NoisyMax ? parents(net, n->handle) : new int[0]) {
      for (int b = start, j = start, k = start += DSL_node.count(node(net, p)); j < k; j++) {
	col[j] = b + s[j];
      }
    }
    for (int e = 0; e < col.Length; e++) {
      Array.Copy(v ?? t, (v == null ? col[e] : e) * size, v == null ? r : t, (v == null ? e : col[e]) * size, size);
    }
    if (v != null) {
      DSL_doubleArray.set(a, t);
      invalidate(net);
    }
    return r;
  }

  // Adds a node (id null: the first unused NodeK); returns its handle, -1 when the id is taken.
  public static int addNode(DSL_network* net, int type, string id) {
    HashSet<string> ids = new HashSet<string>(handles(net).Select(h => DSL_stringArray.str(node(net, h)->infoData.header.id)));
    for (int k = 1; id == null; k++) {
      id = ids.Contains("Node" + k) ? null : "Node" + k;
    }
    if (ids.Contains(id)) {
      return -1;
    }
    DSL_node* n = (DSL_node*)NativeHeap.New(sizeof(DSL_node));
    DSL_node.link(n);
    n->type = type;
    n->handle = net->nodes.count;
    n->infoData.header.id = DSL_stringArray.str(id);
    n->infoData.header.name = DSL_stringArray.str(id);
    n->extraData.diagType = 2;
    DSL_intArray.set(&net->nodes, DSL_intArray.toEA(&net->nodes).Append((int)n).ToArray());
    net->nodeCount++;
    if (!DSL_node.isUtility(n)) {
      changeOutcome(net, n->handle, 0, 1, "State0");
      changeOutcome(net, n->handle, 1, 1, "State1");
    }
    n->def.distinguished = DSL_node.count(n) - 1;
    follow(net, n, null, -1, 0, 0);
    return n->handle;
  }

  // Deletes the node with its arcs.
  public static void deleteNode(DSL_network* net, int h) {
    DSL_node* n = node(net, h);
    foreach (int c in DSL_intArray.toEA(&n->children)) {
      arc(net, h, c, false);
    }
    foreach (int p in parents(net, h)) {
      arc(net, p, h, false);
    }
    DSL_node.own(n, false);
    NativeHeap.Delete(n);
    ((int*)net->nodes.items)[h] = 0;
    net->nodeCount--;
    invalidate(net);
  }

  // Adds (add) or deletes the arc p -> c; -1 for a missing arc, or one that is there, would close a cycle, leaves a
  // utility for anything but a MAU node or enters a MAU node from anything but a utility.
  public static int arc(DSL_network* net, int p, int c, bool add) {
    DSL_node* pn = node(net, p), cn = node(net, c);
    int[] old = parents(net, c), children = DSL_intArray.toEA(&pn->children);
    if (add ? p == c || old.Contains(p) || ancestors(net, p).Contains(c) || DSL_node.isUtility(pn) != (cn->type == DSL_node.Mau) : !old.Contains(p)) {
      return -1;
    }
    DSL_intArray.set(&cn->parents, add ? old.Append(p).ToArray() : old.Where(x => x != p).ToArray());
    DSL_intArray.set(&pn->children, add ? children.Append(c).ToArray() : children.Where(x => x != c).ToArray());
    follow(net, cn, old, -1, 0, 0);
    return 0;
  }

  // Inserts (delta 1) outcome id at pos or deletes (delta -1) the one at pos, with all that follows outcomes;
  // -1 for a utility node, a taken id, a position out of range or fewer than two left.
  public static int changeOutcome(DSL_network* net, int h, int pos, int delta, string id) {
    DSL_node* n = node(net, h);
    string[] ids = DSL_stringArray.toEA(&n->outcomes);
    if (DSL_node.isUtility(n) || pos < 0 || pos > ids.Length || (delta > 0 ? ids.Contains(id) : ids.Length <= 2)) {
      return -1;
    }
    DSL_stringArray.set(&n->outcomes, DSL_node.splice(ids, pos, delta, id));
    DSL_extraDefinition* e = &n->extraData;
    DSL_stringArray*[] texts = { &e->fixes, &e->descriptions, &e->labels };
    for (int i = 0; i < texts.Length; i++) {
      DSL_stringArray.set(texts[i], DSL_node.splice(DSL_stringArray.toEA(texts[i]), pos, delta, ""));
    }
    DSL_intArray.set(&e->faults, DSL_node.splice(DSL_intArray.toEA(&e->faults), pos, delta, 0));
    if (delta < 0) {
      DSL_intArray.own(&((DSL_stringArray*)e->docs.items)[pos].addresses, 1, false);
    }
    DSL_array<DSL_stringArray>.set(&e->docs, DSL_node.splice(DSL_array<DSL_stringArray>.toEA(&e->docs), pos, delta, default));
    DSL_nodeValue* v = &n->valueData;
    v->evidence = DSL_node.fwd(v->evidence, pos, delta);
    v->flags = v->evidence < 0 ? 0 : v->flags;
    e->defaultOutcome = DSL_node.fwd(e->defaultOutcome, pos, delta);
    e->hasDefault = (byte)(e->defaultOutcome < 0 ? 0 : e->hasDefault);
    n->def.distinguished = DSL_node.fwd(n->def.distinguished, pos, delta);
    n->def.distinguished = n->def.distinguished < 0 ? ids.Length + delta - 1 : n->def.distinguished;
    follow(net, n, parents(net, h), h, pos, delta);
    foreach (int c in DSL_intArray.toEA(&n->children)) {
      follow(net, node(net, c), parents(net, c), h, pos, delta);
    }
    return 0;
  }

  // Rebuilds node c's definition for its parents and outcomes now, from the one it had over the parents `old`
  // (null: a new node), where node h's outcomes changed at pos by delta; numbers that still apply are kept but
  // in each noisy parent's distinguished column.
  public static void follow(DSL_network* net, DSL_node* c, int[] old, int h, int pos, int delta) {
    DSL_nodeDefinition* d = &c->def;
    int[] pa = parents(net, c->handle), dist = DSL_intArray.toEA(&d->parentDist), str = DSL_intArray.toEA(&d->strengths);
    double[] table = DSL_doubleArray.toEA(&d->table), weights = DSL_doubleArray.toEA(&d->weights);
    int self = c->handle, n = DSL_node.count(c), type = c->type;
    bool noisy = type == DSL_node.NoisyMax || type == DSL_node.NoisyAdder;
    int hot = type == DSL_node.NoisyMax ? n - 1 : d->distinguished;
    Func<int, int> card = x => DSL_node.count(node(net, x)), oldCard = x => card(x) - (x == h ? delta : 0);
    List<double> nt = new List<double>(), nw = new List<double>();
    List<int> nd = new List<int>(), ns = new List<int>();
    for (int i = 0; i < pa.Length; i++) {
      int j = old == null ? -1 : Array.IndexOf(old, pa[i]), k = card(pa[i]);
      int before = j < 0 ? 0 : old.Take(j).Sum(oldCard);
      List<int> s = j < 0 ? Enumerable.Range(0, k).ToList() : str.Skip(before).Take(oldCard(pa[i])).ToList();
      int dd = j < 0 ? k - 1 : dist[j];
      if (j >= 0 && pa[i] == h) {
	s = s.Select(o => DSL_node.fwd(o, pos, delta)).Where(o => o >= 0).ToList();
	int at = s.IndexOf(pos + 1);
	if (delta > 0) {
	  s.Insert(at < 0 ? s.Count : at, pos);
	}
	dd = DSL_node.fwd(dd, pos, delta);
      }
      ns.AddRange(s);
      nd.Add(dd < 0 ? k - 1 : dd);
      nw.Add(j < 0 ? 1 : weights[j]);
      if (noisy) {
	double[] block = take(net, table, before * oldCard(self), j < 0 ? null : new int[] { pa[i], self }, new int[] { pa[i], self }, h, pos, delta);
	for (int x = 0, fixedColumn = type == DSL_node.NoisyMax ? s[k - 1] : nd[i]; x < k; x++) {
	  if (x == fixedColumn) {
	    Array.Fill(block, double.NaN, x * n, n);
	  }
	  column(block, x * n, n, x == fixedColumn ? hot : -1);
	}
	nt.AddRange(block);
      }
    }
    if (noisy) {
      double[] leak = take(net, table, old == null ? 0 : old.Sum(oldCard) * oldCard(self), old == null ? null : new int[] { self }, new int[] { self }, h, pos, delta);
      column(leak, 0, n, hot);
      nt.AddRange(leak);
    }
    else if (type == DSL_node.Table) {
      nt.AddRange(take(net, table, 0, old, pa, h, pos, delta).Select(x => double.IsNaN(x) ? 0 : x));
    }
    else if (DSL_node.isChance(c)) {
      double[] cpt = take(net, table, 0, old?.Append(self).ToArray(), pa.Append(self).ToArray(), h, pos, delta);
      for (int x = 0; x < cpt.Length; x += n) {
	column(cpt, x, n, type == DSL_node.TruthTable && old == null ? 0 : -1);
      }
      nt.AddRange(cpt);
    }
    DSL_doubleArray.set(&d->table, nt.ToArray());
    DSL_doubleArray.set(&d->weights, nw.ToArray());
    DSL_intArray.set(&d->parentDist, nd.ToArray());
    DSL_intArray.set(&d->strengths, ns.ToArray());
    invalidate(net);
  }

  // Reads table t (from at, over the nodes oldAxes, the first varying slowest; null: none) into a table over
  // newAxes, NaN where no old entry stands for a new one; node h's outcomes changed at pos by delta.
  private static double[] take(DSL_network* net, double[] t, int at, int[] oldAxes, int[] newAxes, int h, int pos, int delta) {
    int[] nc = newAxes.Select(x => DSL_node.count(node(net, x))).ToArray();
    double[] r = new double[nc.Aggregate(1, (a, b) => a * b)];
    for (int i = 0; i < r.Length; i++) {
      int[] digit = new int[nc.Length];
      for (int k = nc.Length - 1, rest = i; k >= 0; rest /= nc[k], k--) {
	digit[k] = rest % nc[k];
      }
      int o = oldAxes == null ? -1 : 0;
      for (int k = 0; o >= 0 && k < oldAxes.Length; k++) {
	int j = Array.IndexOf(newAxes, oldAxes[k]), x = j < 0 ? 0 : digit[j];
	x = j >= 0 && oldAxes[k] == h ? DSL_node.back(x, pos, delta) : x;
	o = x < 0 ? -1 : o * (DSL_node.count(node(net, oldAxes[k])) - (oldAxes[k] == h ? delta : 0)) + x;
      }
      r[i] = o < 0 ? double.NaN : t[at + o];
    }
    return r;
  }

  // Makes t[at..at+n) a distribution: a new column (all NaN) is uniform, or all on outcome hot when hot >= 0;
  // otherwise new entries are 0 and the column is renormalized.
  private static void column(double[] t, int at, int n, int hot) {
    double sum = 0;
    bool fresh = true;
    for (int k = at; k < at + n; k++) {
      fresh &= double.IsNaN(t[k]);
      sum += double.IsNaN(t[k]) ? 0 : t[k];
    }
    for (int k = 0; k < n; k++) {
      double x = t[at + k];
      t[at + k] = fresh && hot >= 0 ? (k == hot ? 1 : 0) : sum > 0 ? (double.IsNaN(x) ? 0 : x / sum) : 1.0 / n;
    }
  }
}
}
