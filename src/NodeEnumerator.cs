/*
 * Enumerates a native network's node handles: -1 marks the position before the first node,
 * MoveNext asks for the first or the next handle, and a negative handle ends the walk.
 */
using System;
using System.Collections;

namespace Smile {
internal class NodeEnumerator : IEnumerator {
  public unsafe NodeEnumerator(DSL_network* _net) {
    net = _net;
    current = -1;
  }
  
  void IEnumerator.Reset() {
    current = -1;
  }
  
  bool IEnumerator.MoveNext() {
    unsafe {
      if (current == -1) {
	current = DSL_network.beginNode(net);
      }
      else {
	current = DSL_network.nextNode(net, current);
      }
      return current >= 0;
    }
  }
  
  Object IEnumerator.Current {
    get {
      return current;
    }
  }
  
  private unsafe DSL_network* net;
  
  private int current;
}
}
