/*
 * Wraps a native diagnostic network built over a Network: it allocates the native struct, reads
 * its fault and unperformed-test arrays, and forwards settings, lookups and ranking to it.
 * Observations go through the Network's evidence and then refresh the unperformed-test list
 * natively, while beliefs change only when Update runs. String overloads turn ids into handles or
 * outcome indices and pass them to the integer versions. The other members dereference the native
 * pointer, so they must not be called after Dispose.
 */
using System;

namespace Smile {
public partial class DiagNetwork : IDisposable {
  // Links the network, collects its faults and tests, updates the beliefs and pursues the most likely fault.
  public DiagNetwork(Network net) {
    if (net == null) {
      throw new SmileException("DiagNetwork needs a network");
    }
    this.net = net;
    unsafe {
      // The struct is allocated on the native heap and constructed in place over the network's
      // native graph; Dispose undoes both steps in reverse order.
      diagnet = (DIAG_network*)NativeHeap.New(sizeof(DIAG_network));
      DIAG_network.construct(diagnet, net._GetDslNet());
    }
    // This is set through the property after construction, so the managed copy and the native
    // field start out equal; the setter writes through diagnet, which must already exist at this
    // point.
    MultiFaultAlgorithm = MultiFaultAlgorithmType.IndependenceAtLeastOne;
  }
  
  public virtual void Dispose() {
    unsafe {
      // Checking the pointer and then setting it to null makes a second Dispose call do nothing.
      if (diagnet != null) {
	DIAG_network.Destruct(diagnet);
	NativeHeap.Delete(diagnet);
      }
      diagnet = null;
    }
    GC.SuppressFinalize(this);
  }
  
  public static readonly double NotRelevant = 1.1125369292536007E-307;
  
  public static readonly double NotAvailable = 8.900295434028806E-308;
  
  public enum MultiFaultAlgorithmType {
    Marginal2 = 129,
    Marginal1 = 65,
    DependenceOnlyAll = 36,
    DependenceOnlyOne = 20,
    DependenceAtLeastOne = 12,
    IndependenceOnlyAll = 34,
    IndependenceOnlyOne = 18,
    IndependenceAtLeastOne = 10
  }
  
  public MultiFaultAlgorithmType MultiFaultAlgorithm {
    get {
      return multiFaultAlgorithm;
    }
    // The getter returns only the managed copy, so the native value has to be changed here to keep
    // the two in agreement.
    set {
      multiFaultAlgorithm = value;
      unsafe {
	diagnet->multiFaultAlgorithm = (int)value;
      }
    }
  }
  
  public bool DSep {
    get {
      unsafe {
	return diagnet->DSep;
      }
    }
    set {
      unsafe {
	diagnet->DSep = value;
      }
    }
  }
  
  public int GetPursuedFault() {
    unsafe {
      return DIAG_network.getPursuedFault(diagnet);
    }
  }
  
  public int[] GetPursuedFaults() {
    unsafe {
      return DSL_intArray.toEA(&diagnet->pursuedFaults.pastedArray);
    }
  }
  
  public int FindMostLikelyFault() {
    unsafe {
      return DIAG_network.findMostLikelyFault(diagnet);
    }
  }
  
  public String GetFaultNodeId(int faultIndex) {
    return net.GetNodeId(GetFaultNode(faultIndex));
  }
  
  public int GetFaultNode(int faultIndex) {
    unsafe {
      // The native faults array holds two ints per fault with the node handle first, so a count of
      // 6 means three faults, and index 2 reads item 4.
      if (faultIndex < 0 || faultIndex >= diagnet->faults.count / 2) {
	throw new SmileException("Invalid fault index " + faultIndex);
      }
      return ((int*)diagnet->faults.items)[2 * faultIndex];
    }
  }
  
  public int GetFaultIndex(String nodeId, String outcomeId) {
    return GetFaultIndex(net.ValidateNodeId(nodeId), outcomeId);
  }
  
  public int GetFaultIndex(int nodeHandle, String outcomeId) {
    return GetFaultIndex(nodeHandle, net.ValidateOutcomeId(nodeHandle, outcomeId));
  }
  
  public int GetFaultIndex(String nodeId, int outcomeIndex) {
    return GetFaultIndex(net.ValidateNodeId(nodeId), outcomeIndex);
  }
  
  public int GetFaultIndex(int nodeHandle, int outcomeIndex) {
    unsafe {
      return DIAG_network.getFaultIndex(diagnet, nodeHandle, outcomeIndex);
    }
  }
  
  public int UnperformedTestCount {
    get {
      unsafe {
	return diagnet->unperformed.lenght;
      }
    }
  }
  
  public int[] GetUnperformedTests() {
    unsafe {
      return DSL_intArray.toEA(&diagnet->unperformed.pastedArray);
    }
  }
  
  public String[] GetUnperformedTestIds() {
    unsafe {
      return net.HandlesToIds(&diagnet->unperformed.pastedArray);
    }
  }
  
  public bool MandatoriesInstantiated() {
    unsafe {
      return DIAG_network.mandatoriesInstantiated(diagnet);
    }
  }
  
  public void InstantiateObservation(String nodeId, String outcomeId) {
    InstantiateObservation(net.ValidateNodeId(nodeId), outcomeId);
  }
  
  public void InstantiateObservation(int nodeHandle, String outcomeId) {
    InstantiateObservation(nodeHandle, net.ValidateOutcomeId(nodeHandle, outcomeId));
  }
  
  public void InstantiateObservation(String nodeId, int outcomeIndex) {
    InstantiateObservation(net.ValidateNodeId(nodeId), outcomeIndex);
  }
  
  public void InstantiateObservation(int nodeHandle, int outcomeIndex) {
    // Setting evidence alone leaves the unperformed-test list out of date, so findUnperformed
    // recomputes it; beliefs are not refreshed until Update runs.
    net.SetEvidence(nodeHandle, outcomeIndex);
    unsafe {
      DIAG_network.findUnperformed(diagnet);
    }
  }
  
  public void ReleaseObservation(String nodeId) {
    ReleaseObservation(net.ValidateNodeId(nodeId));
  }
  
  public void ReleaseObservation(int nodeHandle) {
    // This does the same refresh as after an observation, so the unperformed list matches the
    // evidence that is left.
    net.ClearEvidence(nodeHandle);
    unsafe {
      DIAG_network.findUnperformed(diagnet);
    }
  }
  
  // Updates the beliefs, then ranks the unperformed tests for the pursued fault and lists the faults.
  public Results Update() {
    // Beliefs are updated first so that the native ranking works on posteriors that include the
    // latest observations.
    net.UpdateBeliefs();
    Results results = new Results();
    unsafe {
      results.testInfo = DIAG_network.rankTests(diagnet);
      results.faultInfo = DIAG_network.rankFaults(diagnet);
    }
    return results;
  }
  
  public class Results {
    public TestInfo[] testInfo;
    
    public FaultInfo[] faultInfo;
  }
  
  private unsafe DIAG_network* diagnet;
  
  private Network net;
  
  private MultiFaultAlgorithmType multiFaultAlgorithm;
}
}
