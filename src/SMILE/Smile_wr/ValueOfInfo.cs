using System;

namespace Smile {
public partial class ValueOfInfo {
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
  
  public void RemoveNode(String nodeId) {
    RemoveNode(net.ValidateNodeId(nodeId));
  }
  
  public void SetDecision(String nodeId) {
    SetDecision(net.ValidateNodeId(nodeId));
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
  
  public double[] GetValues() {
    unsafe {
      return DSL_doubleArray.toEA(&voi->values.pastedArray);
    }
  }
  
  private unsafe DSL_valueOfInformation* voi;
  
  private Network net;
}
}
