using System;
using System.Collections;
using UnityEngine.Assertions;

// Waits for certain stuff in a traverse and does things that have to be done in every of the 3 directions. TraverseTo is in FSMTraverse.cs.
public static class FSMNodeTraverse {
	// Gets called if transition is made to node via child transition of a different branch than this one.
	public static IEnumerator TraverseFromParent(this FSMNodeState state, FSMTraverse.TraverseInfo info, FSMNodeState origin) {
		// Doesn't matter if checkOnly since locks can be reacquired.
		if (!state.container.CheckLock(info)) {
			// The collision flag tells the caller to stop. Traverse requeues the request and
			// TraverseFromQueue stops draining.
			info.collision = true;
			yield break;
		}

		// Only logged; the traverse continues.
		if (state.isActive) UnityEngine.Debug.LogError("Cannot be active: " + state.model.name + ", origin: " + (origin != null ? origin.model.name : "none"));

		// Lock during transition
		using (state.container.Lock(info)) {
			// Check if we don't have a locked sibling state during traversing in our parents' sub states and if active node is not null (during init in traverse to defaults)
			if (state.container.activeNode != null) {
				// This is the place where the ownership of containers' locks are ready to be handed over from the
				// parent and these sibling nodes can wait for them. This does not call the parent again.
				yield return state.container.activeNode.TraverseFromSibling(info, state, SiblingTraverseMode.Turn);
			}
			// If this state has no other possibility to traverse from a sibling than via a parent, traverse to that
			// node immediately without stopping things.
			else if (!state.canTraverseFromParentSomehow) {
				// The default child of this container is entered as a sibling step, with this node
				// as origin.
				yield return state.container.GetDefaultChild().TraverseFromSibling(info, state, SiblingTraverseMode.FromParent);
			}
			// If this is not the root node or a node that is only reachable via sibling (since it's in free mode) then
			// call our parent to get e.g. permission for transition to that container.
			else if (state.parent != null) {
				// During default traverse it can happen that parent was set active by an interrupted step, but then other
				// default traverses don't see it. This has to be prevented since it will also always forbid all further
				// traverses into this container (which can result in hang downs of the game)
				if (state.parent.isActive) {
					// The parent is left as it is and not traversed again.
					if (!info.checkOnly && info.target.fsm.logTraverseInfo) UnityEngine.Debug.LogWarning(
						"Parent is active, only may occur when default traverse is interrupted! parent: " + state.parent.model.name + " target: " +
						info.target.model.name);
				}
				else {
					// Recurses upward first, so ancestors are checked and activated before this
					// node.
					yield return state.parent.TraverseFromParent(info, state);
				}
			}

			// Free container locks in collisions and during check only
			if (info.collision || info.checkOnly) {
				// The locks are automatically freed by using here.
				yield break;
			}

			// Set only after the parent and sibling steps finished without collision and outside a
			// dry run.
			state.isActive = true;

			// Add this state to history if not a trigger
			if (state.model.saveToHistory && !info.noHistory) state.fsm.AddToHistory(state);

			// Delayed refresh since else value getters in this state won't get called, even after transition (for some unknown reason)
			state.fsm.StartCoroutine(state.OnRefreshDelayed());

			// Start transition via OnEnter and part 2 of traverse after transition has finished (includes default children).
			yield return state.OnEnter(info.noAnimations);
		}

		// Start traverse to default childern since this node is fully set up to become active now (if that didn't yet happen during sibling traverse).
		if (origin != null) state.fsm.StartCoroutineStrict(state.TraverseToDefaultChildren(info, origin.container));
		else state.fsm.StartCoroutineStrict(state.TraverseToDefaultChildren(info));
	}

