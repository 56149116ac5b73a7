using System;
using System.Collections.Generic;
using System.Linq;

namespace Smile {
// A table over nodes, the first varying slowest.
internal class DSL_factor {
  public int[] vars;
  public double[] p;
}

// Exact inference by variable elimination on the CPTs (a controlled node's cut from its parents) and evidence;
// each undecided decision (temporal order) follows its best policy for its predecessors, observed just before it.
internal unsafe class DSL_model {
  private DSL_network* net;
  private int[] card;
  private List<int> order = new List<int>();
  private List<DSL_factor> cpts = new List<DSL_factor>();
  private Dictionary<int, DSL_factor> evidence = new Dictionary<int, DSL_factor>();
  private Dictionary<int, DSL_factor> policy = new Dictionary<int, DSL_factor>();
  public Dictionary<int, double[]> decisionValues = new Dictionary<int, double[]>();
  public List<int> temporal, undecided;
  public Dictionary<int, int[]> predecessors = new Dictionary<int, int[]>();
  // Undecided decisions and their predecessors as they are observed; position[d]: how many come before d.
  public List<int> sequence = new List<int>();
  public Dictionary<int, int> position = new Dictionary<int, int>();

  // Decisions in `made` count as made; the nodes `observed` are observed just before `decision` too.
  public DSL_model(DSL_network* net, Dictionary<int, int> made, int decision, int[] observed) {
    this.net = net;
    int[] all = DSL_network.handles(net);
    card = new int[net->nodes.count];
    foreach (int h in all) {
      card[h] = DSL_node.count(node(h));
    }
    foreach (int h in all) {
      DSL_node* n = node(h);
      DSL_nodeValue* v = &n->valueData;
      int ev = (v->flags & 1) != 0 ? v->evidence : made != null && made.ContainsKey(h) ? made[h] : -1;
      if (ev >= 0) {
	evidence[h] = new DSL_factor { vars = new[] { h }, p = Enumerable.Range(0, card[h]).Select(o => o == ev ? 1.0 : 0).ToArray() };
      }
      if (DSL_node.isChance(n)) {
	if ((v->flags & 8) != 0) {
	  cpts.Add(evidence[h]);
	  evidence.Remove(h);
	}
	else {
	  cpts.Add(new DSL_factor { vars = DSL_network.parents(net, h).Append(h).ToArray(), p = cpt(n) });
	}
      }
    }
    // The elimination order: repeatedly the node of fewest neighbours in the moral graph, its neighbours then linked.
    Dictionary<int, HashSet<int>> adj = all.Where(h => !DSL_node.isUtility(node(h))).ToDictionary(h => h, h => new HashSet<int>());
    foreach (int[] scope in cpts.Select(f => f.vars).Concat(all.Where(h => node(h)->type == DSL_node.Table).Select(h => DSL_network.parents(net, h)))) {
      foreach (int a in scope) {
	adj[a].UnionWith(scope.Where(b => b != a));
      }
    }
    while (adj.Count > 0) {
      int v = adj.Keys.OrderBy(x => adj[x].Count).First();
      foreach (int a in adj[v]) {
	adj[a].UnionWith(adj[v].Where(b => b != a));
	adj[a].Remove(v);
      }
      adj.Remove(v);
      order.Add(v);
    }
    List<int> left = all.Where(h => node(h)->type == DSL_node.List).ToList();
    Dictionary<int, HashSet<int>> up = left.ToDictionary(d => d, d => DSL_network.ancestors(net, d));
    temporal = new List<int>();
    while (left.Count > 0) {
      int d = left.First(x => !left.Any(y => up[x].Contains(y)));
      temporal.Add(d);
      left.Remove(d);
    }
    undecided = temporal.Where(d => !evidence.ContainsKey(d)).ToList();
    foreach (int d in temporal) {
      predecessors[d] = !undecided.Contains(d) ? new int[0] : DSL_network.parents(net, d).Where(p => DSL_node.isChance(node(p)) &&
	(node(p)->valueData.flags & 1) == 0).Concat(d == decision ? observed : new int[0]).Distinct().ToArray();
      sequence.AddRange(predecessors[d].Except(sequence).ToList());
      position[d] = sequence.Count;
      if (undecided.Contains(d)) {
	sequence.Add(d);
      }
    }
  }

