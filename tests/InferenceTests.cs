/*
 * Runs inference on small networks. Rain is a two-node chain, and Noisy gives node 0 of the chosen
 * type two Cpt parents, handles 1 and 2. The tests cover default definitions and how tables
 * reshape as arcs and outcomes change, noisy-MAX strengths and noisy-adder weights, and evidence,
 * targets and control. Each checks hand-traced posteriors to four decimals with Check.Near.
 */
using Smile;
using Xunit;

public class InferenceTests
{
  // Rain (P = 0.2) makes the grass wet with 0.9, else 0.1.
  static Network Rain()
  {
    Network net = new Network();
    int rain = net.AddNode(Network.NodeType.Cpt), grass = net.AddNode(Network.NodeType.Cpt);
    net.AddArc(rain, grass);
    net.SetNodeDefinition(rain, new[] { 0.2, 0.8 });
    net.SetNodeDefinition(grass, new[] { 0.9, 0.1, 0.1, 0.9 });
    return net;
  }

  // A noisy node 0 with parents 1 and 2.
  static Network Noisy(Network.NodeType type)
  {
    Network net = new Network();
    int x = net.AddNode(type), p = net.AddNode(Network.NodeType.Cpt), q = net.AddNode(Network.NodeType.Cpt);
    net.AddArc(p, x);
    net.AddArc(q, x);
    return net;
  }

  [Fact]
  public void DefinitionsStartAsRuledAndFollowParentsAndOutcomes()
  {
    Network net = new Network();
    int a = net.AddNode(Network.NodeType.Cpt), t = net.AddNode(Network.NodeType.TruthTable);
    int u = net.AddNode(Network.NodeType.Table), m = net.AddNode(Network.NodeType.Mau), d = net.AddNode(Network.NodeType.List);
    // A new Cpt is uniform and a new TruthTable puts all weight on outcome 0; a List node has no
    // definition to read.
    Check.Near(new[] { 0.5, 0.5 }, net.GetNodeDefinition(a));
    Assert.Equal(new double[] { 1, 0 }, net.GetNodeDefinition(t));
    Assert.Throws<SmileException>(() => net.GetNodeDefinition(d));
    net.AddArc(a, t);
    // One parent with two outcomes gives two columns, each a copy of the default.
    Assert.Equal(new double[] { 1, 0, 1, 0 }, net.GetNodeDefinition(t));
    net.SetNodeDefinition(t, new double[] { 1, 0, 0, 1 });
    net.AddOutcome(a, "S2");
    net.AddOutcome(t, "T2");
    // There are three parent outcomes times three outcomes: old columns get 0 for T2, and the new
    // parent column reads 0.5, 0.5, 0.
    Check.Near(new[] { 1, 0, 0, 0, 1, 0, 0.5, 0.5, 0 }, net.GetNodeDefinition(t));
    net.SetNodeDefinition(t, new[] { 0.5, 0.3, 0.2, 0.1, 0.1, 0.8, 0.2, 0.2, 0.6 });
    net.DeleteOutcome(t, 0);
    // Dropping the first row renormalizes each column: 0.3 and 0.2 become 0.6 and 0.4, 0.1 and 0.8
    // become 0.1111 and 0.8889, and 0.2 and 0.6 become 0.25 and 0.75.
    Check.Near(new[] { 0.6, 0.4, 0.1111, 0.8889, 0.25, 0.75 }, net.GetNodeDefinition(t));
    net.AddArc(a, u);
    net.AddArc(u, m);
    // A utility Table gets one zero per outcome of its parent a, which has three; the MAU's single
    // weight for u defaults to 1.
    Assert.Equal(new double[] { 0, 0, 0 }, net.GetNodeDefinition(u));
    Assert.Equal(new double[] { 1 }, net.GetNodeDefinition(m));
    Assert.Contains("3 numbers", Assert.Throws<SmileException>(() => net.SetNodeDefinition(u, new double[] { 1 })).Message);
  }

  [Fact]
  public void NoisyMaxStandsForItsCpt()
  {
    Network net = Noisy(Network.NodeType.NoisyMax);
    int x = 0, p = 1;
    // Each parent contributes one column per outcome, followed by a leak column at the end, for
    // ten numbers.
    Check.Near(new[] { 0.5, 0.5, 0, 1, 0.5, 0.5, 0, 1, 0, 1 }, net.GetNodeDefinition(x));
    Assert.Equal(new[] { 0, 1 }, net.GetNoisyParentStrengths(x, 0));
    net.SetNodeDefinition(x, new[] { 0.8, 0.2, 0, 1, 0.6, 0.4, 0, 1, 0.1, 0.9 });
    net.SetNodeDefinition(p, new[] { 0.3, 0.7 });
    net.UpdateBeliefs();
    // P(x = 1) = (0.3 * 0.2 + 0.7) * (0.5 * 0.4 + 0.5) * 0.9
    Check.Near(new[] { 0.5212, 0.4788 }, net.GetNodeValue(x));
    net.SetNoisyParentStrengths(x, "Node2", new[] { 1, 0 });
    net.UpdateBeliefs();
    // the first columns now stand for outcomes 1 and 0 of the parent: P(x = 1) = (0.3 + 0.7 * 0.2) * 0.7 * 0.9
    Check.Near(new[] { 0.7228, 0.2772 }, net.GetNodeValue(x));
    // A strength list that is not a permutation is rejected, and weights are not available on a
    // NoisyMax node.
    Assert.Throws<SmileException>(() => net.SetNoisyParentStrengths(x, 0, new[] { 1, 1 }));
    Assert.Throws<SmileException>(() => net.GetNoisyParentWeight(x, 0));
  }