	// Gets called if transition is made to node via child node transition of the same branch as this one.
	public static IEnumerator TraverseFromChild(this FSMNodeState state, FSMTraverse.TraverseInfo info, FSMNodeState origin) {
		// Callers must stop on collision before descending into children.
		if (info.collision) {
			UnityEngine.Debug.LogError("This must not be called when in collision " + state.model.name);
			yield break;
		}

		// Only logged; the exit still proceeds.
		if (!state.isActive) UnityEngine.Debug.LogError("Cannot be inactive: " + state.model.name + ", origin: " + origin.model.name);

		// All child containers exit in parallel, and this node waits for all of them before its
		// own OnExit.
		ParallelTask parallelTask = new ParallelTask();

		// Check children for being active; if their parents are (recursive), call them last. Notify the others that
		// they're not independent, but the last one will commit their OnExit/set inactive/etc.
		foreach (FSMContainerState container in state.containers) {
			// Containers without nodes have no active child to shut down.
			if (container.model.nodes.Count > 0) {
				if (container.activeNode == null) {
					if (!info.checkOnly && info.target.fsm.logTraverseInfo) UnityEngine.Debug.LogWarning("Child is inactive, only may occur when default traverse is interrupted! container2: " + container.model.name + " target: " + info.target.model.name);
					continue;
				}

				// Only the last one shuts us down and the others do this.
				if (container.activeNode.canTraverseToParentSomehow) parallelTask.AddEnumeratorTask(container.activeNode.TraverseFromChild(info, state));
				else parallelTask.AddEnumeratorTask(container.GetDefaultChild().TraverseFromSibling(info, state, SiblingTraverseMode.FromChild));
			}
		}
		if (!parallelTask.IsEmpty()) {
			yield return parallelTask;
		}

		// The info is no longer needed at this point (and will not break stuff if the method is called multiple times).
		// A child step in collision leaves this node as it is, since the traverse is requeued.
		if (info.checkOnly || info.collision) yield break;

		// Cleared before OnExit yields, so code running during the exit sees no active node in
		// this container.
		state.container.activeNode = null;

		// Now shutdown this node (changes from info to null is allowed here).
		yield return state.OnExit(origin != null, info.noAnimations);
		// Marked inactive only after OnExit has completed.
		state.isActive = false;
	}

	/// <summary>
	/// Turn means the active sibling in the same container is left. FromParent and FromChild are
	/// indirect entries.
	/// </summary>
	public enum SiblingTraverseMode {
		FromParent,
		FromChild,
		Turn
	}

	public static IEnumerator TraverseFromSibling(this FSMNodeState state, FSMTraverse.TraverseInfo info, FSMNodeState origin, SiblingTraverseMode mode) {
		// Only containers with free traverse among children and the Turn mode are handled. Every
		// other path logs and throws.
		if (state.container.model.freeTraverseAmongChildren) {
			if (!state.container.CheckLock(info)) {
				info.collision = true;
			}

			if (info.collision) yield break;

			if (mode == SiblingTraverseMode.Turn) {
				if (state.container.activeNode != null) {
					using (state.container.Lock(info)) {
						// The container lock is held while the active sibling branch exits.
						yield return state.TraverseFromChild(info, null);
					}
				}
			}
			else {
				// This is the case when a traverse happens/continues from e.g. a child, so this node is inactive.
				UnityEngine.Debug.LogError("Indirect transition to/from parent is not yet implemented! " + state.model.name + ", origin: " + origin.model.name);
				throw new Exception();
			}
		}
		else {
			// In the (in this case rare) case when the node has no free traverse, all containers are locked and
			// not then and only then an interruption will occur.
			UnityEngine.Debug.LogError("Transition when no free traverse is available is not yet implemented! " + state.model.name + ", origin: " + origin.model.name);
			throw new Exception();
		}
	}

	// Activates this node and traverses all its containers (except the skipped one) to their default children in parallel.
	public static IEnumerator TraverseToDefaultChildren(this FSMNodeState state, FSMTraverse.TraverseInfo info, FSMContainerState skipThis = null) {
		// This step changes state (isActive, refresh), so a dry run must never reach it.
		if (info.checkOnly) throw new Exception("cannot be");

		state.isActive = true;
		state.fsm.StartCoroutine(state.OnRefreshDelayed());

		ParallelTask parallelTask = new ParallelTask();
		foreach (FSMContainerState container in state.containers) {
			// The container the traverse came through keeps its current child and is not reset to
			// its default.
			if (!ReferenceEquals(container, skipThis)) {
				parallelTask.AddEnumeratorTask(container.TraverseToDefaultChildren(info));
			}
		}
		if (!parallelTask.IsEmpty()) {
			yield return parallelTask;
		}
	}
}