  private DSL_node* node(int h) {
    return DSL_network.node(net, h);
  }

  // The CPT of a chance node: its table, or for a noisy node the one that its parameters stand for.
  private double[] cpt(DSL_node* c) {
    double[] t = DSL_doubleArray.toEA(&c->def.table), w = DSL_doubleArray.toEA(&c->def.weights);
    if (c->type != DSL_node.NoisyMax && c->type != DSL_node.NoisyAdder) {
      return t;
    }
    int[] pa = DSL_network.parents(net, c->handle), dist = DSL_intArray.toEA(&c->def.parentDist);
    int n = card[c->handle], leak = pa.Sum(p => card[p]), columns = pa.Aggregate(1, (a, p) => a * card[p]);
    double[] r = new double[columns * n];
    Func<int, int, double> tail = (col, y) => Enumerable.Range(y, n - y).Sum(k => t[col * n + k]);
    for (int col = 0; col < columns; col++) {
      int[] x = new int[pa.Length], at = new int[pa.Length];
      for (int i = pa.Length - 1, rest = col; i >= 0; rest /= card[pa[i]], i--) {
	x[i] = rest % card[pa[i]];
	at[i] = pa.Take(i).Sum(p => card[p]) + x[i];
      }
      int[] active = Enumerable.Range(0, pa.Length).Where(i => x[i] != dist[i]).ToArray();
      for (int y = 0; y < n; y++) {
	if (c->type == DSL_node.NoisyMax) {
	  Func<int, double> f = z => z == n ? 0 : at.Aggregate(tail(leak, z), (a, k) => a * tail(k, z));
	  r[col * n + y] = f(y) - f(y + 1);
	}
	else if (c->def.function == 1 && active.Length <= 1) {
	  r[col * n + y] = t[(active.Length == 0 ? leak : at[active[0]]) * n + y];
	}
	else {
	  r[col * n + y] = (Enumerable.Range(0, pa.Length).Sum(i => w[i] * t[at[i] * n + y]) + t[leak * n + y]) / (w.Sum() + 1);
	}
      }
    }
    return r;
  }

  // The factors with each undecided decision following its policy, but for those `free` (they have none),
  // and without the evidence of node skip.
  public List<DSL_factor> factors(Func<int, bool> free, int skip) {
    return cpts.Concat(evidence.Where(e => e.Key != skip).Select(e => e.Value))
      .Concat(undecided.Where(d => !free(d)).Select(d => policy[d])).ToList();
  }

  // Sums out of the product of fs every node but keep; the result is over keep.
  public DSL_factor combine(List<DSL_factor> fs, int[] keep) {
    int[] all = keep.Concat(fs.SelectMany(f => f.vars)).Distinct().ToArray();
    long size = all.Aggregate(1L, (a, v) => a * card[v]), rest = all.Skip(keep.Length).Aggregate(1L, (a, v) => a * card[v]);
    int[][] stride = fs.Select(f => all.Select(v => f.vars.Contains(v) ? f.vars.SkipWhile(u => u != v).Skip(1).Aggregate(1, (a, u) => a * card[u]) : 0).ToArray()).ToArray();
    double[] r = new double[size / rest];
    int[] digit = new int[all.Length], at = new int[fs.Count];
    for (long i = 0; i < size; i++) {
      double v = 1;
      for (int f = 0; f < fs.Count; f++) {
	v *= fs[f].p[at[f]];
      }
      r[i / rest] += v;
      for (int k = all.Length - 1; k >= 0; k--) {
	bool carry = ++digit[k] == card[all[k]];
	for (int f = 0; f < fs.Count; f++) {
	  at[f] += stride[f][k] * (carry ? 1 - card[all[k]] : 1);
	}
	if (!carry) {
	  break;
	}
	digit[k] = 0;
      }
    }
    return new DSL_factor { vars = keep, p = r };
  }

  // Variable elimination: the product of fs summed over every node but keep.
  public DSL_factor query(List<DSL_factor> fs, int[] keep) {
    fs = new List<DSL_factor>(fs);
    foreach (int v in order.Where(v => !keep.Contains(v))) {
      List<DSL_factor> with = fs.Where(f => f.vars.Contains(v)).ToList();
      fs.RemoveAll(with.Contains);
      fs.Add(combine(with, with.SelectMany(f => f.vars).Distinct().Where(u => u != v).ToArray()));
    }
    return combine(fs, keep);
  }

