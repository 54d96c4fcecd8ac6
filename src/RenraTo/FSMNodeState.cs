/*
 * Holds the runtime state of one FSM node: its active and default flags and the bindings that
 * react when it is entered, exited or refreshed. Traversal requests go to the FSM's FSMTraverse,
 * and the persistent variants first make a node the default in its container. OnEnter and OnExit
 * are coroutines that start every binding and its attached bindings, wait in parallel on the
 * blocking ones, and then call the finished callbacks. Lookups of parent, container and children
 * go through the FSM's state tables, so they need rootContainerState set by initialization.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace RenraTo {

    public class FSMNodeState
    {
        public FSMNodeState(FSMNode node) {
			model = node;
		}

        public FSMNode model { get; private set; }
        /// <summary>
        /// FSM.DeinitializeTransform removes entries from this list.
        /// </summary>
        internal List<FSMNodeBinding> bindings = new List<FSMNodeBinding>();

        public IEnumerable<FSMContainerState> containers { get {
			foreach (var c in model.containers) {
				yield return fsm.GetState(c);
			}
		} }
		
		public FSMContainerState container { get { return (model.container == null) ? null : fsm.GetState(model.container); } }
        public bool isDefault;

        public FSMNodeState parent { get { return (model.parent == null) ? null : fsm.GetState(model.parent); } }

        /// <summary>
        /// Activating makes this node its container's activeNode and deactivates the previous one;
        /// deactivating leaves activeNode unchanged. Each real change flags a UI refresh.
        /// </summary>
        public bool isActive {
            get { return _isActive; }
            set {
                if (_isActive == value)
                    return;
                _isActive = value;
                if (value) {
                    if (container.activeNode != null && container.activeNode != this)
                        container.activeNode.isActive = false;
                    container.activeNode = this;
                }
                rootContainerState.uiRefreshNeeded = true;
            }
        }

        bool _isActive;

		public bool isEntering { get; private set; }
		public bool isExiting { get; private set; }
		public bool isInTransition { get { return isEntering || isExiting; } }

        public bool canTraverseToParentSomehow {
            get {
                return model.canTraverseToParent || isDefault ? true : true;
            }
        }

        public bool canTraverseFromParentSomehow {
            get {
                return model.canTraverseFromParent || isDefault ? true : true;
            }
        }

        #region traversing
        public FSMRootContainerState rootContainerState { get; set; }

        public FSM fsm {
            get {
                if (rootContainerState == null)
                    return null;
                return rootContainerState.fsm; } }

        public Coroutine TraverseHereNonPersistent () {
            return fsm.traverse.TraverseTo(this, false, false);
        }

        public Coroutine TraverseHereNonPersistentNoAnimations () {
            return fsm.traverse.TraverseTo(this, false, true);
        }

        /// <summary>
        /// Becoming the default means GetDefaultChild of the container returns this node.
        /// </summary>
        public Coroutine TraverseHerePersistent () {
            MakeDefault();
            return TraverseHereNonPersistent();
        }

        /// <summary>
        /// Goes to this node if it is inactive, otherwise to other.
        /// </summary>
        public Coroutine ToggleStateNonPersistent (FSMNodeState other) {
            if (!isActive)
                return fsm.traverse.TraverseTo(this, false, false);
            else
                return fsm.traverse.TraverseTo(other, false, false);
        }

        public Coroutine ToggleStatePersistent (FSMNodeState other) {
            if (!isActive) {
                MakeDefault();
                return fsm.traverse.TraverseTo(this, false, false);
            }
            else {
                other.MakeDefault();
                return fsm.traverse.TraverseTo(other, false, false);
            }
        }

        /// <summary>
        /// Clears isDefault on every state in the same container, this one included, and then sets
        /// it here.
        /// </summary>
        public void MakeDefault () {
            foreach (FSMNodeState n in container.nodes) {
                n.isDefault = false;
            }
            isDefault = true;
        }

        /// <summary>
        /// Blocking bindings and their attached bindings run together in one ParallelTask that this
        /// coroutine waits on. Non-blocking ones are started as separate FSM coroutines and are not
        /// waited for. OnEnterFinished then runs for every binding.
        /// </summary>
        public IEnumerator OnEnter (bool noAnimations) {
			isEntering = true;

			ParallelTask parallelTask = new ParallelTask();
			// Iterates over a copy, so changes to bindings made during the calls do not affect
			// this loop.
			foreach (var b in bindings.ToList()) {
				if (b.isBlockingEnter) {
					parallelTask.AddEnumeratorTask(b.OnEnter(noAnimations));
					foreach (var ab in b.attachedBindings) {
						parallelTask.AddEnumeratorTask(ab.OnEnter(noAnimations));
					}
				}
				else {
					fsm.StartCoroutineStrict(b.OnEnter(noAnimations));
					foreach (var ab in b.attachedBindings) {
						fsm.StartCoroutineStrict(ab.OnEnter(noAnimations));
					}
				}
			}
			if (!parallelTask.IsEmpty()) {
				yield return parallelTask;
			}

			isEntering = false;

			foreach (var binding in bindings.ToList()) {
				binding.OnEnterFinished();
				foreach (var ab in binding.attachedBindings) {
					ab.OnEnterFinished();
				}
			}
        }

        /// <summary>
        /// Works the same way as OnEnter, but the blocking test uses isBlockingExitToParent when
        /// toParent is set and isBlockingExit otherwise.
        /// </summary>
        public IEnumerator OnExit (bool toParent, bool noAnimations) {
			isExiting = true;

			ParallelTask parallelTask = new ParallelTask();
			foreach (var b in bindings.ToList()) {
				if (toParent ? b.isBlockingExitToParent : b.isBlockingExit) {
					parallelTask.AddEnumeratorTask(b.OnExit(noAnimations));
					foreach (var ab in b.attachedBindings) {
						parallelTask.AddEnumeratorTask(ab.OnExit(noAnimations));
					}
				}
				else {
					fsm.StartCoroutineStrict(b.OnExit(noAnimations));
					foreach (var ab in b.attachedBindings) {
						fsm.StartCoroutineStrict(ab.OnExit(noAnimations));
					}
				}
			}
			if (!parallelTask.IsEmpty()) {
				yield return parallelTask;
			}

			isExiting = false;

			foreach (var binding in bindings.ToList()) {
				binding.OnExitFinished();
				foreach (var ab in binding.attachedBindings) {
					ab.OnExitFinished();
				}
			}
        }


        #endregion

        /// <summary>
        /// Waits one frame before refreshing.
        /// </summary>
        internal IEnumerator OnRefreshDelayed () {
            yield return null;
            OnRefresh();
        }

        public void OnRefresh () {
            foreach (FSMNodeBinding b in bindings.ToList()) {
                b.OnRefresh();
                foreach (var ab in b.attachedBindings) {
                    ab.OnRefresh();
                }
            }
        }

		/// <summary>
		/// Gathers active leaves from every child container, so a parallel node can add several.
		/// </summary>
		public void GetActiveLeafNodes (List<FSMNode> result) {
			foreach (var c in containers) {
				c.GetActiveLeafNodes(result);
			}
		}
    }
}
