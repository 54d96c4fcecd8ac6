using System.Collections;

/// <summary>
/// Extension steps that move a container to its default child, either by a new traverse or by
/// entering its default child directly.
/// </summary>
public static class FSMContainerTraverse {
	public static void TraverseToDefaultSibling(this FSMContainerState state) {
		// When the default node is already active, it is refreshed instead of traversed to.
		if (state.activeNode.isDefault) {
			// Update self if default and active (can refresh multiple times, but this case is rare)
			state.activeNode.OnRefresh();
		}
		else {
			foreach (FSMNodeState s in state.activeNode.container.nodes) {
				if (s.isDefault) {
					// Only the first default sibling is used.
					state.fsm.traverse.TraverseTo(s);
					return;
				}
			}
		}
	}

	public static IEnumerator TraverseToDefaultChildren(this FSMContainerState state, FSMTraverse.TraverseInfo info) {
		// An empty container has no default child, so there is nothing to enter.
		if (state.model.nodes.Count == 0) yield break;

		FSMTraverse.CheckWaitingInfo checkInfo = new FSMTraverse.CheckWaitingInfo();
		yield return state.fsm.traverse.CheckWaitingTraverse(state, checkInfo);
		// If a queued traverse would need this container locked, the default traverse gives way to
		// it and stops here.
		if (checkInfo.traverseWaiting) {
			if (state.fsm.logTraverseInfo) UnityEngine.Debug.Log("Traverse to default children cancelled in " + (state.parent != null ? state.parent.model.name: "root"));
			yield break;
		}

		FSMNodeState defaultChild = state.GetDefaultChild();
		defaultChild.isActive = true;

		// Wait for transition to complete so as to not conflict when new traverse might start while this still runs. This also puts the child wait with this lock.
		using (state.Lock(info)) {
			yield return defaultChild.OnEnter(info.noAnimations);
		}

		// Recursion runs after the lock is released, so each level holds only its own container's
		// lock.
		yield return FSMNodeTraverse.TraverseToDefaultChildren(defaultChild, info);
	}
}
