/*
 * Wraps a native network object behind a managed class: the constructor allocates and constructs
 * the native structure, Dispose frees it, and every other member reads or writes it through the
 * `net` pointer. Most public operations come as overload families. The string-ID forms resolve the
 * ID to a handle with ValidateNodeId and forward to the handle form. The handle form checks the
 * handle, and any outcome or parent index, before touching native memory, and reports bad input as
 * SmileException. Writes that change a node's parameters, such as targets, noisy-adder function
 * and weights, are followed by an invalidate or follow call on the network. Layout and colour
 * accessors read and write ints at fixed offsets inside the node's info block.
 */
namespace Smile
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Drawing;

  public partial class Network : IDisposable, ICloneable, IEnumerable
  {
    // Types of Bayesian algorithms.
    public enum BayesianAlgorithmType
    {
      /// <summary>
      /// The getter casts the native integer straight to this enum, so these numbers must match the
      /// native algorithm codes. No member is numbered 2; a stored 2 would come back as an unnamed
      /// enum value rather than failing.
      /// </summary>
      EpisSampling = 8,
      AisSampling = 7,
      BackSampling = 6,
      HeuristicImportance = 5,
      SelfImportance = 4,
      LSampling = 3,
      Henrion = 1, 
      Lauritzen = 0
    }
    // Types of influence diagram algorithms.
    public enum InfluenceDiagramAlgorithmType
    {
      /// <summary>
      /// Implicitly numbered 0 and 1; the value is cast to int and passed to the native setter, so
      /// member order matters.
      /// </summary>
      PolicyEvaluation,
      FindBestPolicy
    }
    // Node types.
    public enum NodeType
    {
      /// <summary>
      /// These numbers go to and from node-&gt;type unchanged: AddNode passes them as the type,
      /// GetNodeType casts back, and the List, NoisyMax and NoisyAdder members are compared
      /// directly with node-&gt;type. Renumbering any of them would break those checks.
      /// </summary>
      Cpt = 18,
      TruthTable = 20,
      NoisyMax = 530,
      List = 17,
      Table = 8, 
      Mau = 136,
      NoisyAdder = 2066
    }
    // Noisy-adder functions.
    public enum NoisyAdderFunction
    {
      /// <summary>
      /// Implicitly 0 and 1; stored by cast into the noisy-adder definition's function field and
      /// read back the same way.
      /// </summary>
      Average,
      SingleFault
    }
    // Diagnostic network node types.
    public enum NodeDiagType
    {
      /// <summary>
      /// Implicitly 0, 1 and 2; written by cast into the extra definition's diagType field, so the
      /// order must match what that field holds.
      /// </summary>
      Target,
      Observation,
      Auxiliary
    }
    // Internal SMILE network.
    internal unsafe DSL_network* net;
    // ---------------
    // Implementation
    // ---------------
    // Enable XML format support.
    public unsafe Network()
    {
      // The native runtime is initialized once per process, guarded by this static flag, before
      // any native network is created.
      if (!Module.IsInitialized)
      {
        Module.__crt_dll_initialize();
        Module.IsInitialized = true;
      }
      // Runs on every construction, not only the first, so each new network has XDSL support
      // enabled whether or not initialization just happened.
      Module.EnableXdslFormat();
      // Raw native allocation of the network structure; construction happens separately below so
      // that a failure in the constructor can free this block.
      DSL_network* memory = (DSL_network*)Module.@new(368U);
      bool constructed = false;
      DSL_network* created;
      try
      {
        // When allocation returns null, no constructor runs and `created` stays null.
        // `constructed` is still set true, so nothing is deleted and `net` ends up null.
        if (null != memory)
          created = Module.DSL_network_construct(memory);
        else
          created = null;
        constructed = true;
      }
      finally
      {
        // Reached with `constructed` false only when DSL_network_construct threw. The raw block is
        // then freed so it does not leak, and the exception keeps propagating.
        if (!constructed)
          Module.delete(memory);
      }
      net = created;
    }
    // Frees the native network.
    public virtual unsafe void Dispose()
    {
      // A second Dispose finds `net` null and skips the native calls, because the pointer is
      // cleared below.
      if (null != net)
      {
        // Calls `own` with false on the network before deleting it. The order is kept: the pointer
        // must still be valid for this call.
        DSL_network.own(net, false);
        Module.delete(net);
      }
      // Clearing the pointer lets later Dispose calls see that the native object is already gone.
      net = null;
      GC.SuppressFinalize(this);
    }
    // ---------------------------------
    // Implements the ICloneable method.
    // ---------------------------------
    // Makes a deep copy of the network and returns it.
    public virtual unsafe object Clone()
    {
      // Builds a fresh native network first, then copies this network's content into it. A network
      // whose `net` is null clones to an empty network.
      Network clone = new Network();
      if (null != this.net) {
        Module.DSL_network_copyContent(clone.net, this.net);
      }
      return clone;
    }
    // ---------------------------------------
    // Implements the IEnumerable interface.
    // ---------------------------------------
    // Returns a generic enumerator for the network node handles.
    public virtual unsafe IEnumerator GetEnumerator()
    {
      // The enumerator gets the raw native pointer, not this Network, so it walks the same native
      // node list that Dispose frees.
      return new NodeEnumerator(this.net);
    }
    // Algorithm for inference in Bayesian networks.
    public unsafe BayesianAlgorithmType BayesianAlgorithm
    {
      get
      {
        // Reads the native field directly and casts it without range checking, so any stored
        // integer comes back, named in the enum or not.
        return (BayesianAlgorithmType)this.net->bayesianAlgorithm;
      }
      set
      {
	// Writes go through a native setter rather than the field, so the native side decides how the
	// new algorithm is applied.
	Module.DSL_network_setBayesianInferenceAlgorithm(this.net, (int)value);
      }
    }
    // Algorithm for inference in influence diagrams.
    public unsafe InfluenceDiagramAlgorithmType InfluenceDiagramAlgorithm
    {
      get
      {
        // Same pattern as BayesianAlgorithm: a raw cast on read and a native setter on write.
        return (InfluenceDiagramAlgorithmType)this.net->idAlgorithm;
      }
      set
      {
	Module.DSL_network_setIDAlgorithm(this.net, (int)value);
      }
    }
    // Network ID.
    public unsafe string Id
    {
      get
      {
	// Each read copies the native null-terminated bytes into a new managed string, so later
	// changes to the header are not seen by strings already returned.
	return new string((sbyte*)Module.DSL_network_GetNetworkHeader(net)->id);
      }
    }
    // Network name.
    public unsafe string Name
    {
      get
      {
	return new string((sbyte*)Module.DSL_network_GetNetworkHeader(net)->name);
      }
    }
    // Network description.
    public unsafe string Description
    {
      get
      {
	return new string((sbyte*)Module.DSL_network_GetNetworkHeader(net)->description);
      }
    }
    // Number of nodes in the network.
    public unsafe int NodeCount
    {
      get
      {
	// Read directly from the native struct field on every access; nothing is cached.
	return net->nodeCount;
      }
    }
    
    // Enables indexing of Network objects by node handle, returning the node ID.
    [System.Runtime.CompilerServices.IndexerName("Node")]
    public string this[int handle]
    {
      // IndexerName makes this visible as `Node` to languages that expose indexers as named
      // properties. An unknown handle throws SmileException through GetNodeId.
      get
      {
	return GetNodeId(handle);
      }
    }

    // --------------
    // Implementation
    // --------------
    // Network update.
    public unsafe bool UpdateBeliefs()
    {
      // The native status is reduced to a bool: 0 means success. Unlike AddArc, a failure here
      // yields false instead of an exception.
      return 0 == Module.DSL_network_updateBeliefs(net);
    }
    public unsafe UserProperty[] GetUserProperties()
    {
      // Points at the property block embedded in the native network and converts it to a managed
      // array.
      DSL_userProperties *props = &net->props;
      return Module.SWIG_propsToArray(props);
    }
    public unsafe void SetUserProperties(UserProperty[] props)
    {
      // The managed array is written into the embedded native property block.
      DSL_userProperties *propsPtr = &net->props;
      Module.SWIG_arrayToProps(props, propsPtr);
    }
    // Returns the handle of the first node in the network.
    public unsafe int GetFirstNode()
    {
      // Returns the native result as is, with no validation. The handle it returns is what
      // GetNextNode expects to continue the walk.
      return Module.DSL_network_findFirstNode(net);
    }
    // Returns the handle of the node following the one with the specified handle.
    public unsafe int GetNextNode(int nodeHandle)
    {
      return Module.DSL_network_findNextNode(net, nodeHandle);
    }
    // Returns the handle of the node with the specified ID.
    public int GetNode(string nodeId)
    {
      // Resolves the ID to a handle. An unknown ID throws SmileException rather than returning a
      // negative value.
      return ValidateNodeId(nodeId);
    }
    public NodeType GetNodeType(string nodeId)
    {
      return GetNodeType(ValidateNodeId(nodeId));
    }
    public unsafe NodeType GetNodeType(int nodeHandle)
    {
      // The node's raw type integer is cast to NodeType. ValidateNodeHandle throws first for an
      // unknown handle.
      return (NodeType)ValidateNodeHandle(nodeHandle)->type;
    }
    // Adds new node of the given type and returns its handle.
    public unsafe int AddNode(NodeType nodeType)
    {
      // Passing 0 as the ID address makes AddNodeHelper send a null ID, so the network chooses the
      // node's ID itself.
      return AddNodeHelper((int)nodeType, 0);
    }
    // Adds arcs between nodes.
    public void AddArc(string parentId, string childId)
    {
      AddArc(ValidateNodeId(parentId), ValidateNodeId(childId));
    }
    public unsafe void AddArc(int parentHandle, int childHandle)
    {
      // Both handles are checked before the arc call, so an unknown handle produces "Invalid node
      // handle" rather than the arc-specific message.
      ValidateNodeHandle(parentHandle);
      ValidateNodeHandle(childHandle);
      // The message is built from both node IDs before the native call, whether or not it fails.
      // CheckSmileStatus then receives the arc call's status.
      SmileException.CheckSmileStatus("Can't add arc from " + GetNodeId(parentHandle) + " to " + GetNodeId(childHandle),
        DSL_network.arc(net, parentHandle, childHandle, true));
    }
    public void AddOutcome(string nodeId, string outcomeId)
    {
      AddOutcome(ValidateNodeId(nodeId), outcomeId);
    }
    public void AddOutcome(int nodeHandle, string outcomeId)
    {
      // Inserting at the current outcome count appends. For a node with 3 outcomes the new outcome
      // goes to position 3 and becomes the last one.
      InsertOutcome(nodeHandle, GetOutcomeCount(nodeHandle), outcomeId);
    }
    public void InsertOutcome(string nodeId, int position, string outcomeId)
    {
      InsertOutcome(ValidateNodeId(nodeId), position, outcomeId);
    }
    public unsafe void InsertOutcome(int nodeHandle, int position, string outcomeId)
    {
      ValidateNodeHandle(nodeHandle);
      // A count of 1 with an ID inserts one outcome at `position`. DeleteOutcome uses the same
      // native call with -1 and null.
      SmileException.CheckSmileStatus("Can't add outcome " + outcomeId + " to node " + GetNodeId(nodeHandle),
        DSL_network.changeOutcome(net, nodeHandle, position, 1, outcomeId));
    }
    // Deletes outcomes of discrete nodes.
    public void DeleteOutcome(string nodeId, string outcomeId)
    {
      DeleteOutcome(ValidateNodeId(nodeId), outcomeId);
    }
    public void DeleteOutcome(int nodeHandle, string outcomeId)
    {
      // Resolves the outcome ID to its index first, so an unknown ID fails with "Invalid outcome
      // ID" before anything is removed.
      DeleteOutcome(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId));
    }
    public void DeleteOutcome(string nodeId, int outcomeIndex)
    {
      DeleteOutcome(ValidateNodeId(nodeId), outcomeIndex);
    }
    public unsafe void DeleteOutcome(int nodeHandle, int outcomeIndex)
    {
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      // The index is checked against the current outcome count before the removal call with -1.
      SmileException.CheckSmileStatus("Can't delete outcome " + outcomeIndex + " of node " + GetNodeId(nodeHandle),
        DSL_network.changeOutcome(net, nodeHandle, outcomeIndex, -1, null));
    }
    // Deletes node.
    public unsafe void DeleteNode(int nodeHandle)
    {
      ValidateNodeHandle(nodeHandle);
      // Only the handle is checked here; the native call does the removal.
      Module.DSL_network_removeNodeFromMaps(net, nodeHandle);
    }
    public void DeleteNode(string nodeId)
    {
      DeleteNode(ValidateNodeId(nodeId));
    }
    // Deletes link.
    public void DeleteArc(string parentId, string childId)
    {
      DeleteArc(ValidateNodeId(parentId), ValidateNodeId(childId));
    }
    public unsafe void DeleteArc(int parentHandle, int childHandle)
    {
      ValidateNodeHandle(parentHandle);
      ValidateNodeHandle(childHandle);
      SmileException.CheckSmileStatus("No arc from " + GetNodeId(parentHandle) + " to " + GetNodeId(childHandle),
        DSL_network.arc(net, parentHandle, childHandle, false));
    }
    // Returns handles of the given node's parents.
    public unsafe int[] GetParents(int nodeHandle)
    {
      ValidateNodeHandle(nodeHandle);
      // Copies the native parent list into a managed array. The order of this array defines the
      // parent indices used by ValidateParentIndex, ValidateParentId and all the noisy-node parent
      // accessors.
      DSL_intArray *parents = Module.DSL_network_getParents(net, nodeHandle, 0);
      return Module.SWIG_arrayToInt32(parents);
    }
    public int[] GetParents(string nodeId)
    {
      return GetParents(ValidateNodeId(nodeId));
    }
    // Returns string IDs of the given node's parents.
    public unsafe string[] GetParentIds(int nodeHandle)
    {
      ValidateNodeHandle(nodeHandle);
      DSL_intArray* parents = Module.DSL_network_getParents(net, nodeHandle, 0);
      // Each parent handle becomes an ID through GetNodeId, in the same order as GetParents.
      return HandlesToIds(parents);
    }
    public string[] GetParentIds(string nodeId)
    {
      return GetParentIds(ValidateNodeId(nodeId));
    }
    // Returns handles of the given node's children.
    public unsafe int[] GetChildren(int nodeHandle)
    {
      ValidateNodeHandle(nodeHandle);
      // Same copy as GetParents, taken from the native child list.
      DSL_intArray* children = Module.DSL_network_getChildren(net, nodeHandle, 0);
      return Module.SWIG_arrayToInt32(children);
    }
    public int[] GetChildren(string nodeId)
    {
      return GetChildren(ValidateNodeId(nodeId));
    }
    // Returns string IDs of the given node's children.
    public unsafe string[] GetChildIds(int nodeHandle)
    {
      ValidateNodeHandle(nodeHandle);
      DSL_intArray* children = Module.DSL_network_getChildren(net, nodeHandle, 0);
      return HandlesToIds(children);
    }
    public string[] GetChildIds(string nodeId)
    {
      return GetChildIds(ValidateNodeId(nodeId));
    }
    // Returns the name of the node.
    public string GetNodeName(string nodeId)
    {
      return GetNodeName(ValidateNodeId(nodeId));
    }
    public unsafe string GetNodeName(int nodeHandle)
    {
      // Reads the name string from the node's info header and converts it to a managed string.
      return DSL_stringArray.str(ValidateNodeHandle(nodeHandle)->infoData.header.name);
    }
    // Returns the ID of the node.
    public unsafe string GetNodeId(int nodeHandle)
    {
      return DSL_stringArray.str(ValidateNodeHandle(nodeHandle)->infoData.header.id);
    }
    // Changes node ID.
    public void SetNodeId(string oldId, string newId)
    {
      SetNodeId(ValidateNodeId(oldId), newId);
    }
    public unsafe void SetNodeId(int nodeHandle, string newId)
    {
      // The ID is checked for uniqueness against the whole network before the write. Renaming a
      // node to its current ID is allowed, because the found handle then equals nodeHandle.
      int other = DSL_network.findNode(net, newId);
      if (0 <= other && other != nodeHandle)
        throw new SmileException("Node ID " + newId + " is already used");
      // The node is validated here, after the uniqueness check, and the new ID is written into its
      // info header.
      DSL_stringArray.str(&ValidateNodeHandle(nodeHandle)->infoData.header.id, newId);
    }
    // Changes node name.
    public void SetNodeName(string nodeId, string name)
    {
      SetNodeName(ValidateNodeId(nodeId), name);
    }
    public unsafe void SetNodeName(int nodeHandle, string name)
    {
      // No uniqueness check is made, so several nodes may share a name.
      DSL_stringArray.str(&ValidateNodeHandle(nodeHandle)->infoData.header.name, name);
    }
    // Returns a struct with all the user properties of the node.
    public UserProperty[] GetNodeUserProperties(string nodeId)
    {
      return GetNodeUserProperties(ValidateNodeId(nodeId));
    }
    public unsafe UserProperty[] GetNodeUserProperties(int handle)
    {
      DSL_node *node = ValidateNodeHandle(handle);
      // The node's info pointer is cast to DSL_nodeInfo to reach its embedded property block.
      DSL_userProperties *props = &((DSL_nodeInfo *)node->info)->props;
      return Module.SWIG_propsToArray(props);
    }
    // Sets all the user properties for the node.
    public void SetNodeUserProperties(string nodeId, UserProperty[] props)
    {
      SetNodeUserProperties(ValidateNodeId(nodeId), props);
    }
    public unsafe void SetNodeUserProperties(int handle, UserProperty[] props)
    {
      DSL_node* node = ValidateNodeHandle(handle);
      DSL_userProperties* nodeProps = &((DSL_nodeInfo*)node->info)->props;
      // Writes the managed array into the node's own property block; the network-level properties
      // are not touched.
      Module.SWIG_arrayToProps(props, nodeProps);
    }
    // Returns the node description.
    public string GetNodeDescription(string nodeId)
    {
      return GetNodeDescription(ValidateNodeId(nodeId));
    }
    public unsafe string GetNodeDescription(int nodeHandle)
    {
      return DSL_stringArray.str(ValidateNodeHandle(nodeHandle)->infoData.header.description);
    }
    // Sets the node description.
    public void SetNodeDescription(string nodeId, string description)
    {
      SetNodeDescription(ValidateNodeId(nodeId), description);
    }
    public unsafe void SetNodeDescription(int nodeHandle, string description)
    {
      DSL_stringArray.str(&ValidateNodeHandle(nodeHandle)->infoData.header.description, description);
    }
    // Returns the given node's documentation.
    public DocItemInfo[] GetNodeDocumentation(string nodeId)
    {
      return GetNodeDocumentation(ValidateNodeId(nodeId));
    }
    public unsafe DocItemInfo[] GetNodeDocumentation(int nodeHandle)
    {
      DSL_node* nodePtr = ValidateNodeHandle(nodeHandle);
      // Documentation lives in the `docs` string array of the node's info block and is converted
      // item by item.
      DSL_stringArray* documentation = &((DSL_nodeInfo*)nodePtr->info)->docs;
      return Module.SWIG_descArrayToSmile(documentation);
    }
    // Sets the node documentation.
    public void SetNodeDocumentation(string nodeId, DocItemInfo[] documentation)
    {
      SetNodeDocumentation(ValidateNodeId(nodeId), documentation);
    }
    public unsafe void SetNodeDocumentation(int nodeHandle, DocItemInfo[] documentation)
    {
      DSL_node* nodePtr = ValidateNodeHandle(nodeHandle);
      DSL_stringArray* nodeDocs = &((DSL_nodeInfo*)nodePtr->info)->docs;
      // Converts the managed documentation entries back into the node's `docs` string array.
      Module.SWIG_smileDocsToDesc(documentation, nodeDocs);
    }
    // Returns node definition.
    public double[] GetNodeDefinition(string nodeId)
    {
      return GetNodeDefinition(ValidateNodeId(nodeId));
    }
    public unsafe double[] GetNodeDefinition(int nodeHandle)
    {
      DSL_node* node = ValidateNodeHandle(nodeHandle);
      // List-type nodes are rejected here, so SetNodeDefinition, which reads the current
      // definition first, also rejects them.
      if ((int)NodeType.List == node->type)
        throw new SmileException("Decision node " + GetNodeId(nodeHandle) + " has no definition");
      // A null third argument makes `definition` read and return the node's numbers;
      // SetNodeDefinition passes an array to write them.
      return DSL_network.definition(net, node, null);
    }
    // Sets node definition.
    public void SetNodeDefinition(string nodeId, double[] definition)
    {
      SetNodeDefinition(ValidateNodeId(nodeId), definition);
    }
    public unsafe void SetNodeDefinition(int nodeHandle, double[] definition)
    {
      // The expected length is the length of the current definition. For example, if it holds 4
      // numbers, an array of 6 is rejected before anything is written.
      int size = GetNodeDefinition(nodeHandle).Length;
      if (definition.Length != size)
        throw new SmileException("Definition of node " + GetNodeId(nodeHandle) + " must have " + size + " numbers, not " + definition.Length);
      // Written only after the length check passes. The node is looked up again because the first
      // lookup happened inside GetNodeDefinition.
      DSL_network.definition(net, ValidateNodeHandle(nodeHandle), definition);
    }
    // Returns the strengths of the interactions between the noisy node and the given parent node.
    public int[] GetNoisyParentStrengths(string nodeId, string parentId)
    {
      return GetNoisyParentStrengths(ValidateNodeId(nodeId), parentId);
    }
    public int[] GetNoisyParentStrengths(int nodeHandle, string parentId)
    {
      return GetNoisyParentStrengths(nodeHandle, ValidateParentId(nodeHandle, parentId));
    }
    public int[] GetNoisyParentStrengths(string nodeId, int parentIndex)
    {
      return GetNoisyParentStrengths(ValidateNodeId(nodeId), parentIndex);
    }
    public int[] GetNoisyParentStrengths(int nodeHandle, int parentIndex)
    {
      int offset;
      // The full strengths array covers every parent's outcomes back to back. For parents with 2,
      // 3 and 4 outcomes and parentIndex 2, the offset is 2+3=5.
      int[] strengths = GetNoisyMaxStrengths(nodeHandle, parentIndex, out offset);
      // Takes as many entries as the chosen parent has outcomes. In the example above that is
      // entries 5 to 8 of the full array.
      return strengths.Skip(offset).Take(GetOutcomeCount(ValidateParentIndex(nodeHandle, parentIndex))).ToArray();
    }
    // Sets the strengths of the interactions between the noisy node and the given parent node.
    public void SetNoisyParentStrengths(string nodeId, string parentId, int[] strengths)
    {
      SetNoisyParentStrengths(ValidateNodeId(nodeId), parentId, strengths);
    }
    public void SetNoisyParentStrengths(int nodeHandle, string parentId, int[] strengths)
    {
      SetNoisyParentStrengths(nodeHandle, ValidateParentId(nodeHandle, parentId), strengths);
    }
    public void SetNoisyParentStrengths(string nodeId, int parentIndex, int[] strengths)
    {
      SetNoisyParentStrengths(ValidateNodeId(nodeId), parentIndex, strengths);
    }
    // The strengths must be a permutation of the parent's outcome indices.
    public unsafe void SetNoisyParentStrengths(int nodeHandle, int parentIndex, int[] strengths)
    {
      int offset;
      int[] all = GetNoisyMaxStrengths(nodeHandle, parentIndex, out offset);
      int parent = ValidateParentIndex(nodeHandle, parentIndex);
      // The strengths must be a permutation of 0..n-1, where n is the parent's outcome count. For
      // 3 outcomes, [2,0,1] sorts to [0,1,2] and passes, while [0,0,1] or [0,1] fail. A null array
      // throws from OrderBy.
      if (!strengths.OrderBy(s => s).SequenceEqual(Enumerable.Range(0, GetOutcomeCount(parent))))
        throw new SmileException("Strengths of parent " + GetNodeId(parent) + " of node " + GetNodeId(nodeHandle) + " must order its outcomes");
      // The definition is saved before the strengths change, so the numbers in effect now can be
      // written back afterwards.
      double[] definition = GetNodeDefinition(nodeHandle);
      // The permutation check guarantees the length equals the parent's outcome count, so the copy
      // fills exactly this parent's slice of the full array.
      strengths.CopyTo(all, offset);
      // Replaces the whole native strengths array with the patched copy; other parents' slices are
      // unchanged.
      DSL_intArray.set(&ValidateNodeHandle(nodeHandle)->def.strengths, all);
      // Writes the saved numbers back through the same call SetNodeDefinition uses, after the new
      // strengths are in place.
      DSL_network.definition(net, ValidateNodeHandle(nodeHandle), definition);
    }
    // Returns noisy-adder function.
    public NoisyAdderFunction GetNoisyAdderFunction(string nodeId)
    {
      return GetNoisyAdderFunction(ValidateNodeId(nodeId));
    }
    public unsafe NoisyAdderFunction GetNoisyAdderFunction(int nodeHandle)
    {
      // GetNoisyAdderDef throws unless the node's type is NoisyAdder; the stored integer is cast
      // to the enum.
      return (NoisyAdderFunction)GetNoisyAdderDef(nodeHandle)->function;
    }
    // Sets noisy-adder function.
    public void SetNoisyAdderFunction(string nodeId, NoisyAdderFunction function)
    {
      SetNoisyAdderFunction(ValidateNodeId(nodeId), function);
    }
    public unsafe void SetNoisyAdderFunction(int nodeHandle, NoisyAdderFunction function)
    {
      // The function is written straight into the native definition. The network is then
      // invalidated rather than the node being rebuilt.
      GetNoisyAdderDef(nodeHandle)->function = (int)function;
      DSL_network.invalidate(net);
    }
    // Returns the distinguished outcomes of the noisy node.
    public int GetNoisyDistinguishedOutcome(string nodeId)
    {
      return GetNoisyDistinguishedOutcome(ValidateNodeId(nodeId));
    }
    public unsafe int GetNoisyDistinguishedOutcome(int nodeHandle)
    {
      // Returns the stored index as is. The noisy-adder type check is the only validation.
      return GetNoisyAdderDef(nodeHandle)->distinguished;
    }
    public string GetNoisyDistinguishedOutcomeId(string nodeId)
    {
      return GetNoisyDistinguishedOutcomeId(ValidateNodeId(nodeId));
    }
    public string GetNoisyDistinguishedOutcomeId(int nodeHandle)
    {
      // Converts the stored index to an ID; GetOutcomeId throws if the stored index is outside the
      // node's outcomes.
      return GetOutcomeId(nodeHandle, GetNoisyDistinguishedOutcome(nodeHandle));
    }
    // Sets the distinguished outcomes of the noisy node.
    public void SetNoisyDistinguishedOutcome(string nodeId, string outcomeId)
    {
      SetNoisyDistinguishedOutcome(ValidateNodeId(nodeId), outcomeId);
    }
    public void SetNoisyDistinguishedOutcome(string nodeId, int outcomeIndex)
    {
      SetNoisyDistinguishedOutcome(ValidateNodeId(nodeId), outcomeIndex);
    }
    public void SetNoisyDistinguishedOutcome(int nodeHandle, string outcomeId)
    {
      SetNoisyDistinguishedOutcome(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId));
    }
    public unsafe void SetNoisyDistinguishedOutcome(int nodeHandle, int outcomeIndex)
    {
      // The noisy-adder type check runs before the index check, so a node of the wrong type is
      // reported first.
      DSL_nodeDefinition* def = GetNoisyAdderDef(nodeHandle);
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      // The index is written before `follow` runs, so that call sees the new value, together with
      // the node's current parent handles.
      def->distinguished = outcomeIndex;
      DSL_network.follow(net, ValidateNodeHandle(nodeHandle), GetParents(nodeHandle), -1, 0, 0);
    }
    // Returns the distinguished outcome of parent nodes.
    public int GetNoisyParentDistinguishedOutcome(string nodeId, int parentIndex)
    {
      return GetNoisyParentDistinguishedOutcome(ValidateNodeId(nodeId), parentIndex);
    }
    public int GetNoisyParentDistinguishedOutcome(string nodeId, string parentId)
    {
      return GetNoisyParentDistinguishedOutcome(ValidateNodeId(nodeId), parentId);
    }
    public int GetNoisyParentDistinguishedOutcome(int nodeHandle, string parentId)
    {
      return GetNoisyParentDistinguishedOutcome(nodeHandle, ValidateParentId(nodeHandle, parentId));
    }
    public unsafe int GetNoisyParentDistinguishedOutcome(int nodeHandle, int parentIndex)
    {
      DSL_nodeDefinition* def = GetNoisyAdderDef(nodeHandle);
      ValidateParentIndex(nodeHandle, parentIndex);
      // The whole native array is copied, then indexed at parentIndex. That index has already been
      // checked against the parent count from GetParents.
      return DSL_intArray.toEA(&def->parentDist)[parentIndex];
    }
    public string GetNoisyParentDistinguishedOutcomeId(string nodeId, int parentIndex)
    {
      return GetNoisyParentDistinguishedOutcomeId(ValidateNodeId(nodeId), parentIndex);
    }
    public string GetNoisyParentDistinguishedOutcomeId(string nodeId, string parentId)
    {
      return GetNoisyParentDistinguishedOutcomeId(ValidateNodeId(nodeId), parentId);
    }
    public string GetNoisyParentDistinguishedOutcomeId(int nodeHandle, string parentId)
    {
      return GetNoisyParentDistinguishedOutcomeId(nodeHandle, ValidateParentId(nodeHandle, parentId));
    }
    public string GetNoisyParentDistinguishedOutcomeId(int nodeHandle, int parentIndex)
    {
      // The parent's handle comes from the parent index, and the stored outcome index is turned
      // into that parent's outcome ID, not the child's.
      return GetOutcomeId(ValidateParentIndex(nodeHandle, parentIndex), GetNoisyParentDistinguishedOutcome(nodeHandle, parentIndex));
    }
    // Sets distinguished outcomes of parent nodes.
    public void SetNoisyParentDistinguishedOutcome(string nodeId, string parentId, string parentOutcomeId)
    {
      SetNoisyParentDistinguishedOutcome(ValidateNodeId(nodeId), parentId, parentOutcomeId);
    }
    public void SetNoisyParentDistinguishedOutcome(string nodeId, int parentIndex, string parentOutcomeId)
    {
      SetNoisyParentDistinguishedOutcome(ValidateNodeId(nodeId), parentIndex, parentOutcomeId);
    }
    public void SetNoisyParentDistinguishedOutcome(int nodeHandle, string parentId, string parentOutcomeId)
    {
      SetNoisyParentDistinguishedOutcome(nodeHandle, ValidateParentId(nodeHandle, parentId), parentOutcomeId);
    }
    public void SetNoisyParentDistinguishedOutcome(string nodeId, string parentId, int parentOutcomeIndex)
    {
      SetNoisyParentDistinguishedOutcome(ValidateNodeId(nodeId), parentId, parentOutcomeIndex);
    }
    public void SetNoisyParentDistinguishedOutcome(int nodeHandle, int parentIndex, string parentOutcomeId)
    {
      // The outcome ID is looked up among the parent's outcomes, found through the parent index,
      // not among the node's own outcomes.
      SetNoisyParentDistinguishedOutcome(nodeHandle, parentIndex,
      ValidateOutcomeId(ValidateParentIndex(nodeHandle, parentIndex), parentOutcomeId));
    }
    public void SetNoisyParentDistinguishedOutcome(int nodeHandle, string parentId, int parentOutcomeIndex)
    {
      SetNoisyParentDistinguishedOutcome(nodeHandle, ValidateParentId(nodeHandle, parentId), parentOutcomeIndex);
    }
    public void SetNoisyParentDistinguishedOutcome(string nodeId, int parentIndex, int parentOutcomeIndex)
    {
      SetNoisyParentDistinguishedOutcome(ValidateNodeId(nodeId), parentIndex, parentOutcomeIndex);
    }
    public unsafe void SetNoisyParentDistinguishedOutcome(int nodeHandle, int parentIndex, int parentOutcomeIndex)
    {
      DSL_nodeDefinition* def = GetNoisyAdderDef(nodeHandle);
      // The outcome index is checked against the parent's outcome count. For a parent with 3
      // outcomes, index 3 is rejected.
      ValidateOutcomeIndex(ValidateParentIndex(nodeHandle, parentIndex), parentOutcomeIndex);
      ((int*)def->parentDist.items)[parentIndex] = parentOutcomeIndex;
      DSL_network.follow(net, ValidateNodeHandle(nodeHandle), GetParents(nodeHandle), -1, 0, 0);
    }
    // Returns the weight of a parent node.
    public double GetNoisyParentWeight(string nodeId, string parentId)
    {
      return GetNoisyParentWeight(ValidateNodeId(nodeId), parentId);
    }
    public double GetNoisyParentWeight(int nodeHandle, string parentId)
    {
      return GetNoisyParentWeight(nodeHandle, ValidateParentId(nodeHandle, parentId));
    }
    public double GetNoisyParentWeight(string nodeId, int parentIndex)
    {
      return GetNoisyParentWeight(ValidateNodeId(nodeId), parentIndex);
    }
    public unsafe double GetNoisyParentWeight(int nodeHandle, int parentIndex)
    {
      DSL_nodeDefinition* def = GetNoisyAdderDef(nodeHandle);
      ValidateParentIndex(nodeHandle, parentIndex);
      // Reads the whole weights array and returns the entry at the checked parent index.
      return DSL_doubleArray.toEA(&def->weights)[parentIndex];
    }
    // Sets the weight of a parent node.
    public void SetNoisyParentWeight(string nodeId, string parentId, double weight)
    {
      SetNoisyParentWeight(ValidateNodeId(nodeId), parentId, weight);
    }
    public void SetNoisyParentWeight(int nodeHandle, string parentId, double weight)
    {
      SetNoisyParentWeight(nodeHandle, ValidateParentId(nodeHandle, parentId), weight);
    }
    public void SetNoisyParentWeight(string nodeId, int parentIndex, double weight)
    {
      SetNoisyParentWeight(ValidateNodeId(nodeId), parentIndex, weight);
    }
    public unsafe void SetNoisyParentWeight(int nodeHandle, int parentIndex, double weight)
    {
      DSL_nodeDefinition* def = GetNoisyAdderDef(nodeHandle);
      // The weight value itself is not range-checked; only the parent index is.
      ValidateParentIndex(nodeHandle, parentIndex);
      ((double*)def->weights.items)[parentIndex] = weight;
      // Unlike the distinguished-outcome setters, weight changes only invalidate the network
      // instead of calling `follow`.
      DSL_network.invalidate(net);
    }
    // Returns whether the node value is valid.
    public bool IsValueValid(string nodeId)
    {
      return IsValueValid(ValidateNodeId(nodeId));
    }
    public unsafe bool IsValueValid(int nodeHandle)
    {
      // Any nonzero native `valid` flag counts as valid.
      return 0 != ValidateNodeHandle(nodeHandle)->valueData.valid;
    }
    // Returns the handles to nodes indexing node value.
    public int[] GetValueIndexingParents(string nodeId)
    {
      return GetValueIndexingParents(ValidateNodeId(nodeId));
    }
    public unsafe int[] GetValueIndexingParents(int nodeHandle)
    {
      DSL_node* node = ValidateNodeHandle(nodeHandle);
      // The node's value pointer is cast to DSL_nodeValue to reach its `indexing` handle list,
      // which is copied to a managed array.
      DSL_nodeValue* nodeValue = (DSL_nodeValue*)node->value;
      DSL_intArray* parents = &nodeValue->indexing;
      return Module.SWIG_arrayToInt32(parents);
    }
    // Returns the IDs of nodes indexing node value.
    public string[] GetValueIndexingParentIds(string nodeId)
    {
      return GetValueIndexingParentIds(ValidateNodeId(nodeId));
    }
    public unsafe string[] GetValueIndexingParentIds(int nodeHandle)
    {
      DSL_node* nodePtr = ValidateNodeHandle(nodeHandle);
      DSL_nodeValue* nodeValue = (DSL_nodeValue*)nodePtr->value;
      DSL_intArray* parentHandles = &nodeValue->indexing;
      return HandlesToIds(parentHandles);
    }
    // Returns the node value.
    public double[] GetNodeValue(string nodeId)
    {
      return GetNodeValue(ValidateNodeId(nodeId));
    }
    public unsafe double[] GetNodeValue(int nodeHandle)
    {
      // Throws when the valid flag is zero. Callers can test IsValueValid first to avoid the
      // exception.
      if (!IsValueValid(nodeHandle))
        throw new SmileException("Value of node " + GetNodeId(nodeHandle) + " is not valid");
      // Copies the native values into a new managed array, so later updates do not change arrays
      // already returned.
      return DSL_doubleArray.toEA(&ValidateNodeHandle(nodeHandle)->valueData.values);
    }

    public unsafe void ClearAllTargets()
    {
      Module.DSL_network_clearAllTargets(net);
    }
    // Marks the given node as (non)target.
    public void SetTarget(string nodeId, bool target)
    {
      SetTarget(ValidateNodeId(nodeId), target);
    }
    public unsafe void SetTarget(int nodeHandle, bool target)
    {
      // The target flag is written directly into the node, and then the network is invalidated.
      ValidateNodeHandle(nodeHandle)->target = target ? 1 : 0;
      DSL_network.invalidate(net);
    }
    public bool IsTarget(string nodeId)
    {
      return IsTarget(ValidateNodeId(nodeId));
    }
    // Return whether the given node is marked as target.
    public unsafe bool IsTarget(int nodeHandle)
    {
      ValidateNodeHandle(nodeHandle);
      // Reads the target state through a native call rather than the `target` field that SetTarget
      // writes.
      return 0 != Module.DSL_network_isTarget(net, nodeHandle);
    }
    public unsafe void ClearAllEvidence()
    {
      Module.DSL_network_clearAllEvidence(net);
    }
    public void ClearEvidence(string nodeId)
    {
      ClearEvidence(ValidateNodeId(nodeId));
    }
    public unsafe void ClearEvidence(int nodeHandle)
    {
      ValidateNodeHandle(nodeHandle);
      // Outcome 0 with mode 0 clears the evidence. ClearControlledValue uses the same call.
      DSL_network.setEvidence(net, nodeHandle, 0, 0);
    }
    public bool IsEvidence(string nodeId)
    {
      return IsEvidence(ValidateNodeId(nodeId));
    }
    public unsafe bool IsEvidence(int nodeHandle)
    {
      // Bit 1 of the value flags marks evidence; other bits are ignored here.
      return 0 != (ValidateNodeHandle(nodeHandle)->valueData.flags & 1);
    }
    public void SetEvidence(string nodeId, string outcomeId)
    {
      SetEvidence(ValidateNodeId(nodeId), outcomeId);
    }
    public void SetEvidence(int nodeHandle, string outcomeId)
    {
      SetEvidence(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId));
    }
    public void SetEvidence(string nodeId, int outcomeIndex)
    {
      SetEvidence(ValidateNodeId(nodeId), outcomeIndex);
    }
    // Observes a chance node, or makes a decision.
    public unsafe void SetEvidence(int nodeHandle, int outcomeIndex)
    {
      // Utility nodes are rejected before the outcome index is checked.
      if (DSL_node.isUtility(ValidateNodeHandle(nodeHandle)))
        throw new SmileException("Utility node " + GetNodeId(nodeHandle) + " takes no evidence");
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      // Mode 1 marks ordinary evidence. ControlValue uses mode 9 with the same call.
      DSL_network.setEvidence(net, nodeHandle, outcomeIndex, 1);
    }
    // Returns the observed outcome index.
    public int GetEvidence(string nodeId)
    {
      return GetEvidence(ValidateNodeId(nodeId));
    }
    public unsafe int GetEvidence(int nodeHandle)
    {
      // Throws rather than returning a sentinel when bit 1 of the flags is clear.
      if (!IsEvidence(nodeHandle))
        throw new SmileException("Node " + GetNodeId(nodeHandle) + " has no evidence");
      return ValidateNodeHandle(nodeHandle)->valueData.evidence;
    }
    public string GetEvidenceId(int nodeHandle)
    {
      return GetOutcomeId(nodeHandle, GetEvidence(nodeHandle));
    }
    public string GetEvidenceId(string nodeId)
    {
      // Resolves the node ID twice: once in GetEvidence and once in GetOutcomeId.
      return GetOutcomeId(nodeId, GetEvidence(nodeId));
    }
    public void ControlValue(string nodeId, string outcomeId)
    {
      ControlValue(ValidateNodeId(nodeId), outcomeId);
    }
    public void ControlValue(int nodeHandle, string outcomeId)
    {
      ControlValue(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId));
    }
    public void ControlValue(string nodeId, int outcomeIndex)
    {
      ControlValue(ValidateNodeId(nodeId), outcomeIndex);
    }
    // Sets a chance node to the outcome, cutting it from its parents.
    public unsafe void ControlValue(int nodeHandle, int outcomeIndex)
    {
      // IsControllable also throws for non-chance nodes, through ValidateBeliefVector.
      if (!IsControllable(nodeHandle))
        throw new SmileException("Node " + GetNodeId(nodeHandle) + " is observed and can't be controlled");
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      // Mode 9 distinguishes a controlled value from plain evidence, which SetEvidence sets with
      // mode 1.
      DSL_network.setEvidence(net, nodeHandle, outcomeIndex, 9);
    }
    // Returns index of outcome considered true.
    public int GetControlledValue(string nodeId)
    {
      return GetControlledValue(ValidateNodeId(nodeId));
    }
    public unsafe int GetControlledValue(int nodeHandle)
    {
      if (!IsControlled(nodeHandle))
        throw new SmileException("Node " + GetNodeId(nodeHandle) + " is not controlled");
      // Reads `evidence` through the chance-node check, so non-chance nodes throw instead of
      // returning a value.
      return ValidateBeliefVector(nodeHandle)->evidence;
    }
    public string GetControlledValueId(int nodeHandle)
    {
      return GetOutcomeId(nodeHandle, GetControlledValue(nodeHandle));
    }
    public string GetControlledValueId(string nodeId)
    {
      return GetOutcomeId(nodeId, GetControlledValue(nodeId));
    }
    // Checks if user has set outcome considered to be true.
    public unsafe bool IsControlled(int nodeHandle)
    {
      int flags = ValidateBeliefVector(nodeHandle)->flags;
      // Bit 8 must be set, together with bit 1 or bit 4. For example, flags 9 (8|1) or 12 (8|4)
      // count as controlled, while 8 alone or 1 alone do not.
      return 0 != (flags & 8) && (0 != (flags & 1) || 0 != (flags & 4));
    }
    public bool IsControlled(string nodeId)
    {
      return IsControlled(ValidateNodeId(nodeId));
    }
    public unsafe bool IsControllable(int nodeHandle)
    {
      // The native check receives the node's value block; non-chance nodes throw first.
      return Module.SWIG_IsControllable(ValidateBeliefVector(nodeHandle));
    }
    public bool IsControllable(string nodeId)
    {
      return IsControllable(ValidateNodeId(nodeId));
    }
    public void ClearControlledValue(string nodeId)
    {
      ClearControlledValue(ValidateNodeId(nodeId));
    }
    public unsafe void ClearControlledValue(int nodeHandle)
    {
      // Clears only when the node is controlled, so plain evidence on an uncontrolled node is left
      // in place.
      if (IsControlled(nodeHandle))
        DSL_network.setEvidence(net, nodeHandle, 0, 0);
    }
    // Returns the ID of an outcome.
    public string GetOutcomeId(string nodeId, int outcomeIndex)
    {
      return GetOutcomeId(ValidateNodeId(nodeId), outcomeIndex);
    }
    public string GetOutcomeId(int nodeHandle, int outcomeIndex)
    {
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      // The index is checked first, then the full ID array is copied and indexed.
      return GetOutcomeIds(nodeHandle)[outcomeIndex];
    }
    // Sets the ID of an outcomes
    public void SetOutcomeId(string nodeId, int outcomeIndex, string id)
    {
      SetOutcomeId(ValidateNodeId(nodeId), outcomeIndex, id);
    }
    public unsafe void SetOutcomeId(int nodeHandle, int outcomeIndex, string id)
    {
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      string[] ids = GetOutcomeIds(nodeHandle);
      // An ID already used by another outcome is rejected. Setting an outcome to its own current
      // ID passes, because the existing entry equals `id`.
      if (Array.IndexOf(ids, id) >= 0 && ids[outcomeIndex] != id)
        throw new SmileException("Outcome ID " + id + " is already used in node " + GetNodeId(nodeHandle));
      ids[outcomeIndex] = id;
      // The whole ID array is written back, not just the one entry.
      DSL_stringArray.set(&ValidateNodeHandle(nodeHandle)->outcomes, ids);
    }
    // Returns the IDs of outcomes of the given discrete node.
    public string[] GetOutcomeIds(string nodeId)
    {
      return GetOutcomeIds(ValidateNodeId(nodeId));
    }
    public unsafe string[] GetOutcomeIds(int nodeHandle)
    {
      // Copies the node's outcome IDs into a new managed array each call.
      return DSL_stringArray.toEA(&ValidateNodeHandle(nodeHandle)->outcomes);
    }
    // Returns the number of outcomes of the given discrete node.
    public int GetOutcomeCount(string nodeId)
    {
      return GetOutcomeCount(ValidateNodeId(nodeId));
    }
    public unsafe int GetOutcomeCount(int nodeHandle)
    {
      // The count comes from the native node; ValidateOutcomeIndex uses it as the upper bound.
      return DSL_node.count(ValidateNodeHandle(nodeHandle));
    }
    public Rectangle GetNodePosition(string nodeId)
    {
      return GetNodePosition(ValidateNodeId(nodeId));
    }
    public unsafe Rectangle GetNodePosition(int nodeHandle)
    {
      DSL_node *node = ValidateNodeHandle(nodeHandle);
      // The ints at indexes 2 and 3 hold a centre point and those at 4 and 5 the size, as
      // SetNodePosition writes them.
      int *rect = (int *)(node->info + 36);
      int width = rect[4], height = rect[5];
      // Converts the centre back to the top-left corner. With centre 35 and width 50, X = 35 - 25
      // = 10.
      return new Rectangle(rect[2] - width / 2, rect[3] - height / 2, width, height);
    }
    public unsafe void SetNodePosition(sbyte *nodeId, Rectangle rect)
    {
      // Copies the native null-terminated ID into a managed string before resolving it.
      SetNodePosition(ValidateNodeId(new string(nodeId)),
        rect.X, rect.Y, rect.Width, rect.Height);
    }
    public void SetNodePosition(int nodeHandle, Rectangle rect)
    {
      SetNodePosition(nodeHandle, 
        rect.X, rect.Y, rect.Width, rect.Height);
    }
    public void SetNodePosition(string nodeId, int x, int y, int width, int height)
    {
      SetNodePosition(ValidateNodeId(nodeId), x, y, width, height);
    }
    public unsafe void SetNodePosition(int nodeHandle, int x, int y, int width, int height)
    {
      DSL_node* nodePtr = ValidateNodeHandle(nodeHandle);
      int* rect = (int *)(nodePtr->info + 36);
      rect[4] = width;
      rect[5] = height;
      // Stores the centre using integer division. For x=10 and width 51, 51/2 = 25 gives centre
      // 35, and reading back gives 35 - 25 = 10, so the corner round-trips.
      rect[2] = x + width / 2;
      rect[3] = y + height / 2;
    }
    public Color GetNodeBgColor(string nodeId)
    {
      return GetNodeBgColor(ValidateNodeId(nodeId));
    }
    public unsafe Color GetNodeBgColor(int nodeHandle)
    {
      // The colour offsets passed here are added to the base that _NodeScrInfoRef applies. The
      // same offsets appear in the setters, so reads and writes stay paired.
      return _GetScrInfoColor(nodeHandle, 12 + 20);
    }
    public Color GetNodeTextColor(string nodeId)
    {
      return GetNodeTextColor(ValidateNodeId(nodeId));
    }
    public unsafe Color GetNodeTextColor(int nodeHandle)
    {
      return _GetScrInfoColor(nodeHandle, 24 + 20);
    }
    public Color GetNodeBorderColor(string nodeId)
    {
      return GetNodeBorderColor(ValidateNodeId(nodeId));
    }
    public unsafe Color GetNodeBorderColor(int nodeHandle)
    {
      return _GetScrInfoColor(nodeHandle, 32 + 20);
    }
    public int GetNodeBorderWidth(string nodeId)
    {
      return GetNodeBorderWidth(ValidateNodeId(nodeId));
    }
    public unsafe int GetNodeBorderWidth(int nodeHandle)
    {
      // Reads the border width as a raw int at the same offset SetNodeBorderWidth writes.
      return *_NodeScrInfoRef(nodeHandle, 48);
    }
    public void SetNodeBgColor(string nodeId, Color color)
    {
      SetNodeBgColor(ValidateNodeId(nodeId), color);
    }
    public unsafe void SetNodeBgColor(int nodeHandle, Color color)
    {
      _SetScrInfoColor(nodeHandle, 12 + 20, color);
    }
    public void SetNodeTextColor(string nodeId, Color color)
    {	
      SetNodeTextColor(ValidateNodeId(nodeId), color);
    }
    public unsafe void SetNodeTextColor(int nodeHandle, Color color)
    {
      _SetScrInfoColor(nodeHandle, 24 + 20, color);
    }
    public void SetNodeBorderColor(string nodeId, Color color)
    {
      SetNodeBorderColor(ValidateNodeId(nodeId), color);
    }
    public unsafe void SetNodeBorderColor(int nodeHandle, Color color)
    {
      _SetScrInfoColor(nodeHandle, 32 + 20, color);
    }
    public void SetNodeBorderWidth(string nodeId, int width)
    {
      SetNodeBorderWidth(ValidateNodeId(nodeId), width);
    }
    public unsafe void SetNodeBorderWidth(int nodeHandle, int width)
    {
      *_NodeScrInfoRef(nodeHandle, 48) = width;
    }
    public NodeDiagType GetNodeDiagType(string nodeId)
    {
      return GetNodeDiagType(ValidateNodeId(nodeId));
    }
    public unsafe NodeDiagType GetNodeDiagType(int nodeHandle)
    {
      // The stored integer is cast to NodeDiagType without a range check.
      return (NodeDiagType)GetExtraDef(nodeHandle)->diagType;
    }
    public void SetNodeDiagType(string nodeId, NodeDiagType diagType)
    {
      SetNodeDiagType(ValidateNodeId(nodeId), diagType);
    }
    public unsafe void SetNodeDiagType(int nodeHandle, NodeDiagType diagType)
    {
      GetExtraDef(nodeHandle)->diagType = (int)diagType;
    }
    public string GetNodeQuestion(string nodeId)
    {
      return GetNodeQuestion(ValidateNodeId(nodeId));
    }
    public unsafe string GetNodeQuestion(int nodeHandle)
    {
      // The question is stored as a string in the node's extra definition.
      return DSL_stringArray.str(GetExtraDef(nodeHandle)->question);
    }
    public void SetNodeQuestion(string nodeId, string question)
    {
      SetNodeQuestion(ValidateNodeId(nodeId), question);
    }
    public unsafe void SetNodeQuestion(int nodeHandle, string question)
    {
      DSL_stringArray.str(&GetExtraDef(nodeHandle)->question, question);
    }
    public DocItemInfo[] GetOutcomeDocumentation(int nodeHandle, string outcomeId)
    {
      return GetOutcomeDocumentation(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId));
    }
    public DocItemInfo[] GetOutcomeDocumentation(string nodeId, string outcomeId)
    {
      return GetOutcomeDocumentation(ValidateNodeId(nodeId), outcomeId);
    }
    public DocItemInfo[] GetOutcomeDocumentation(string nodeId, int outcomeIndex)
    {
      return GetOutcomeDocumentation(ValidateNodeId(nodeId), outcomeIndex);
    }
    public unsafe DocItemInfo[] GetOutcomeDocumentation(int nodeHandle, int outcomeIndex)
    {
      DSL_extraDefinition* def = GetExtraDef(nodeHandle);
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      // The extra definition is fetched first, so an unknown handle is reported before a bad
      // outcome index. The native description list for that outcome is then converted.
      return Module.SWIG_descArrayToSmile(Module.DSL_extraDefinition_getOutcomeDesc(def, outcomeIndex));
    }
    public void SetOutcomeDocumentation(string nodeId, int outcomeIndex, DocItemInfo[] documentation)
    {
      SetOutcomeDocumentation(ValidateNodeId(nodeId), outcomeIndex, documentation);
    }
    public void SetOutcomeDocumentation(string nodeId, string outcomeId, DocItemInfo[] documentation)
    {
      SetOutcomeDocumentation(ValidateNodeId(nodeId), outcomeId, documentation);
    }
    public void SetOutcomeDocumentation(int nodeHandle, string outcomeId, DocItemInfo[] documentation)
    {
      SetOutcomeDocumentation(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId), documentation);
    }
    public unsafe void SetOutcomeDocumentation(int nodeHandle, int outcomeIndex, DocItemInfo[] documentation)
    {
      DSL_extraDefinition* def = GetExtraDef(nodeHandle);
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      // Writes into the same per-outcome description list that GetOutcomeDocumentation reads.
      Module.SWIG_smileDocsToDesc(documentation, Module.DSL_extraDefinition_getOutcomeDesc(def, outcomeIndex));
    }
    public string GetOutcomeFix(string nodeId, string outcomeId)
    {
      return GetOutcomeFix(ValidateNodeId(nodeId), outcomeId);
    }
    public string GetOutcomeFix(int nodeHandle, string outcomeId)
    {
      return GetOutcomeFix(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId));
    }
    public string GetOutcomeFix(string nodeId, int outcomeIndex)
    {
      return GetOutcomeFix(ValidateNodeId(nodeId), outcomeIndex);
    }
    public unsafe string GetOutcomeFix(int nodeHandle, int outcomeIndex)
    {
      DSL_extraDefinition* def = GetExtraDef(nodeHandle);
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
     // Copies the native text into a new managed string.
     return new string(Module.DSL_extraDefinition_getOutcomeFix(def, outcomeIndex));
    }
    public void SetOutcomeFix(string nodeId, string outcomeId, string treatment)
    {
      SetOutcomeFix(ValidateNodeId(nodeId), outcomeId, treatment);
    }
    public void SetOutcomeFix(int nodeHandle, string outcomeId, string treatment)
    {
      SetOutcomeFix(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId), treatment);
    }
    public void SetOutcomeFix(string nodeId, int outcomeIndex, string treatment)
    {
      SetOutcomeFix(ValidateNodeId(nodeId), outcomeIndex, treatment);
    }
    public unsafe void SetOutcomeFix(int nodeHandle, int outcomeIndex, string treatment)
    {
      // SetOutcomeText checks the outcome index before writing into the node's `fixes` array.
      SetOutcomeText(&GetExtraDef(nodeHandle)->fixes, nodeHandle, outcomeIndex, treatment);
    }
    public string GetOutcomeDescription(string nodeId, string outcomeId)
    {
      return GetOutcomeDescription(ValidateNodeId(nodeId), outcomeId);
    }
    public string GetOutcomeDescription(int nodeHandle, string outcomeId)
    {
      return GetOutcomeDescription(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId));
    }
    public string GetOutcomeDescription(string nodeId, int outcomeIndex)
    {
      return GetOutcomeDescription(ValidateNodeId(nodeId), outcomeIndex);
    }
    public unsafe string GetOutcomeDescription(int nodeHandle, int outcomeIndex)
    {
      DSL_extraDefinition* def = GetExtraDef(nodeHandle);
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      return new string(Module.DSL_extraDefinition_getDescription(def, outcomeIndex));
    }
    public void SetOutcomeDescription(string nodeId, string outcomeId, string description)
    {
      SetOutcomeDescription(ValidateNodeId(nodeId), outcomeId, description);
    }
    public void SetOutcomeDescription(int nodeHandle, string outcomeId, string description)
    {
      SetOutcomeDescription(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId), description);
    }
    public void SetOutcomeDescription(string nodeId, int outcomeIndex, string description)
    {
      SetOutcomeDescription(ValidateNodeId(nodeId), outcomeIndex, description);
    }
    public unsafe void SetOutcomeDescription(int nodeHandle, int outcomeIndex, string description)
    {
      // Goes through the same helper as SetOutcomeFix, writing into the `descriptions` array.
      SetOutcomeText(&GetExtraDef(nodeHandle)->descriptions, nodeHandle, outcomeIndex, description);
    }
    public string GetOutcomeLabel(string nodeId, string outcomeId)
    {
      return GetOutcomeLabel(ValidateNodeId(nodeId), outcomeId);
    }
    public string GetOutcomeLabel(int nodeHandle, string outcomeId)
    {
      return GetOutcomeLabel(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId));
    }
    public string GetOutcomeLabel(string nodeId, int outcomeIndex)
    {
      return GetOutcomeLabel(ValidateNodeId(nodeId), outcomeIndex);
    }
    public unsafe string GetOutcomeLabel(int nodeHandle, int outcomeIndex)
    {
      DSL_extraDefinition* def = GetExtraDef(nodeHandle);
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      // Reads the label by index from the string array that getState returns.
      return new string(Module.SWIG_indexStringArray((DSL_stringArray*)Module.DSL_extraDefinition_getState(def), outcomeIndex));
    }
    public bool SetOutcomeLabel(string nodeId, string outcomeId, string label)
    {
      return SetOutcomeLabel(ValidateNodeId(nodeId), outcomeId, label);
    }
    public bool SetOutcomeLabel(int nodeHandle, string outcomeId, string label)
    {
      return SetOutcomeLabel(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId), label);
    }
    public bool SetOutcomeLabel(string nodeId, int outcomeIndex, string label)
    {
      return SetOutcomeLabel(ValidateNodeId(nodeId), outcomeIndex, label);
    }
    // Returns false, storing nothing, when another outcome of the node has the label.
    public unsafe bool SetOutcomeLabel(int nodeHandle, int outcomeIndex, string label)
    {
      DSL_extraDefinition* def = GetExtraDef(nodeHandle);
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      // A null or empty label skips the duplicate search, so any number of outcomes may have no
      // label.
      int other = string.IsNullOrEmpty(label) ? -1 : Array.IndexOf(DSL_stringArray.toEA(&def->labels), label);
      // A label held by another outcome makes the method return false and leaves everything
      // unchanged. Relabelling an outcome with its own current label succeeds.
      if (0 <= other && other != outcomeIndex)
        return false;
      SetOutcomeText(&def->labels, nodeHandle, outcomeIndex, label);
      return true;
    }
    public bool IsFaultOutcome(string nodeId, string outcomeId)
    {
      return IsFaultOutcome(ValidateNodeId(nodeId), outcomeId);
    }
    public bool IsFaultOutcome(int nodeHandle, string outcomeId)
    {
      return IsFaultOutcome(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId));
    }
    public bool IsFaultOutcome(string nodeId, int outcomeIndex)
    {
      return IsFaultOutcome(ValidateNodeId(nodeId), outcomeIndex);
    }
    public unsafe bool IsFaultOutcome(int nodeHandle, int outcomeIndex)
    {
      DSL_extraDefinition* def = GetExtraDef(nodeHandle);
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      return 0 != Module.DSL_extraDefinition_getFaultState(def, outcomeIndex);
    }
    public void SetFaultOutcome(string nodeId, string outcomeId, bool fault)
    {
      SetFaultOutcome(ValidateNodeId(nodeId), outcomeId, fault);
    }
    public void SetFaultOutcome(int nodeHandle, string outcomeId, bool fault)
    {
      SetFaultOutcome(nodeHandle, ValidateOutcomeId(nodeHandle, outcomeId), fault);
    }
    public void SetFaultOutcome(string nodeId, int outcomeIndex, bool fault)
    {
      SetFaultOutcome(ValidateNodeId(nodeId), outcomeIndex, fault);
    }
    public unsafe void SetFaultOutcome(int nodeHandle, int outcomeIndex, bool fault)
    {
      DSL_extraDefinition* def = GetExtraDef(nodeHandle);
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      Module.DSL_extraDefinition_setFaultState(def, outcomeIndex, fault ? 1 : 0);
    }
    public int GetDefaultOutcome(string nodeId)
    {
      return GetDefaultOutcome(ValidateNodeId(nodeId));
    }
    public unsafe int GetDefaultOutcome(int nodeHandle)
    {
      DSL_extraDefinition* def = GetExtraDef(nodeHandle);
      // -1 is returned when no default is set, whatever value `defaultOutcome` holds.
      if (0 != def->hasDefault)
        return def->defaultOutcome;
      else 
        return -1;
    }
    public string GetDefaultOutcomeId(string nodeId)
    {
      return GetDefaultOutcomeId(ValidateNodeId(nodeId));
    }
    public string GetDefaultOutcomeId(int nodeHandle)
    {
      int outcomeIndex = GetDefaultOutcome(nodeHandle);
      // Maps the -1 of GetDefaultOutcome to null instead of throwing.
      if (0 <= outcomeIndex)
        return GetOutcomeId(nodeHandle, outcomeIndex);
      else
        return null;
    }
    public void SetDefaultOutcome(string nodeId, string defOutcomeId)
    {
      SetDefaultOutcome(ValidateNodeId(nodeId), defOutcomeId);
    }
    public void SetDefaultOutcome(int nodeHandle, string defOutcomeId)
    {
      int defOutcomeIndex = -1;
      // A null ID becomes -1, which clears the default, mirroring the null that
      // GetDefaultOutcomeId returns.
      if (null != defOutcomeId)
        defOutcomeIndex = ValidateOutcomeId(nodeHandle, defOutcomeId);
      SetDefaultOutcome(nodeHandle, defOutcomeIndex);
    }
    public void SetDefaultOutcome(string nodeId, int defOutcome)
    {
      SetDefaultOutcome(ValidateNodeId(nodeId), defOutcome);
    }
    // Sets the default outcome; -1 clears it.
    public unsafe void SetDefaultOutcome(int nodeHandle, int defOutcome)
    {
      DSL_extraDefinition* def = GetExtraDef(nodeHandle);
      // Only -1 skips validation. Any other negative value reaches ValidateOutcomeIndex and
      // throws.
      if (-1 != defOutcome)
        ValidateOutcomeIndex(nodeHandle, defOutcome);
      def->defaultOutcome = defOutcome;
      // `hasDefault` tracks whether a default exists, so GetDefaultOutcome can tell -1 from a real
      // index.
      def->hasDefault = (byte)(-1 == defOutcome ? 0 : 1);
    }

    // Helper methods.
    internal unsafe DSL_network *_GetDslNet()
    {
      // Exposes the raw pointer to other internal code; after Dispose it is null.
      return net;
    }
    internal unsafe int *_NodeScrInfoRef(int nodeHandle, int offset)
    {
      DSL_node *node = ValidateNodeHandle(nodeHandle);
      // Adds a fixed base of 28 to the caller's offset inside the node's info block and returns a
      // pointer for direct int reads and writes.
      return (int *)(node->info + 28 + offset);
    }
    internal unsafe Color _GetScrInfoColor(int nodeHandle, int offset)
    {
      uint colorValue = (uint)*_NodeScrInfoRef(nodeHandle, offset);
      // The low byte is red, the next green and the next blue. FromArgb with three components
      // gives full alpha, so packed 0x563412 reads back as R=0x12, G=0x34, B=0x56.
      return Color.FromArgb((byte)colorValue, (byte)(colorValue >> 8), (byte)(colorValue >> 0x10));
    }
    /// <summary>
    /// Packs blue into bits 16-23, green into 8-15 and red into 0-7, the layout _GetScrInfoColor
    /// unpacks. Alpha is not stored.
    /// </summary>
    internal unsafe void _SetScrInfoColor(int nodeHandle, int offset, Color color)
    {
      *_NodeScrInfoRef(nodeHandle, offset) = color.B << 16 | color.G << 8 | color.R;
    }
    internal unsafe DSL_extraDefinition *GetExtraDef(int nodeHandle)
    {
      DSL_node* node = ValidateNodeHandle(nodeHandle);
      // Returns the node's `extra` pointer cast to DSL_extraDefinition; all diagnostic and
      // per-outcome text accessors go through this.
      return (DSL_extraDefinition *)node->extra;
    }
    // Returns the handle of the node with the given ID.
    internal unsafe int ValidateNodeId(string nodeId)
    {
      // A negative result from findNode means the ID is unknown and becomes an exception.
      int nodeHandle = DSL_network.findNode(net, nodeId);
      if (nodeHandle < 0)
        throw new SmileException("Invalid node ID: " + nodeId);
      return nodeHandle;
    }
    internal unsafe DSL_node* ValidateNodeHandle(int nodeHandle)
    {
      // The native lookup gives null for a handle with no node, so callers receive either a usable
      // pointer or an exception.
      DSL_node* node = DSL_network.node(net, nodeHandle);
      if (null == node)
        throw new SmileException("Invalid node handle: " + nodeHandle);
      return node;
    }
    // Returns the index of the outcome with the given ID.
    internal int ValidateOutcomeId(int nodeHandle, string outcomeId)
    {
      // Uses Array.IndexOf, so the match is exact and case-sensitive. The first matching outcome
      // wins.
      int outcomeIndex = Array.IndexOf(GetOutcomeIds(nodeHandle), outcomeId);
      if (outcomeIndex < 0)
        throw new SmileException("Invalid outcome ID " + outcomeId + " of node " + GetNodeId(nodeHandle));
      return outcomeIndex;
    }
    internal void ValidateOutcomeIndex(int nodeHandle, int outcomeIndex)
    {
      // Valid indexes run from 0 to count-1. For 3 outcomes, -1 and 3 both throw.
      if (outcomeIndex < 0 || outcomeIndex >= GetOutcomeCount(nodeHandle))
        throw new SmileException("Invalid outcome index " + outcomeIndex + " of node " + GetNodeId(nodeHandle));
    }
    // Returns the index of the parent with the given ID.
    internal int ValidateParentId(int nodeHandle, string parentId)
    {
      // The parent index is the position in GetParentIds, the same order GetParents uses.
      int parentIndex = Array.IndexOf(GetParentIds(nodeHandle), parentId);
      if (parentIndex < 0)
        throw new SmileException(parentId + " is not a parent of node " + GetNodeId(nodeHandle));
      return parentIndex;
    }
    // Returns the handle of the parent with the given index.
    internal int ValidateParentIndex(int nodeHandle, int parentIndex)
    {
      // Returns the parent's handle rather than the index, so callers can use it with the
      // node-level accessors, such as GetOutcomeCount.
      int[] parents = GetParents(nodeHandle);
      if (parentIndex < 0 || parentIndex >= parents.Length)
        throw new SmileException("Invalid parent index " + parentIndex + " of node " + GetNodeId(nodeHandle));
      return parents[parentIndex];
    }
    // Returns the value of a chance node.
    internal unsafe DSL_nodeValue* ValidateBeliefVector(int nodeHandle)
    {
      DSL_node* node = ValidateNodeHandle(nodeHandle);
      // Non-chance nodes are rejected before their value block is read, so every controlled-value
      // accessor fails for them.
      if (!DSL_node.isChance(node))
        throw new SmileException("Node " + GetNodeId(nodeHandle) + " is not a chance node");
      return (DSL_nodeValue*)node->value;
    }
    internal unsafe DSL_nodeDefinition* GetNoisyAdderDef(int nodeHandle)
    {
      DSL_node* node = ValidateNodeHandle(nodeHandle);
      // Compares the raw type with NoisyAdder; every noisy-adder accessor passes through this
      // check.
      if ((int)NodeType.NoisyAdder != node->type)
        throw new SmileException("Node " + GetNodeId(nodeHandle) + " is not a noisy-adder node");
      return &node->def;
    }
    // Returns the strengths of all the parents of a noisy-MAX node, and where the given parent's begin.
    internal unsafe int[] GetNoisyMaxStrengths(int nodeHandle, int parentIndex, out int offset)
    {
      DSL_node* node = ValidateNodeHandle(nodeHandle);
      if ((int)NodeType.NoisyMax != node->type)
        throw new SmileException("Node " + GetNodeId(nodeHandle) + " is not a noisy-MAX node");
      ValidateParentIndex(nodeHandle, parentIndex);
      // Sums the outcome counts of the parents before parentIndex. For parentIndex 0 the sum is
      // empty and the offset is 0.
      offset = GetParents(nodeHandle).Take(parentIndex).Sum(p => GetOutcomeCount(p));
      return DSL_intArray.toEA(&node->def.strengths);
    }
    // Sets the text of an outcome in one of the node's per-outcome texts.
    internal unsafe void SetOutcomeText(DSL_stringArray* texts, int nodeHandle, int outcomeIndex, string text)
    {
      // This check is what keeps the pointer arithmetic below inside the per-outcome array for
      // SetOutcomeFix and SetOutcomeDescription.
      ValidateOutcomeIndex(nodeHandle, outcomeIndex);
      // Writes the text into the entry for outcomeIndex among the string addresses of the given
      // array.
      DSL_stringArray.str((int*)texts->addresses.items + outcomeIndex, text);
    }
    internal unsafe string[] HandlesToIds(DSL_intArray* handles)
    {
      // Each handle goes through GetNodeId, so an unknown handle in the list throws.
      return Array.ConvertAll(DSL_intArray.toEA(handles), GetNodeId);
    }
    // Adds a node; nodeId is the address of its ID, 0 for one the network makes.
    internal unsafe int AddNodeHelper(int nodeType, int nodeId)
    {
      // A zero address means no ID, and null lets the network pick one. Otherwise the address is
      // read as a null-terminated string.
      string id = 0 == nodeId ? null : new string((sbyte*)nodeId);
      int nodeHandle = DSL_network.addNode(net, nodeType, id);
      // A negative handle is passed on as the error status. Any non-negative handle passes 0, so
      // CheckSmileStatus lets it through.
      SmileException.CheckSmileStatus("Node ID " + id + " is already used", nodeHandle < 0 ? nodeHandle : 0);
      return nodeHandle;
    }
  }
}
