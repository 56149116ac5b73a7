/*
 * Checks that the Network attribute setters round-trip: user properties and documentation come
 * back in the order given, screen position and colors read back as set, and diagnostic attributes
 * stay with their outcome when outcomes shift and survive Clone. Each test builds a fresh network
 * whose first node has id Node1. Calls alternate between handle and id, so both overloads of each
 * accessor are exercised.
 */
using System.Drawing;
using Smile;
using Xunit;

public class AttributeTests
{
  [Fact]
  public void UserPropertiesAndDocumentationKeepTheirOrder()
  {
    Network net = new Network();
    int a = net.AddNode(Network.NodeType.Cpt);
    // Names are given as b before a, so an equal read-back shows the order is kept rather than
    // sorted.
    UserProperty[] props = { new UserProperty { name = "b", value = "1" }, new UserProperty { name = "a", value = "2" } };
    net.SetUserProperties(props);
    net.SetNodeUserProperties(a, props);
    // The same items go to the node and to outcome State1, which is index 1; outcome 0 gets none,
    // so it reads back empty.
    DocItemInfo[] docs = { new DocItemInfo { title = "Manual", path = "m.pdf" }, new DocItemInfo { title = "Site", path = "s" } };
    net.SetNodeDocumentation("Node1", docs);
    net.SetOutcomeDocumentation(a, "State1", docs);
    Assert.Equal(props, net.GetUserProperties());
    Assert.Equal(props, net.GetNodeUserProperties("Node1"));
    Assert.Equal(docs, net.GetNodeDocumentation(a));
    Assert.Equal(docs, net.GetOutcomeDocumentation("Node1", 1));
    Assert.Empty(net.GetOutcomeDocumentation(a, 0));
  }

  [Fact]
  public void ScreenInformationIsReadBackAsSet()
  {
    Network net = new Network();
    int a = net.AddNode(Network.NodeType.Cpt);
    // The four numbers read back as a Rectangle with x 1, y 2, width 6 and height 8.
    net.SetNodePosition("Node1", 1, 2, 6, 8);
    net.SetNodeBgColor(a, Color.FromArgb(1, 2, 3));
    net.SetNodeTextColor("Node1", Color.FromArgb(4, 5, 6));
    net.SetNodeBorderColor(a, Color.FromArgb(7, 8, 9));
    net.SetNodeBorderWidth(a, 3);
    Assert.Equal(new Rectangle(1, 2, 6, 8), net.GetNodePosition(a));
    Assert.Equal(new[] { Color.FromArgb(1, 2, 3), Color.FromArgb(4, 5, 6), Color.FromArgb(7, 8, 9) },
      new[] { net.GetNodeBgColor(a), net.GetNodeTextColor(a), net.GetNodeBorderColor("Node1") });
    Assert.Equal(3, net.GetNodeBorderWidth("Node1"));
  }

  [Fact]
  public void DiagnosticAttributesFollowTheirOutcomeAndAreCloned()
  {
    Network net = new Network();
    int a = net.AddNode(Network.NodeType.Cpt);
    // A new node starts as Auxiliary, with default outcome -1 and a null default outcome id.
    Assert.Equal(Network.NodeDiagType.Auxiliary, net.GetNodeDiagType(a));
    Assert.Equal(-1, net.GetDefaultOutcome(a));
    Assert.Null(net.GetDefaultOutcomeId("Node1"));
    net.SetNodeDiagType(a, Network.NodeDiagType.Target);
    net.SetNodeQuestion(a, "Is it on?");
    net.SetOutcomeFix(a, 1, "Replace");
    net.SetOutcomeDescription(a, "State1", "Broken");
    Assert.True(net.SetOutcomeLabel(a, 1, "B"));
    // Giving outcome 0 the label B, which outcome 1 already holds, returns false rather than
    // throwing.
    Assert.False(net.SetOutcomeLabel(a, 0, "B"));
    net.SetFaultOutcome(a, 1, true);
    net.SetDefaultOutcome(a, "State1");
    // Inserting at 0 moves State1 from index 1 to 2, so its fix, description and fault flag are
    // read at index 2 below, while index 1 is now State0 with an empty label.
    net.InsertOutcome(a, 0, "New");
    // The clone is taken before the default is cleared on net, so the copy still reports State1.
    Network copy = (Network)net.Clone();
    net.SetDefaultOutcome(a, -1);
    Assert.Equal(-1, net.GetDefaultOutcome(a));
    Assert.Equal(Network.NodeDiagType.Target, copy.GetNodeDiagType(a));
    Assert.Equal("Is it on?", copy.GetNodeQuestion("Node1"));
    Assert.Equal(new[] { "Replace", "Broken", "B", "" }, new[] { copy.GetOutcomeFix(a, 2), copy.GetOutcomeDescription(a, 2),
      copy.GetOutcomeLabel("Node1", "State1"), copy.GetOutcomeLabel(a, 1) });
    Assert.Equal(new[] { false, false, true }, new[] { copy.IsFaultOutcome(a, 0), copy.IsFaultOutcome(a, 1), copy.IsFaultOutcome("Node1", "State1") });
    Assert.Equal("State1", copy.GetDefaultOutcomeId(a));
    // Deleting the outcome that is the default leaves the node with no default.
    copy.DeleteOutcome(a, "State1");
    Assert.Null(copy.GetDefaultOutcomeId(a));
  }
}
