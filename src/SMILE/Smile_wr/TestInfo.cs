using System;
using System.Runtime.CompilerServices;

namespace Smile {
public partial struct TestInfo : IComparable {
  private int GetCompareCategory() {
    bool isnan = Double.IsNaN(strength);
    if (isnan) {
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
  
  public int nodeHandle;
  
  public double entropy;
  
  public double cost;
  
  public double strength;
}
}
