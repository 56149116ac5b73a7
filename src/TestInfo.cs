/*
 * Orders tests for sorting: ordinary strengths come first, then NotRelevant, NotAvailable, and NaN
 * last.
 */
using System;

namespace Smile {
public partial struct TestInfo : IComparable {
  private int GetCompareCategory() {
    // NaN is tested first because equality with the marker values is always false for it.
    if (Double.IsNaN(strength)) {
      return 3;
    }
    if (DiagNetwork.NotAvailable == strength) {
      return 2;
    }
    if (DiagNetwork.NotRelevant == strength) {
      return 1;
    }
    return 0;
  }
  
  // By category, then the strongest first.
  public int CompareTo(Object obj) {
    TestInfo other = (TestInfo)obj;
    int c = GetCompareCategory().CompareTo(other.GetCompareCategory());
    return c != 0 ? c : other.strength.CompareTo(strength);
  }
  
  public int nodeHandle;
  
  public double entropy;
  
  public double cost;
  
  public double strength;
}
}
