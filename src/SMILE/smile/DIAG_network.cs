using System;
using System.Collections.Generic;
using System.Linq;

namespace Smile {
// Diagnosis on a network: its faults (fault outcomes of Target nodes, as node and outcome pairs), its tests
// (Observation nodes; those without evidence are unperformed) and the pursued fault.
internal unsafe struct DIAG_network {
  public DSL_network* net;
  public bool DSep;
  public int multiFaultAlgorithm;
  public DSL_intArray faults;
  public DSL_holder<int> pursuedFaults;
  public DSL_holder<int> unperformed;

  // Links the network, collects its faults and tests, updates the beliefs and pursues the most likely fault.
  public static void construct(DIAG_network* d, DSL_network* net) {
    d->net = net;
    List<int> faults = new List<int>();
    foreach (int h in DSL_network.handles(net).Where(h => DSL_network.node(net, h)->extraData.diagType == 0)) {
      int[] flags = DSL_intArray.toEA(&DSL_network.node(net, h)->extraData.faults);
      for (int s = 0; s < flags.Length; s++) {
	faults.AddRange(flags[s] != 0 ? new[] { h, s } : new int[0]);
      }
    }
    DSL_intArray.set(&d->faults, faults.ToArray());
    findUnperformed(d);
    new DSL_model(net, null, -1, null).update();
    int fault = findMostLikelyFault(d);
    DSL_holder<int>.set(&d->pursuedFaults, fault < 0 ? new int[0] : new[] { fault });
  }

  public static void Destruct(DIAG_network* d) {
    DSL_intArray.own(&d->faults, 0, false);
    DSL_intArray.own(&d->pursuedFaults.pastedArray, 0, false);
    DSL_intArray.own(&d->unperformed.pastedArray, 0, false);
  }

  // The tests without evidence, in handle order.
  public static void findUnperformed(DIAG_network* d) {
    DSL_network* net = d->net;
    DSL_holder<int>.set(&d->unperformed, DSL_network.handles(net).Where(h => DSL_network.node(net, h)->extraData.diagType == 1 &&
      (DSL_network.node(net, h)->valueData.flags & 1) == 0).ToArray());
  }

  public static bool mandatoriesInstantiated(DIAG_network* d) {
    DSL_network* net = d->net;
    return DSL_network.handles(net).All(h => DSL_network.node(net, h)->extraData.diagType != 1 ||
      DSL_network.node(net, h)->extraData.mandatory == 0 || (DSL_network.node(net, h)->valueData.flags & 1) != 0);
  }

  public static int getPursuedFault(DIAG_network* d) {
    return d->pursuedFaults.lenght > 0 ? ((int*)d->pursuedFaults.pastedArray.items)[0] : -1;
  }

  public static int getFaultIndex(DIAG_network* d, int node, int outcome) {
    int[] f = DSL_intArray.toEA(&d->faults);
    return Enumerable.Range(0, f.Length / 2).Where(i => f[2 * i] == node && f[2 * i + 1] == outcome).DefaultIfEmpty(-1).First();
  }

  // The fault's posterior probability; NotRelevant when its node's value is not valid.
  public static double probability(DIAG_network* d, int fault) {
    int* f = (int*)d->faults.items + 2 * fault;
    DSL_node* n = DSL_network.node(d->net, f[0]);
    return n->valueData.valid == 0 ? DiagNetwork.NotRelevant : ((double*)n->valueData.values.items)[f[1]];
  }

  // The fault of highest probability, the lowest index on ties; -1 without faults.
  public static int findMostLikelyFault(DIAG_network* d) {
    int best = -1;
    for (int i = 0; i < d->faults.count / 2; i++) {
      best = best < 0 || probability(d, i) > probability(d, best) ? i : best;
    }
    return best;
  }

  public static FaultInfo[] rankFaults(DIAG_network* d) {
    int pursued = getPursuedFault(d);
    FaultInfo[] r = new FaultInfo[d->faults.count / 2];
    for (int i = 0; i < r.Length; i++) {
      r[i] = new FaultInfo { index = i, node = ((int*)d->faults.items)[2 * i], state = ((int*)d->faults.items)[2 * i + 1],
	probability = probability(d, i), isPursued = i == pursued };
    }
    Array.Sort(r);
    return r;
  }

  // Each unperformed test with the expected entropy (bits) of the pursued fault after it is observed, and its
  // strength: the entropy it removes, or under Marginal1 (Marginal2) the expected absolute (squared) change of the
  // fault's probability; with DSep, a test d-separated from the fault is NotRelevant.
  public static TestInfo[] rankTests(DIAG_network* d) {
    DSL_network* net = d->net;
    findUnperformed(d);
    int fault = getPursuedFault(d);
    int[] tests = DSL_intArray.toEA(&d->unperformed.pastedArray);
    TestInfo[] r = new TestInfo[tests.Length];
    DSL_model m = new DSL_model(net, null, -1, null);
    int power = d->multiFaultAlgorithm >> 6;
    Func<double, double> h = p => p <= 0 || p >= 1 ? 0 : -p * Math.Log(p, 2) - (1 - p) * Math.Log(1 - p, 2);
    for (int i = 0; i < tests.Length; i++) {
      r[i].nodeHandle = tests[i];
      if (fault < 0) {
	r[i].strength = DiagNetwork.NotAvailable;
	continue;
      }
      int n = ((int*)d->faults.items)[2 * fault], s = ((int*)d->faults.items)[2 * fault + 1], k = DSL_node.count(DSL_network.node(net, n));
      if (d->DSep && separated(net, tests[i], n)) {
	r[i].strength = DiagNetwork.NotRelevant;
	continue;
      }
      double[] joint = m.query(m.factors(x => true, -1), new[] { tests[i], n }).p;
      double all = joint.Sum(), before = joint.Where((p, j) => j % k == s).Sum() / all, change = 0;
      for (int t = 0; t < joint.Length; t += k) {
	double pt = joint.Skip(t).Take(k).Sum();
	r[i].entropy += pt > 0 ? pt / all * h(joint[t + s] / pt) : 0;
	change += pt > 0 ? pt / all * Math.Pow(Math.Abs(joint[t + s] / pt - before), power) : 0;
      }
      r[i].strength = power > 0 ? change : h(before) - r[i].entropy;
    }
    Array.Sort(r);
    return r;
  }

  // Whether nodes a and b are d-separated given the nodes with evidence (a search for an active trail).
  public static bool separated(DSL_network* net, int a, int b) {
    HashSet<int> z = new HashSet<int>(DSL_network.handles(net).Where(x => (DSL_network.node(net, x)->valueData.flags & 1) != 0));
    HashSet<int> above = new HashSet<int>(z.SelectMany(x => DSL_network.ancestors(net, x)).Concat(z));
    HashSet<(int, bool)> seen = new HashSet<(int, bool)>();
    Stack<(int, bool)> todo = new Stack<(int, bool)>(new[] { (a, true) });
    while (todo.Count > 0) {
      (int x, bool up) = todo.Pop();
      if (!seen.Add((x, up))) {
	continue;
      }
      if (x == b && !z.Contains(x)) {
	return false;
      }
      if (!z.Contains(x)) {
	foreach (int c in DSL_intArray.toEA(&DSL_network.node(net, x)->children)) {
	  todo.Push((c, false));
	}
      }
      if (up ? !z.Contains(x) : above.Contains(x)) {
	foreach (int p in DSL_network.parents(net, x)) {
	  todo.Push((p, true));
	}
      }
    }
    return true;
  }
}
}
