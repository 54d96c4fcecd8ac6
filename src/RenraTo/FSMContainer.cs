using System.Collections.Generic;
using UnityEngine;

namespace RenraTo {
    /// <summary>
    /// FSM - container that can have child lists of nodes. Node can have child
    /// container lists too so the starting and ending nodes in the container must use common rule:
    /// from parent node -> to start node in the container -> to some other (or none) of the nodes in this container -> to end node in the container -> to parent node.
    /// So the FSM traverse can switch only single node in and out the container which makes all traverse efforts go through parent node which it can trigger corresponding animation for all it's child container node hierarchies.
    /// </summary>

    [System.Serializable]
    public class FSMContainer : PSScriptableObject {

        public bool isFolded;
        public float size = 1f;

        public FSMNode parent { get; set; }

        public string lastGeneratedPath;

        public List<FSMNode> nodes = new List<FSMNode>();
        public List<FSMTransition> transitions = new List<FSMTransition>();

        /// <summary>
        /// If container has some descendants and no transition list is set the FSM will switch descendant container to other ones and tries to find leaf node in the each one.
        /// Each time this container is switched inside this container FSM will force traverse through the descendant nodes.
        /// </summary>
        public bool freeTraverseAmongChildren {
            // Having no transitions at all is what switches on free traversal among the children.
            get { return transitions.Count == 0; }
        }

        /// <summary>
        /// Only an exact from and to pair matches; the reverse direction needs a transition of its
        /// own, and null is returned when none is found.
        /// </summary>
        public FSMTransition GetTransition (FSMNode from, FSMNode to) {
            for (int i = 0; i < transitions.Count; i++) {
                var t = transitions[i];
                if (t.from == from && t.to == to)
                    return t;
            }
            return null;
        }

        /// <summary>
        /// Covers the container name and its nodes in list order, so reordering nodes changes the
        /// hash.
        /// </summary>
        public int GetPSHash () {
            int h = name.GetHashCode();
            foreach (var n in nodes) {
                h = h.CombineHash(n.GetPSHash());
            }

            return h;
        }
    }
}
