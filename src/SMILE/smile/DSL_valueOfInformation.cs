using System;
using System.Collections.Generic;
using System.Linq;

namespace Smile {
// Value of information: decisions (handle order), actions (temporal order), the nodes whose observation is valued,
// the decision made right after it, the point of view, and the values by indexing decision.
internal unsafe struct DSL_valueOfInformation {
  public DSL_network* net;
  public DSL_holder<int> decisions, actions, allNodes, indexingNodes;
  public DSL_holder<double> values;
  public int decision, pointOfView;

  public static void construct(DSL_valueOfInformation* v, DSL_network* net) {
    v->net = net;
    int[] actions = new DSL_model(net, null, -1, null).temporal.ToArray();
    DSL_holder<int>.set(&v->decisions, actions.OrderBy(h => h).ToArray());
    DSL_holder<int>.set(&v->actions, actions);
    v->decision = v->pointOfView = actions.Length > 0 ? actions[0] : -1;
  }

  // For each combination of the decisions made before the point of view, the gain in maximum expected utility
  // from observing the nodes just before the decision.
  public static void update(DSL_valueOfInformation* v) {
    DSL_network* net = v->net;
    int[] actions = DSL_intArray.toEA(&v->actions.pastedArray), nodes = DSL_intArray.toEA(&v->allNodes.pastedArray);
    int[] index = actions.Take(Array.IndexOf(actions, v->pointOfView)).ToArray();
    int[] card = index.Select(h => DSL_node.count(DSL_network.node(net, h))).ToArray();
    double[] values = new double[card.Aggregate(1, (a, b) => a * b)];
    for (int i = 0; i < values.Length; i++) {
      Dictionary<int, int> made = new Dictionary<int, int>();
      for (int k = index.Length - 1, rest = i; k >= 0; rest /= card[k], k--) {
	made[index[k]] = rest % card[k];
      }
      values[i] = Math.Max(0, new DSL_model(net, made, v->decision, nodes).meu() - new DSL_model(net, made, -1, null).meu());
    }
    DSL_holder<int>.set(&v->indexingNodes, index);
    DSL_holder<double>.set(&v->values, values);
  }
}
}
