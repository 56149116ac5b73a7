using System;

namespace Smile {
public partial struct FaultInfo : IComparable {
  public int index;
  public int node;
  public int state;
  public double probability;
  public bool isPursued;

  // Highest probability first, NotRelevant last, a pursued fault before another of equal probability.
  public int CompareTo(Object obj) {
    FaultInfo other = (FaultInfo)obj;
    int c = (probability == DiagNetwork.NotRelevant).CompareTo(other.probability == DiagNetwork.NotRelevant);
    if (c == 0) {
      c = other.probability.CompareTo(probability);
    }
    return c != 0 ? c : other.isPursued.CompareTo(isPursued);
  }
}
}
