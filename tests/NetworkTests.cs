/*
 * Exercises the structure of a Network: node ids and default outcomes, and iteration in handle
 * order after a deletion. It also covers the arc rules, unique ids and outcome ids, deep cloning,
 * and errors whose message names the bad input.
 */
using System.Linq;
using Smile;
using Xunit;

public class NetworkTests
{
  [Fact]
  public void DisposingTwiceIsSafe()
  {
    Network net = new Network();
    net.Dispose();
    // A second Dispose must not throw.
    net.Dispose();
  }

  [Fact]
  public void NodesGetIdsOutcomesAndAreWalkedInHandleOrder()
  {
    Network net = new Network();
    int a = net.AddNode(Network.NodeType.Cpt);
    int b = net.AddNode(Network.NodeType.List);
    int c = net.AddNode(Network.NodeType.Table);
    Assert.Equal(new[] { "Node1", "Node2", "Node3" }, new[] { net[a], net.GetNodeId(b), net.GetNodeName(c) });
    // A List node starts with outcomes State0 and State1, while a utility Table has none.
    Assert.Equal(new[] { "State0", "State1" }, net.GetOutcomeIds(b));
    Assert.Equal(0, net.GetOutcomeCount(c));
    Assert.Equal(Network.NodeType.List, net.GetNodeType("Node2"));
    net.DeleteNode(a);
    Assert.Equal(2, net.NodeCount);
    // Enumeration and GetNextNode skip the deleted handle, and GetNextNode returns -1 after the
    // last node.
    Assert.Equal(new[] { b, c }, net.Cast<int>().ToArray());
    Assert.Equal(c, net.GetNextNode(net.GetFirstNode()));
    Assert.Equal(-1, net.GetNextNode(c));
    int d = net.AddNode(Network.NodeType.NoisyMax);
    // Node1 was freed by the deletion, so the next node takes that id again.
    Assert.Equal("Node1", net.GetNodeId(d));
  }

  [Fact]
  public void ArcsFollowTheRules()
  {
    Network net = new Network();
    int a = net.AddNode(Network.NodeType.Cpt), b = net.AddNode(Network.NodeType.Cpt), c = net.AddNode(Network.NodeType.Cpt);
    int u = net.AddNode(Network.NodeType.Table), m = net.AddNode(Network.NodeType.Mau);
    net.AddArc(c, b);
    net.AddArc(a, b);
    net.AddArc(b, u);
    net.AddArc(u, m);
    // Parents are listed in the order their arcs were added.
    Assert.Equal(new[] { c, a }, net.GetParents(b));
    Assert.Equal(new[] { "Node3", "Node1" }, net.GetParentIds("Node2"));
    // These are rejected in turn: a cycle b to a, a duplicate arc, a utility feeding a chance
    // node, and a chance node feeding the MAU.
    Assert.Throws<SmileException>(() => net.AddArc(b, a));
    Assert.Throws<SmileException>(() => net.AddArc(a, b));
    Assert.Throws<SmileException>(() => net.AddArc(u, c));
    Assert.Throws<SmileException>(() => net.AddArc(a, m));
    net.DeleteArc(a, b);
    Assert.Empty(net.GetChildren(a));
    Assert.Throws<SmileException>(() => net.DeleteArc(a, b));
    // Deleting b drops its arcs from both its parent c and its child u.
    net.DeleteNode(b);
    Assert.Empty(net.GetChildren(c));
    Assert.Empty(net.GetParents(u));
  }

  [Fact]
  public void OutcomesAndIdsStayUnique()
  {
    Network net = new Network();
    int a = net.AddNode(Network.NodeType.Cpt);
    net.AddOutcome(a, "High");
    net.InsertOutcome("Node1", 0, "Low");
    net.SetOutcomeId(a, 1, "Mid");
    net.DeleteOutcome(a, "State1");
    // State0, State1 becomes State0, State1, High, then Low, State0, State1, High, then Low, Mid,
    // State1, High, then Low, Mid, High.
    Assert.Equal(new[] { "Low", "Mid", "High" }, net.GetOutcomeIds(a));
    Assert.Throws<SmileException>(() => net.AddOutcome(a, "Low"));
    Assert.Throws<SmileException>(() => net.SetOutcomeId(a, 0, "High"));
    int b = net.AddNode(Network.NodeType.Cpt);
    Assert.Throws<SmileException>(() => net.SetNodeId(b, "Node1"));
    net.SetNodeId(b, "Other");
    Assert.Equal(b, net.GetNode("Other"));
  }

  [Fact]
  public void CloneIsDeep()
  {
    Network net = new Network();
    int a = net.AddNode(Network.NodeType.Cpt), b = net.AddNode(Network.NodeType.Cpt);
    net.AddArc(a, b);
    // The added and deleted node leaves a gap, and the clone keeps the same handles a and b.
    net.DeleteNode(net.AddNode(Network.NodeType.Cpt));
    Network copy = (Network)net.Clone();
    copy.SetOutcomeId(a, 0, "Yes");
    copy.DeleteArc(a, b);
    copy.SetNodeName(b, "Copy");
    Assert.Equal(new[] { a, b }, copy.Cast<int>().ToArray());
    Assert.Equal(new[] { "State0", "State1" }, net.GetOutcomeIds(a));
    Assert.Equal(new[] { a }, net.GetParents(b));
    Assert.Equal("Node2", net.GetNodeName(b));
    // After the original is disposed the clone still reads its own data.
    net.Dispose();
    Assert.Equal("Yes", copy.GetOutcomeId(a, 0));
  }

  [Fact]
  public void MistakesNameWhatWasWrong()
  {
    Network net = new Network();
    int a = net.AddNode(Network.NodeType.Cpt);
    // Each message carries what was wrong: the unknown id, the bad handle, the node id for an
    // outcome out of range, the missing parent id, and the status code.
    Assert.Contains("Nope", Assert.Throws<SmileException>(() => net.GetNode("Nope")).Message);
    Assert.Contains("42", Assert.Throws<SmileException>(() => net.GetNodeName(42)).Message);
    Assert.Contains("Nope", Assert.Throws<SmileException>(() => net.SetEvidence(a, "Nope")).Message);
    Assert.Contains("Node1", Assert.Throws<SmileException>(() => net.GetOutcomeId(a, 5)).Message);
    Assert.Contains("Nope", Assert.Throws<SmileException>(() => net.GetNoisyParentWeight(a, "Nope")).Message);
    Assert.Contains("-7", Assert.Throws<SmileException>(() => SmileException.CheckSmileStatus("failed", -7)).Message);
  }
}
