/*
 * Holds the runtime state of a model container: which child node is active, and a lock that lets
 * one traversal own a container subtree. Lock returns a helper that sets this container's hard
 * owner and adds soft-lock counts to every ancestor container; Dispose undoes both and notifies
 * the traverse. CheckLock turns a traversal away while a different one soft-locks this container
 * or hard-locks it or an ancestor. FSMRootContainerState also carries the FSM reference and the UI
 * refresh flag, and it recursively creates and registers every node and container state.
 */
using System.Collections.Generic;
using System;
using System.Collections;

namespace RenraTo {

    public class FSMContainerState
    {
        public FSMContainerState (FSMContainer model) {
            this.model = model;
        }

        public FSMContainer model { get; private set; }
        public FSMRootContainerState rootContainerState { get; set; }

        public FSM fsm { get {
            if (rootContainerState == null)
                return null;
            return rootContainerState.fsm;
        } }

        public IEnumerable<FSMNodeState> nodes { get {
            foreach (var c in model.nodes) {
                yield return fsm.GetState(c);
            }
        } }

        /// <summary>
        /// FSMNodeState.isActive sets this when a child becomes active; it is not cleared when that
        /// child is deactivated.
        /// </summary>
        internal FSMNodeState activeNode;

        public FSMNodeState parent { get { return (model.parent == null) ? null : fsm.GetState(model.parent); } }

        public FSMNodeState GetDefaultChild () {
            foreach (var n in nodes) {
                if (n.isDefault) return n;
            }
            return null;
        }

		/// <summary>
		/// Recurses down the active path: an active leaf is added, otherwise each of the active
		/// node's containers is searched. Nothing is added if no child is active.
		/// </summary>
		public void GetActiveLeafNodes (List<FSMNode> result) {
			if (activeNode == null)
				return;
			if (activeNode.model.isLeaf) {
				result.Add(activeNode.model);
			} else {
				activeNode.GetActiveLeafNodes(result);
			}
		}
		
		/// <summary>
		/// Per traversal, counts the locks that traversal holds in containers below this one.
		/// </summary>
		Dictionary<FSMTraverse.TraverseInfo, int> softLocks = new Dictionary<FSMTraverse.TraverseInfo, int>();
		/// <summary>
		/// Hard owner of this container; lockCount counts the nested Lock calls made by that owner.
		/// </summary>
		FSMTraverse.TraverseInfo _lockedBy;
		int lockCount;

		/// <summary>
		/// Uses this container's own owner if it has one, otherwise the owner of the nearest locked
		/// ancestor, reached through the parent node's container.
		/// </summary>
		public FSMTraverse.TraverseInfo lockedBy {
			get {
				if (_lockedBy != null)
					return _lockedBy;
				if (parent != null)
					return parent.container.lockedBy;
				return null;
			}
		}

		/// <summary>
		/// For example, with softLocks {A:1}, traversal B gets false, while A gets true if no
		/// different hard owner exists here or above.
		/// </summary>
		public bool CheckLock (FSMTraverse.TraverseInfo info) {
			if (info.checkedContainer == this)
				info.checkedContainerWouldBeLocked = true;
			if (softLocks.Count > 1 || (softLocks.Count == 1 && softLocks.Keys.PSFirst() != info))
				return false;

			var o = lockedBy;
			if (o == info || o == null)
				return true;
			return false;
		}

		/// <summary>
		/// Adds one to owner's count in each ancestor container, up to the root.
		/// </summary>
		void SoftLockParents (FSMTraverse.TraverseInfo owner) {
			var container = this;
			while (container.parent != null) {
				container = container.parent.container;
				if (container.softLocks.ContainsKey(owner))
					container.softLocks[owner] += 1;
				else
					container.softLocks.Add(owner, 1);
			}
		}

		/// <summary>
		/// Undoes SoftLockParents: an entry is removed when its count would reach zero, and an
		/// ancestor with no entry for owner throws.
		/// </summary>
		void SoftUnlockParents (FSMTraverse.TraverseInfo owner) {
			var container = this;
			while (container.parent != null) {
				container = container.parent.container;
				if (container.softLocks.ContainsKey(owner)) {
					if (container.softLocks[owner] > 1)
						container.softLocks[owner] -= 1;
					else
						container.softLocks.Remove(owner);
				} else {
					throw new System.Exception("Cannot be");
				}
			}
		}

		/// <summary>
		/// Disposing the result releases the lock; nested locks by the same owner stack up.
		/// </summary>
		public IDisposable Lock (FSMTraverse.TraverseInfo owner) {
			return new LockHelper(this, owner);
		}

		public class LockHelper : IDisposable {
			FSMContainerState parent;
			FSMTraverse.TraverseInfo owner;
			public LockHelper (FSMContainerState parent, FSMTraverse.TraverseInfo owner) {
				this.parent = parent;
				this.owner = owner;

				if (!parent.CheckLock(owner))
					throw new System.Exception("Lock failed, cannot occur.");

				// Only the first acquisition sets the owner, flags a UI refresh and soft-locks the
				// ancestors; later ones by the same owner only raise the count.
				if (parent._lockedBy == null ) {
					if (parent.lockCount!=0)
						throw new System.Exception("Lock count must be 0 in this case, current: " + parent.lockCount);

					parent._lockedBy = owner;
					parent.rootContainerState.uiRefreshNeeded = true;
					parent.SoftLockParents(owner);
				}
				parent.lockCount++;
			}
			public void Dispose () {
				parent.lockCount--;
				// On the last release the owner is cleared, the ancestor soft locks are dropped
				// and the traverse is told through OnLockReleased.
				if (parent.lockCount == 0) {
					parent._lockedBy = null;
					parent.SoftUnlockParents(owner);
					parent.rootContainerState.uiRefreshNeeded = true;

					parent.fsm.traverse.OnLockReleased();
				}
			}
		}

    }

    public class FSMRootContainerState : FSMContainerState
    {
        public FSMRootContainer rootContainer;
        public bool uiRefreshNeeded { get; set; }

        public FSM fsm { get; set; }

        public FSMRootContainerState(FSMContainer container) : base (container) { }

        /// <summary>
        /// InitializeContainer and InitializeNode call each other to create and register a state
        /// for every node and container below; a model object that is already registered makes Add
        /// throw.
        /// </summary>
        public void InitializeContainer(FSMContainerState containerState)
        {
            containerState.rootContainerState = this;

            foreach (FSMNode node in containerState.model.nodes)
            {
				FSMNodeState newNodeState = new FSMNodeState(node);

                fsm.nodeStates.Add(node, newNodeState);
                InitializeNode(newNodeState);
            }
        }

        public void InitializeNode(FSMNodeState nodeState)
        {
            nodeState.rootContainerState = this;
            nodeState.isDefault = nodeState.model.isDefault;

            foreach (FSMContainer containerOfNode in nodeState.model.containers)
            {
                var newContainerState = new FSMContainerState(containerOfNode);

                fsm.containerStates.Add(containerOfNode, newContainerState);
                InitializeContainer(newContainerState);
            }
        }

        public void Initialize()
        {
            // Starts from the root state itself, which InitializeFSMStates has already registered.
            InitializeContainer(this);
        }

    }
}
