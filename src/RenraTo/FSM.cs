/*
 * Hosts a hierarchical state machine on a GameObject. On Awake it links the model tree, builds one
 * runtime state per node and container, adds an FSMTraverse component and registers the node
 * bindings found under its transform; OnEnable then starts the initial traversal from the root
 * state. Other components find it by walking up the transform chain with FindFSM and look up
 * runtime states by model object with GetState. A capped history of node states backs Fallback,
 * and static helpers build dotted path strings from the model tree.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenraTo {
    [AddComponentMenu ("RenraTo/FSM/FSM")]
    public class FSM : PSMonoBehaviour {

        [System.Serializable]
        public class FSMBoolParameter {
            public string name;
            public bool value;
        }

        public bool logTraverseInfo;
        public bool forceUpdateEditorWindow;

        /// <summary>
        /// Added as a component in Awake, so it is null until Awake has run with a root container
        /// set.
        /// </summary>
        public FSMTraverse traverse { get; private set; }
        public FSMRootContainer rootContainer;
        /// <summary>
        /// Runtime state of rootContainer; InitializeFSMStates rebuilds it and OnEnable hands it to
        /// InitialTraverse.
        /// </summary>
        private FSMRootContainerState rootContainerState;

        public FSMHierarchy generatedHierarchy;

        [HideInInspector]
        public bool mustGenerateHierarchyAsset;
        [HideInInspector]
        public bool mustGenerateHierarchyAssetManually;
        [HideInInspector]
        public int generatedHierarchyHash;
        [HideInInspector]
        public string generatedName;

        /// <summary>
        /// The newest entry is first; AddToHistory keeps at most 20.
        /// </summary>
        private LinkedList<FSMNodeState> history = new LinkedList<FSMNodeState>();
        /// <summary>
        /// Holds the bindings whose InitializeBinding accepted this FSM; SetActiveInEditor instead
        /// refills it with every binding found.
        /// </summary>
        private List<FSMNodeBinding> nodeBindings = new List<FSMNodeBinding>();
        /// <summary>
        /// These are filled by FSMRootContainerState during InitializeFSMStates; Dictionary.Add
        /// throws if a model object is registered twice.
        /// </summary>
        internal Dictionary<FSMNode, FSMNodeState> nodeStates = new Dictionary<FSMNode, FSMNodeState>();
        internal Dictionary<FSMContainer, FSMContainerState> containerStates = new Dictionary<FSMContainer, FSMContainerState>();

        /// <summary>
        /// Checks sourceTransform itself first, then each ancestor, and returns the nearest FSM;
        /// returns null if none is found.
        /// </summary>
        public static FSM FindFSM (Transform sourceTransform) {
            for (Transform iter = sourceTransform; iter != null; iter = iter.parent) {
                FSM parentFSM = iter.GetComponent<FSM>();
                if (parentFSM != null) {
                    return parentFSM;
                }
            }
            return null;
        }

        /// <summary>
        /// TryGetValue leaves s null for an unregistered container, so callers get null instead of
        /// an exception.
        /// </summary>
        public FSMContainerState GetState (FSMContainer container) {
            FSMContainerState s = null;
            containerStates.TryGetValue(container, out s);
            return s;
        }

        public FSMNodeState GetState (FSMNode node) {
            FSMNodeState s = null;
            nodeStates.TryGetValue(node, out s);
            return s;
        }

        public int GetPSHash () {
            if (rootContainer == null)
                return 0;

            return (gameObject.name).GetHashCode().CombineHash(rootContainer.GetPSHash());
        }

        /// <summary>
        /// The order matters: parent and container links in the model are set before the states are
        /// built, because the state lookups follow model.parent and model.container.
        /// </summary>
        protected override void Awake () {
            base.Awake();

            if (rootContainer == null) {
                Debug.LogWarning("FSM root container is null", gameObject);
                return;
            } else {
                traverse = gameObject.AddComponent<FSMTraverse>();
                InitializeFSM();
                InitializeFSMStates();
                // Empties the list so that it holds only the bindings registered by the call
                // below.
                nodeBindings.Clear();

                InitializeTransform (transform);
            }
        }

        /// <summary>
        /// Registers every FSMNodeBinding under transf, including inactive ones, but keeps only
        /// those whose InitializeBinding returns true. It then starts each DataBindingBase that is
        /// flagged initOnStartup.
        /// </summary>
        public void InitializeTransform(Transform transf) {
            FSMNodeBinding[] bindings = transf.GetComponentsInChildren<FSMNodeBinding>(true);

            for (int i = 0; i < bindings.Length; i++) {
                FSMNodeBinding b = bindings[i];
                if (b.InitializeBinding (this)) {
                    nodeBindings.Add(b);
                }
            }

            DataBindingBase[] allBindings = transf.GetComponentsInChildren<DataBindingBase>(true);
            foreach (DataBindingBase b in allBindings) {
                if (b.initOnStartup) {
                    b.ForceDeserialize();
                    b.InitBinding();
                    b.ForceUpdateBindingFromInspector();
                }
            }
        }

        /// <summary>
        /// Drops the tracked bindings from this FSM's list and from their nodes; the data bindings
        /// started in InitializeTransform are not touched here.
        /// </summary>
        public void DeinitializeTransform(Transform transf) {
            FSMNodeBinding[] bindings = transf.GetComponentsInChildren<FSMNodeBinding>(true);

            for (int i = 0; i < bindings.Length; i++) {
                FSMNodeBinding b = bindings[i];
                // The Contains check skips bindings this FSM never accepted.
                if (nodeBindings.Contains(b)) {
                    nodeBindings.Remove(b);
                    GetState(b.source).bindings.Remove(b);
                }
            }
        }

        /// <summary>
        /// Needs traverse, which Awake only creates when rootContainer is set; with no root
        /// container nothing starts.
        /// </summary>
        void OnEnable()
        {
            if (traverse != null)
                traverse.InitialTraverse(rootContainerState);
        }

        public void InitializeFSM () {
            if (rootContainer == null) {
                Debug.LogWarning("FSM root container is null", gameObject);
                return;
            }

            rootContainer.parent = null;
            // The root's parent is cleared so that walks up the tree stop at it; the call then
            // sets the container and parent links through the whole model.
            rootContainer.InitializeContainer(rootContainer);
        }

        public void InitializeFSMStates () {
            // Both tables are cleared first, because the Add calls during Initialize would throw
            // on keys left from an earlier call.
            nodeStates.Clear();
            containerStates.Clear();

            rootContainerState = new FSMRootContainerState(rootContainer);
            // This must be set before Initialize, which reaches fsm.nodeStates and
            // fsm.containerStates through it.
            rootContainerState.fsm = this;
            containerStates.Add(rootContainer, rootContainerState);

            rootContainerState.Initialize();
        }

        #region editor
        /// <summary>
        /// For editor preview. Each binding is marked active when its source is node or one of
        /// node's ancestors.
        /// </summary>
        public void SetActiveInEditor (FSMNode node) {
            nodeBindings.Clear();
            transform.GetComponentsInChildren<FSMNodeBinding>(true, nodeBindings);

            List<FSMNode> activeNodes = new List<FSMNode>();

            // Collects node and its parent chain; for example, Map inside Menu gives [Map, Menu].
            for (FSMNode iter = node; iter != null; iter = iter.parent) {
                activeNodes.Add(iter);
            }

            foreach (var nb in nodeBindings) {
                bool isActive = activeNodes.Contains(nb.source);
                nb.UpdateInEditor(isActive);
            }
        }
        #endregion

        public void AddToHistory (FSMNodeState node) {
            history.AddFirst(node);
            // The 21st entry pushes out the oldest one, at the end of the list.
            if (history.Count > 20)
                history.RemoveLast();
        }

        /// <summary>
        /// Traverses to the newest entry without removing it; does nothing when the history is
        /// empty.
        /// </summary>
        public void Fallback () {
            if (history.Count == 0)
                return;

            var previousNode = history.First.Value;
            traverse.TraverseTo(previousNode, true, false);
        }

        public void FallBackVoid()
        {
            Fallback();
        }

        public static string PurifyName(string name)
        {
            return name.Replace(' ', '_');
        }

        /// <summary>
        /// Needs the container links that InitializeFSM sets. A node in the sole container of
        /// top-level A gives "A.B"; if A has several containers and B sits in one named Left, it
        /// gives "A.Left.B".
        /// </summary>
        public static string GeneratePathTo(FSMNode node)
        {
            if (node.parent == null)
                return PurifyName(node.name);
            else if (node.parent.containers.Count == 1)
                return GeneratePathTo(node.parent) + "." + PurifyName(node.name);
            else
                return GeneratePathTo(node.container) + "." + PurifyName(node.name);
        }

        /// <summary>
        /// The root container gives an empty string; any other container appends its name to the
        /// path of its owning node.
        /// </summary>
        public static string GeneratePathTo(FSMContainer container)
        {
            if (container.parent == null)
                return "";
            else
            {
                if (container.parent.containers.Count == 1)
                    GeneratePathTo(container.parent);
                return GeneratePathTo(container.parent) + "." + PurifyName(container.name);
            }
        }
    }

}
