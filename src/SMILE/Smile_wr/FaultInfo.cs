using System;
using System.Runtime.CompilerServices;

namespace Smile {
public partial struct FaultInfo : IComparable {
  public int index;
  public int node;
  public int state;
  public double probability;
  public bool isPursued;
}
}