  // The Table nodes that utility node h (-1: the total utility) sums, with their weights.
  public IEnumerable<KeyValuePair<int, double>> linear(int h) {
    if (h < 0) {
      return DSL_network.handles(net).Where(u => DSL_node.isUtility(node(u)) &&
	node(u)->children.count == 0).SelectMany(linear);
    }
    DSL_node* n = node(h);
    if (n->type == DSL_node.Table) {
      return new[] { new KeyValuePair<int, double>(h, 1) };
    }
    double[] w = DSL_doubleArray.toEA(&n->def.weights);
    return DSL_network.parents(net, h).SelectMany((p, i) => linear(p).Select(t => new KeyValuePair<int, double>(t.Key, t.Value * w[i]))).ToList();
  }

  // The expected value of utility node h (-1: the total utility) for each combination of keep.
  public double[] expected(List<DSL_factor> fs, int[] keep, int h) {
    double[] z = query(fs, keep).p, r = new double[z.Length];
    foreach (KeyValuePair<int, double> t in linear(h)) {
      DSL_factor u = new DSL_factor { vars = DSL_network.parents(net, t.Key), p = DSL_doubleArray.toEA(&node(t.Key)->def.table) };
      double[] e = query(fs.Append(u).ToList(), keep).p;
      for (int i = 0; i < r.Length; i++) {
	r[i] += t.Value * e[i];
      }
    }
    return r.Select((x, i) => z[i] > 0 ? x / z[i] : 0).ToArray();
  }

  // Chooses each undecided decision's best outcome for what is observed before it, last decision first; each
  // decision's value is the expected total utility of its outcomes for what is observed before it.
  public void solve() {
    for (int t = temporal.Count - 1; t >= 0; t--) {
      int d = temporal[t];
      int[] keep = sequence.Take(position[d]).Append(d).ToArray();
      double[] v = expected(factors(x => temporal.IndexOf(x) <= t, d), keep, -1);
      decisionValues[d] = v;
      double[] p = new double[v.Length];
      for (int i = 0; i < v.Length; i += card[d]) {
	p[Array.IndexOf(v, v.Skip(i).Take(card[d]).Max(), i)] = 1;
      }
      policy[d] = new DSL_factor { vars = keep, p = p };
    }
  }

  // The maximum expected utility.
  public double meu() {
    solve();
    return expected(factors(x => false, -1), new int[0], -1)[0];
  }

  // Updates the value of every node (only the targets', when there are any); -1 when the evidence is impossible.
  public int update() {
    if (query(factors(x => true, -1), new int[0]).p[0] <= 0) {
      return -1;
    }
    solve();
    bool best = net->idAlgorithm == 1;
    int[] all = DSL_network.handles(net);
    bool targets = all.Any(h => node(h)->target != 0);
    foreach (int h in all.Where(h => !targets || node(h)->target != 0)) {
      DSL_node* n = node(h);
      HashSet<int> up = DSL_network.ancestors(net, h);
      int[] index = best ? new int[0] : sequence.Where(up.Contains).ToArray();
      double[] v;
      if (n->type == DSL_node.List) {
	index = best ? predecessors[h] : sequence.Take(position[h]).ToArray();
	v = best ? expected(factors(x => x == h, h), index.Append(h).ToArray(), -1) : decisionValues[h];
      }
      else if (DSL_node.isUtility(n)) {
	v = expected(factors(x => !best, -1), index, h);
      }
      else {
	v = query(factors(x => !best, -1), index.Append(h).ToArray()).p;
	for (int i = 0; i < v.Length; i += card[h]) {
	  double sum = v.Skip(i).Take(card[h]).Sum();
	  for (int k = i; k < i + card[h]; k++) {
	    v[k] = sum > 0 ? v[k] / sum : 0;
	  }
	}
      }
      DSL_intArray.set(&n->valueData.indexing, index);
      DSL_doubleArray.set(&n->valueData.values, v);
      n->valueData.valid = 1;
    }
    return 0;
  }
}
}
