/*
 * Builds two influence diagrams, which ValueOfInfoTests also uses, and checks the expected
 * utilities from the default algorithm and from FindBestPolicy. It also checks which nodes index
 * each value and how an MAU weighs its utilities.
 */
using Smile;
using Xunit;

public class InfluenceDiagramTests
{
  // Chance 0 (P = 0.3), test 1 of it observed before decision 2, utility 3 over 0 and 2.
  internal static Network Tested()
  {
    Network net = new Network();
    int c = net.AddNode(Network.NodeType.Cpt), t = net.AddNode(Network.NodeType.Cpt);
    int d = net.AddNode(Network.NodeType.List), u = net.AddNode(Network.NodeType.Table);
    net.AddArc(c, t);
    net.AddArc(t, d);
    net.AddArc(c, u);
    net.AddArc(d, u);
    net.SetNodeDefinition(c, new[] { 0.3, 0.7 });
    net.SetNodeDefinition(t, new[] { 0.9, 0.1, 0.2, 0.8 });
    net.SetNodeDefinition(u, new double[] { 100, 0, -50, 10 });
    return net;
  }

  // Decision 0 tests chance 1 (observation 2 shows it) or not; decision 3 guesses 1, utility 4 is 1 when right;
  // utility 5 charges 0.1 for the test; MAU 6 = 4 + 2 * 5.
  internal static Network TwoDecisions()
  {
    Network net = new Network();
    foreach (Network.NodeType type in new[] { Network.NodeType.List, Network.NodeType.Cpt, Network.NodeType.Cpt,
      Network.NodeType.List, Network.NodeType.Table, Network.NodeType.Table, Network.NodeType.Mau })
      net.AddNode(type);
    foreach (int[] arc in new[] { new[] { 1, 2 }, new[] { 0, 2 }, new[] { 2, 3 }, new[] { 1, 4 }, new[] { 3, 4 }, new[] { 0, 5 }, new[] { 4, 6 }, new[] { 5, 6 } })
      net.AddArc(arc[0], arc[1]);
    net.SetNodeDefinition(2, new[] { 1, 0, 0.5, 0.5, 0, 1, 0.5, 0.5 });
    net.SetNodeDefinition(4, new double[] { 1, 0, 0, 1 });
    net.SetNodeDefinition(5, new[] { -0.1, 0 });
    net.SetNodeDefinition(6, new double[] { 1, 2 });
    return net;
  }

  [Fact]
  public void BothAlgorithmsValueADecisionMadeAfterATest()
  {
    Network net = Tested();
    net.UpdateBeliefs();
    // EU(decision | test), with P(chance = 0 | test = 0) = 0.27 / 0.41 and P(chance = 0 | test = 1) = 0.03 / 0.59
    double[] byTest = { 48.7805, 3.4146, -42.3729, 9.4915 };
    // The values are laid out test outcome first, then decision: P(c0 | t0) = 0.6585, so deciding
    // 0 gives 65.85 - 50 * 0.3415 = 48.7805.
    Check.Near(byTest, net.GetNodeValue(2));
    Assert.Equal(new[] { "Node2" }, net.GetValueIndexingParentIds(2));
    // By default the utility is indexed by the test and the decision.
    Assert.Equal(new[] { 1, 2 }, net.GetValueIndexingParents(3));
    net.InfluenceDiagramAlgorithm = Network.InfluenceDiagramAlgorithmType.FindBestPolicy;
    net.UpdateBeliefs();
    Check.Near(byTest, net.GetNodeValue(2));
    Assert.Empty(net.GetValueIndexingParents(3));
    // FindBestPolicy takes the better decision per test outcome: 0.41 * 48.7805 + 0.59 * 9.4915 =
    // 25.6.
    Check.Near(new[] { 25.6 }, net.GetNodeValue(3));
    net.SetEvidence(2, 1);
    net.UpdateBeliefs();
    // With decision 1 fixed: 0.3 * 0 + 0.7 * 10 = 7.
    Check.Near(new[] { 7.0 }, net.GetNodeValue(3));
  }

  [Fact]
  public void LaterDecisionsAreMadeOptimallyAndMauWeighsUtilities()
  {
    Network net = TwoDecisions();
    net.UpdateBeliefs();
    // Testing pays 1 + 2 * -0.1 = 0.8 because the observation reveals the chance; not testing
    // leaves a blind guess worth 0.5.
    Check.Near(new[] { 0.8, 0.5 }, net.GetNodeValue(0));
    Assert.Equal(new[] { 0, 2 }, net.GetValueIndexingParents(3));
    // Under test, a guess that matches the observation earns 0.8 and a wrong one -0.2; without the
    // test every entry is 0.5.
    Check.Near(new[] { 0.8, -0.2, -0.2, 0.8, 0.5, 0.5, 0.5, 0.5 }, net.GetNodeValue(3));
    net.InfluenceDiagramAlgorithm = Network.InfluenceDiagramAlgorithmType.FindBestPolicy;
    net.UpdateBeliefs();
    Check.Near(new[] { 0.8 }, net.GetNodeValue(6));
  }
}
