/*
 * Values observing nodes before a decision, using the diagrams from InfluenceDiagramTests.
 */
using Smile;
using Xunit;

public class ValueOfInfoTests
{
  [Fact]
  public void PerfectInformationIsValuedBeforeTheDecision()
  {
    Network net = InfluenceDiagramTests.Tested();
    int unrelated = net.AddNode(Network.NodeType.Cpt);
    ValueOfInfo voi = new ValueOfInfo(net);
    // With a single decision, 2 is both the decision and the point of view.
    Assert.Equal(new[] { 2, 2 }, new[] { voi.GetDecision(), voi.GetPointOfView() });
    voi.AddNode(0);
    voi.Update();
    // 0.3 * 100 + 0.7 * 10, less the 25.6 expected with the test alone
    Check.Near(new[] { 11.4 }, voi.GetValues());
    voi.RemoveNode(0);
    voi.AddNode(unrelated);
    voi.Update();
    Check.Near(new[] { 0.0 }, voi.GetValues());
    // These are rejected: adding a node twice, adding the decision itself, removing a node not
    // added, deciding on a chance node, and a null network.
    Assert.Throws<SmileException>(() => voi.AddNode(unrelated));
    Assert.Throws<SmileException>(() => voi.AddNode(2));
    Assert.Throws<SmileException>(() => voi.RemoveNode(0));
    Assert.Throws<SmileException>(() => voi.SetDecision(0));
    Assert.Throws<SmileException>(() => new ValueOfInfo(null));
  }

  [Fact]
  public void APointOfViewAfterTheFirstDecisionIndexesTheValues()
  {
    ValueOfInfo voi = new ValueOfInfo(InfluenceDiagramTests.TwoDecisions());
    Assert.Equal(new[] { 0, 3 }, voi.GetAllActions());
    voi.SetDecision(3);
    Assert.Throws<SmileException>(() => voi.SetPointOfView(1));
    voi.SetPointOfView(3);
    voi.AddNode(1);
    voi.Update();
    Assert.Equal(new[] { 0 }, voi.GetIndexingNodes());
    // The values are indexed by decision 0. After testing, the chance is already known, so the
    // gain is 0; without the test, knowing it lifts 0.5 to 1.
    Check.Near(new[] { 0, 0.5 }, voi.GetValues());
  }
}