  [Fact]
  public void NoisyAdderAveragesOrTakesTheSingleFault()
  {
    Network net = Noisy(Network.NodeType.NoisyAdder);
    int y = 0, p = 1, q = 2;
    // Noisy-adder defaults are the Average function and State1 as the distinguished outcome of the
    // node and of each parent; strengths do not apply.
    Assert.Equal(Network.NoisyAdderFunction.Average, net.GetNoisyAdderFunction(y));
    Assert.Equal(new[] { "State1", "State1" }, new[] { net.GetNoisyDistinguishedOutcomeId(y), net.GetNoisyParentDistinguishedOutcomeId(y, 0) });
    Assert.Throws<SmileException>(() => net.GetNoisyParentStrengths(y, 0));
    net.SetNodeDefinition(y, new[] { 0.9, 0.1, 0, 1, 0.7, 0.3, 0, 1, 0.05, 0.95 });
    net.SetNoisyParentWeight(y, 1, 2);
    net.SetEvidence(p, 0);
    net.SetEvidence(q, 0);
    net.UpdateBeliefs();
    // Average weighs the columns for p=0, q=0 and the leak as 1, 2 and 1: (0.9 + 2 * 0.7 + 0.05) /
    // 4 = 0.5875.
    Check.Near(new[] { 0.5875, 0.4125 }, net.GetNodeValue(y));
    net.SetNoisyAdderFunction(y, Network.NoisyAdderFunction.SingleFault);
    net.SetEvidence(q, 1);
    net.UpdateBeliefs();
    // With q at its distinguished outcome State1, only p deviates, so y takes p's column 0.9, 0.1.
    Check.Near(new[] { 0.9, 0.1 }, net.GetNodeValue(y));
    net.SetNoisyParentDistinguishedOutcome(y, 0, 0);
    // p's column for its new distinguished outcome 0 is pinned to the node's distinguished State1,
    // reading 0, 1.
    Check.Near(new[] { 0, 1.0 }, net.GetNodeDefinition(y)[0..2]);
  }

  [Fact]
  public void EvidenceUpdatesBeliefsAndChangesInvalidateThem()
  {
    Network net = Rain();
    Assert.Throws<SmileException>(() => net.GetEvidence(1));
    net.SetEvidence("Node2", "State0");
    net.BayesianAlgorithm = Network.BayesianAlgorithmType.EpisSampling;
    Assert.True(net.UpdateBeliefs());
    // P(rain | grass=0) = 0.2 * 0.9 / (0.2 * 0.9 + 0.8 * 0.1) = 0.6923, matched even by
    // EpisSampling.
    Check.Near(new[] { 0.6923, 0.3077 }, net.GetNodeValue(0));
    Assert.Empty(net.GetValueIndexingParents(0));
    net.ClearEvidence(1);
    Assert.False(net.IsValueValid(0));
    // Clearing evidence invalidates the values, so reading one throws until the next update.
    Assert.Throws<SmileException>(() => net.GetNodeValue(0));
    net.SetNodeDefinition(1, new double[] { 1, 0, 1, 0 });
    net.SetEvidence(1, 1);
    // Grass is now always State0, so evidence 1 is impossible: the update returns false and the
    // values stay invalid.
    Assert.False(net.UpdateBeliefs());
    Assert.False(net.IsValueValid(1));
  }

  [Fact]
  public void OnlyTargetsAreUpdated()
  {
    Network net = Rain();
    net.SetTarget(1, true);
    net.UpdateBeliefs();
    // With a target set, only that node gets a valid value; clearing the targets makes every node
    // valid again.
    Assert.Equal(new[] { false, true }, new[] { net.IsValueValid(0), net.IsValueValid(1) });
    net.ClearAllTargets();
    net.UpdateBeliefs();
    Assert.True(net.IsValueValid(0));
  }

  [Fact]
  public void ControlCutsANodeFromItsParents()
  {
    Network net = Rain();
    net.ControlValue(1, 0);
    Network copy = (Network)net.Clone();
    copy.UpdateBeliefs();
    // Control cuts grass from rain, so rain keeps its prior 0.2 and the clone carries the control.
    Check.Near(new[] { 0.2, 0.8 }, copy.GetNodeValue(0));
    Assert.Equal("State0", copy.GetControlledValueId(1));
    net.ClearControlledValue(1);
    Assert.Throws<SmileException>(() => net.GetControlledValue(1));
    net.SetEvidence(1, 0);
    // A node with evidence is no longer controllable, and control queries on a List node throw.
    Assert.False(net.IsControllable(1));
    Assert.Throws<SmileException>(() => net.ControlValue(1, 0));
    Assert.Throws<SmileException>(() => net.IsControlled(net.AddNode(Network.NodeType.List)));
  }
}
