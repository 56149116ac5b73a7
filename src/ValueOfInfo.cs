/*
 * Wraps a native value-of-information object over a Network and exposes its decision, action, node
 * and indexing-node lists as handles or ids. Callers choose the chance nodes to value, the
 * decision and the point of view, then call Update and read the results from GetValues.
 * SetPointOfView checks the new node's position in the action list against the current decision,
 * so the decision has to be set first.
 */
using System;
using System.Linq;

namespace Smile {
public partial class ValueOfInfo {
  public ValueOfInfo(Network net) {
    if (net == null) {
      throw new SmileException("ValueOfInfo needs a network");
    }
    this.net = net;
    unsafe {
      voi = (DSL_valueOfInformation*)NativeHeap.New(sizeof(DSL_valueOfInformation));
      DSL_valueOfInformation.construct(voi, net._GetDslNet());
    }
  }
  
  public int[] GetAllDecisions() {
    unsafe {
      return DSL_intArray.toEA(&voi->decisions.pastedArray);
    }
  }
  
  public int[] GetAllActions() {
    unsafe {
      return DSL_intArray.toEA(&voi->actions.pastedArray);
    }
  }
  
  public String[] GetAllDecisionIds() {
    unsafe {
      return net.HandlesToIds(&voi->decisions.pastedArray);
    }
  }
  
  public String[] GetAllActionIds() {
    unsafe {
      return net.HandlesToIds(&voi->actions.pastedArray);
    }
  }
  
  public int[] GetAllNodes() {
    unsafe {
      return DSL_intArray.toEA(&voi->allNodes.pastedArray);
    }
  }
  
  public String[] GetAllNodeIds() {
    unsafe {
      return net.HandlesToIds(&voi->allNodes.pastedArray);
    }
  }
  
  public void AddNode(String nodeId) {
    AddNode(net.ValidateNodeId(nodeId));
  }
  
  // Adds a chance node to the nodes whose observation is valued.
  public void AddNode(int nodeHandle) {
    // The node list is read out, checked and written back whole with the new handle at the end: 3,
    // 5 plus 7 gives 3, 5, 7. A non-chance or repeated handle throws before anything changes.
    int[] nodes = GetAllNodes();
    unsafe {
      if (!DSL_node.isChance(net.ValidateNodeHandle(nodeHandle)) || Array.IndexOf(nodes, nodeHandle) >= 0) {
	throw new SmileException("Node " + net.GetNodeId(nodeHandle) + " is no chance node or is already added");
      }
      DSL_holder<int>.set(&voi->allNodes, nodes.Append(nodeHandle).ToArray());
    }
  }
  
  public void RemoveNode(int nodeHandle) {
    int[] nodes = GetAllNodes();
    if (Array.IndexOf(nodes, nodeHandle) < 0) {
      throw new SmileException("Node " + net.GetNodeId(nodeHandle) + " is not added");
    }
    unsafe {
      // The remaining handles keep their order, so removing 5 from 3, 5, 7 leaves 3, 7.
      DSL_holder<int>.set(&voi->allNodes, nodes.Where(h => h != nodeHandle).ToArray());
    }
  }
  
  public void RemoveNode(String nodeId) {
    RemoveNode(net.ValidateNodeId(nodeId));
  }
  
  public void SetDecision(String nodeId) {
    SetDecision(net.ValidateNodeId(nodeId));
  }
  
  // The decision made right after the nodes are observed.
  public void SetDecision(int nodeHandle) {
    if (net.GetNodeType(nodeHandle) != Network.NodeType.List) {
      throw new SmileException("Node " + net.GetNodeId(nodeHandle) + " is not a decision node");
    }
    unsafe {
      voi->decision = nodeHandle;
    }
  }
  
  public int GetDecision() {
    unsafe {
      return voi->decision;
    }
  }
  
  public int GetPointOfView() {
    unsafe {
      return voi->pointOfView;
    }
  }
  
  // The decision before which the information is collected: the decision itself or one before it.
  public void SetPointOfView(int nodeHandle) {
    int[] actions = GetAllActions();
    // A handle placed later than the decision in the action list is rejected: with actions 4, 9,
    // 12 and decision 9, point of view 4 passes and 12 throws.
    if (net.GetNodeType(nodeHandle) != Network.NodeType.List || Array.IndexOf(actions, nodeHandle) > Array.IndexOf(actions, GetDecision())) {
      throw new SmileException("Node " + net.GetNodeId(nodeHandle) + " is no decision made before " + net.GetNodeId(GetDecision()));
    }
    unsafe {
      voi->pointOfView = nodeHandle;
    }
  }
  
  public void SetPointOfView(String nodeId) {
    SetPointOfView(net.ValidateNodeId(nodeId));
  }
  
  public int[] GetIndexingNodes() {
    unsafe {
      return DSL_intArray.toEA(&voi->indexingNodes.pastedArray);
    }
  }
  
  public String[] GetIndexingNodeIds() {
    unsafe {
      return net.HandlesToIds(&voi->indexingNodes.pastedArray);
    }
  }
  
  public void Update() {
    unsafe {
      // GetValues reads the native values array, so it shows the results as of the most recent
      // call here.
      DSL_valueOfInformation.update(voi);
    }
  }
  
  public double[] GetValues() {
    unsafe {
      return DSL_doubleArray.toEA(&voi->values.pastedArray);
    }
  }
  
  private unsafe DSL_valueOfInformation* voi;
  
  private Network net;
}
}
