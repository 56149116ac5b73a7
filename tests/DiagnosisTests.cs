/*
 * Builds fault node f, with outcome 1 as the only fault, and three observation nodes: strong and
 * weak are children of f and other is unconnected. DiagNetwork then ranks them under the default
 * entropy measure, under Marginal1 and with DSep, and reports the fault posterior after an
 * observation.
 */
using System.Linq;
using Smile;
using Xunit;

public class DiagnosisTests
{
  [Fact]
  public void TestsAreRankedForThePursuedFault()
  {
    Network net = new Network();
    int f = net.AddNode(Network.NodeType.Cpt), strong = net.AddNode(Network.NodeType.Cpt);
    int weak = net.AddNode(Network.NodeType.Cpt), other = net.AddNode(Network.NodeType.Cpt);
    net.AddArc(f, strong);
    net.AddArc(f, weak);
    net.SetNodeDefinition(f, new[] { 0.8, 0.2 });
    net.SetNodeDefinition(strong, new[] { 0.1, 0.9, 0.9, 0.1 });
    net.SetNodeDefinition(weak, new[] { 0.4, 0.6, 0.6, 0.4 });
    net.SetNodeDiagType(f, Network.NodeDiagType.Target);
    net.SetFaultOutcome(f, 1, true);
    foreach (int t in new[] { other, weak, strong })
      net.SetNodeDiagType(t, Network.NodeDiagType.Observation);
    DiagNetwork diag = new DiagNetwork(net);
    // Fault index 0 is f's outcome 1; outcome 0 is not a fault, so its index is -1.
    Assert.Equal(new[] { 0, -1 }, new[] { diag.GetPursuedFault(), diag.GetFaultIndex(f, 0) });
    DiagNetwork.Results results = diag.Update();
    // Ranking follows how far each likelihood column pair differs: 0.9/0.1 beats 0.6/0.4, and the
    // unconnected node comes last.
    Assert.Equal(new[] { strong, weak, other }, results.testInfo.Select(i => i.nodeHandle));
    // H(0.2) - expected entropy after the test, in bits
    Check.Near(new[] { 0.3578, 0.0186, 0 }, results.testInfo.Select(i => i.strength).ToArray());
    // expected |P(f | test) - 0.2|: 0.26 * 0.4923 + 0.74 * 0.173
    diag.MultiFaultAlgorithm = DiagNetwork.MultiFaultAlgorithmType.Marginal1;
    Check.Near(new[] { 0.256, 0.064, 0 }, diag.Update().testInfo.Select(i => i.strength).ToArray());
    diag.DSep = true;
    // With DSep the unconnected node is marked NotRelevant instead of scoring 0.
    Assert.Equal(DiagNetwork.NotRelevant, diag.Update().testInfo[2].strength);
    diag.InstantiateObservation(strong, 1);
    Assert.Equal(new[] { weak, other }, diag.GetUnperformedTests());
    // 0.2 * 0.1 / (0.8 * 0.9 + 0.2 * 0.1)
    Check.Near(new[] { 0.027 }, new[] { diag.Update().faultInfo[0].probability });
    // There is only one fault, so index 1 throws.
    Assert.Throws<SmileException>(() => diag.GetFaultNode(1));
  }
}
