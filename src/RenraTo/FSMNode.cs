using System.Collections.Generic;
using UnityEngine;

namespace RenraTo {
    /// <summary>
    /// FSM Node with parallel tracks (child containers). All containers must begin with an initial node in it and end with final one.
    /// Traverse considerations: 
    ///  to: child means going to default nodes in all child containers;
    ///  to: parent means enabling parent node for the current one, disable current node, go to sibling container;
    ///  from: parent means enabling specified node in parent container, disabling parent node;
    ///  from: child means leaving default nodes in all child containers.
    ///  to: or from: sibling means leaving node in ref container and going to node in to: container. if to:Container is active at the moment then leave it to the initial, if from:Container is active at the moment then leave it to going to initial.
    ///  Transition flags: 
    ///  from: and to: child leave child active = set true
    ///  from: and to: parent leave parent active = set true
    ///  from: child to: parent = "old state" node - set "canTraverseToParent" to true
    ///  to: child and from: parent = "new state" node
    ///  from: any from: sibling = "old sibling state" - set "canTraverseToSibling" to true
    ///  to: any to: sibling = "new sibling state" node
    ///  can be combined.
    ///  Method to traverse to this node from the another node is the same so the another node 'old' state (inactive default) must have traversible flag and could have 'old' or 'new' child nodes.
    ///  For exapmple can we traverse from MenuArea to MapArea if it is inactive, the answer is yes as it is "old" state with connection to the parent and traversing to it will activate the "old" MapArea state - fallback to previous area?
    /// </summary>
    [System.Serializable]
    public class FSMNode : PSScriptableObject {
        [HideInInspector]
        public Rect rect;
        public PSData data;
        [HideInInspector]
        public bool isVertical;
        [HideInInspector]
        public bool isDefault;
        [HideInInspector]
        public bool saveToHistory;
        [HideInInspector]
        public bool canTraverseToParent;
        [HideInInspector]
        public bool canTraverseFromParent;
        [HideInInspector]
        public string lastGeneratedPath;

        /// <summary>
        /// Throws when container is not set yet; FSMRootContainer.InitializeContainer sets it for
        /// every node.
        /// </summary>
        public FSMNode parent { get { return container.parent; } }

        [HideInInspector]
        public List<FSMContainer> containers = new List<FSMContainer>();

        public FSMContainer container { get; set; }
        /// <summary>
        /// A node with more than one child container runs those containers side by side.
        /// </summary>
        public bool isParallel { get { return containers.Count > 1; } }
        /// <summary>
        /// Reads containers[0], so a node with no containers at all throws here.
        /// </summary>
        public bool isLeaf { get { return !isParallel && containers[0].nodes.Count == 0; } }

        /// <summary>
        /// These helpers look up this model's runtime state in the given FSM, and throw when the
        /// FSM never registered this node.
        /// </summary>
        public Coroutine TraverseHereNonPersistent (FSM fsm) {
            return fsm.GetState(this).TraverseHereNonPersistent();
        }

        public Coroutine TraverseHereNonPersistentNoAnimations (FSM fsm) {
            return fsm.GetState(this).TraverseHereNonPersistentNoAnimations();
        }

        /// <summary>
        /// Persistent state is implemented by making a node default.
        /// Default nodes are used when new FSM state is instantiated (Awake happens).
        /// So make it default if you want to save a world state.
        /// </summary>
        public Coroutine TraverseHerePersistent (FSM fsm) {
            return fsm.GetState(this).TraverseHerePersistent();
        }

        public Coroutine ToggleStateNonPersistent (FSM fsm, FSMNode other) {
            return fsm.GetState(this).ToggleStateNonPersistent(fsm.GetState(other));
        }

        public Coroutine ToggleStatePersistent (FSM fsm, FSMNode other) {
            return fsm.GetState(this).ToggleStatePersistent(fsm.GetState(other));
        }

        public void MakeDefault (FSM fsm) {
            fsm.GetState(this).MakeDefault();
        }

        /// <summary>
        /// Edits the saved model only, keeping at most one default per container; the runtime
        /// counterpart is FSMNodeState.MakeDefault.
        /// </summary>
        public void MakeDefaultInEditor () {
            foreach (FSMNode n in container.nodes) {
                n.isDefault = false;
            }
            isDefault = true;
        }

        /// <summary>
        /// Skips the node itself, so a node is never counted as its own child.
        /// </summary>
        public bool IsNodeChildOf (FSMNode parent) {
            for (FSMNode p = this.parent; p != null; p = p.parent) {
                if (p == parent)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the binding component only when it is missing, so calling this twice keeps one
        /// component; the node also takes the object's name without a leading FSM_ prefix.
        /// </summary>
        public void InitializeBinding (GameObject obj, FSM fsm) {
            FSMSetActiveNodeBinding b = obj.GetComponent<FSMSetActiveNodeBinding>();
            if (b == null) {
                b = obj.AddComponent<FSMSetActiveNodeBinding>();
            }

            b.source = this;
            if (obj.name.StartsWith("FSM_"))
                name = obj.name.Substring(4);
            else
                name = obj.name;
        }

        /// <summary>
        /// The data part uses the type name only, so changing field values in data leaves the hash
        /// as it is.
        /// </summary>
        public int GetPSHash () {
            int h = name.GetHashCode();
            if (data != null)
                h = h.CombineHash(data.GetType().GetFullName().GetHashCode());

            foreach (var c in containers) {
                h = h.CombineHash(c.GetPSHash());
            }
            return h;
        }
    }


}
