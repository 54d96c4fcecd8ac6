/*
 * Queues and runs requests to move the FSM to a target node. TraverseTo starts a Traverse at once
 * when the queue is empty; otherwise it enqueues the request and hands back a coroutine that polls
 * isFinished. Traverse climbs from the target via FSMNodeTraverse.TraverseFromParent, and on a
 * collision it appends the request to the queue again. A lock owner calls OnLockReleased, and on
 * the next Update TraverseFromQueue drains the queue under QueueLock: it dry-runs each head with
 * checkOnly and starts the head for real unless it collides. CheckWaitingTraverse lets a container
 * that is about to lock ask whether a queued request would need it first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FullInspector;
using UnityEngine.Assertions;



public class FSMTraverse : PSMonoBehaviour {

	/// <summary>
	/// FIFO of pending requests; TraverseFromQueue takes from the head, CheckWaitingTraverse scans
	/// it in order, and Traverse appends collided requests at the back.
	/// </summary>
	private Queue<TraverseInfo> traverseQueue = new Queue<TraverseInfo>();

	/// <summary>
	/// One request object, shared and mutated by every node step of the traverse it drives.
	/// </summary>
	public class TraverseInfo {
		public FSMNodeState target;
		public bool noHistory;
		public bool noAnimations;

		/// <summary>
		/// checkOnly makes the node steps a dry run; checkedContainer names the container whose
		/// locking the dry run is probing.
		/// </summary>
		public bool checkOnly;
		public FSMContainerState checkedContainer;

		/// <summary>
		/// Set while Traverse owns the request, so CheckWaitingTraverse skips it.
		/// </summary>
		public bool inProgress;
		public bool collision;
		public bool checkedContainerWouldBeLocked;
		/// <summary>
		/// WaitForTraverse polls this each frame, so a caller's coroutine ends only once this is
		/// set.
		/// </summary>
		public bool isFinished;
	}

	public class CheckWaitingInfo {
		public bool traverseWaiting;
	}

	/// <summary>
	/// Sets queueLocked on construction and clears it on Dispose, so a using block keeps Update
	/// from starting a second drain while one runs.
	/// </summary>
	public class QueueLockHelper : IDisposable {
		private FSMTraverse parent;
		public QueueLockHelper(FSMTraverse parent) {
			this.parent = parent;
			parent.queueLocked = true;
		}

		public void Dispose() {
			parent.queueLocked = false;
		}
	}

	public IDisposable QueueLock {
		get {
			return new QueueLockHelper(this);			
		}
	}

	/// <summary>
	/// Set by OnLockReleased and consumed by Update, so draining is attempted at most once per
	/// frame after a release.
	/// </summary>
	private bool newLockReleased;
	private bool queueLocked;

	private void Update() {
		// The flag is cleared even when the queue is empty or nothing starts, so another lock
		// release is needed before the next drain.
		if (newLockReleased && !queueLocked) {
			if (traverseQueue.Count > 0) {
				StartCoroutineStrict(TraverseFromQueue());
			}

			newLockReleased = false;
		}
	}

	/// <summary>
	/// Walks the queue in order and skips requests already in progress. It stops at the first
	/// target that is already active and unlocked. It dry-runs each other request against
	/// aboutToLock. E.g. queue [A in progress, B, C]: A is skipped and B is checked; if B would
	/// lock the container, traverseWaiting is set and the scan ends, otherwise C is checked next.
	/// </summary>
	public IEnumerator CheckWaitingTraverse(FSMContainerState aboutToLock, CheckWaitingInfo checkInfo) {
		foreach (TraverseInfo traverse in traverseQueue) {
			if (traverse.inProgress) {
				continue;
			}
			FSMNodeState target = traverse.target;
			if ((target.isActive && target.container.lockedBy == null) || checkInfo.traverseWaiting) {
				break;
			}
			TraverseInfo info = new TraverseInfo {target = target, checkOnly = true, checkedContainer = aboutToLock};
			yield return FSMNodeTraverse.TraverseFromParent(info.target, info, null);
			if (info.collision) {
				Debug.Log("check: " + target.model.name + " would be in collision");
				break;
			}
			if (info.checkedContainerWouldBeLocked) {
				checkInfo.traverseWaiting = true;
				break;
			}
			Debug.Log("check: " + target.model.name + " would be available without the use of that container, continue");
		}
	}

	/// <summary>
	/// Bypasses the queue and the target logic: it goes straight to the root's default children
	/// without animations.
	/// </summary>
	public void InitialTraverse(FSMContainerState rootContainerState) {
		StartCoroutineStrict(rootContainerState.TraverseToDefaultChildren(new TraverseInfo { noAnimations = true }));
	}

	public Coroutine TraverseTo(FSMNodeState target, bool noHistory = false, bool noAnimations = false) {
		TraverseInfo info = new TraverseInfo
		{
			target = target,
			noHistory = noHistory,
			noAnimations = noAnimations
		};

		// A non-empty queue means earlier requests are still pending, so this one goes behind them
		// and starts only when a queue drain reaches it.
		if (traverseQueue.Count > 0) {
			if (info.target.fsm.logTraverseInfo) Debug.Log("Traverse queued " + FSM.GeneratePathTo(info.target.model));

			traverseQueue.Enqueue(info);
			return StartCoroutineStrict(WaitForTraverse(info));
		}

		if (info.target.fsm.logTraverseInfo) Debug.Log("Traverse to " + FSM.GeneratePathTo(info.target.model));
		return StartCoroutineStrict(Traverse(info));
	}

	private IEnumerator WaitForTraverse(TraverseInfo info) {
		while (!info.isFinished) {
			yield return null;
		}
	}

	/// <summary>
	/// Resets collision on entry, since a requeued request arrives here again with the flag from
	/// its earlier pass.
	/// </summary>
	public IEnumerator Traverse(TraverseInfo info) {
		info.collision = false;
		info.inProgress = true;

		// Nothing to do when the target is active and its container is unlocked; it returns
		// without touching the other flags.
		if (info.target.isActive && info.target.container.lockedBy == null) {
			yield break;
		}

		yield return FSMNodeTraverse.TraverseFromParent(info.target, info, null);
		if (info.collision) {
			info.collision = false;
			// The request is re-enqueued at the back with its flags reset, so the next queue drain
			// can retry it; this coroutine ends when the retry has finished.
			traverseQueue.Enqueue(info);
			info.inProgress = false;

			if (info.target.fsm.logTraverseInfo) Debug.Log("Collision while traversing to " + info.target.model.name);
			yield return WaitForTraverse(info);
		}
		else {
			info.isFinished = true;
		}
	}

	/// <summary>
	/// Holds QueueLock for its whole run. A head whose target is already active is dropped and
	/// marked finished. Any other head is dry-run first. A collision leaves it at the head and
	/// stops draining until the next lock release; otherwise its real Traverse is started without
	/// being awaited and it is dequeued, so several may run at once.
	/// </summary>
	public IEnumerator TraverseFromQueue() {
		using (QueueLock) {
			while (traverseQueue.Count > 0) {
				TraverseInfo info = traverseQueue.Peek();

				if (info.target.isActive && info.target.container.lockedBy == null) {
					if (info.target.fsm.logTraverseInfo) Debug.Log("Node from queue already active: " + info.target.model.name);
					traverseQueue.Dequeue();
					info.isFinished = true;
					continue;
				}

				if (info.collision) break;

				// checkOnly is set only around the dry run, so the real Traverse started below
				// sees it false.
				info.checkOnly = true;
				yield return FSMNodeTraverse.TraverseFromParent(info.target, info, null);
				info.checkOnly = false;
				if (info.collision) {
					if (info.target.fsm.logTraverseInfo) Debug.Log("Traverse from queue collision: " + info.target.model.name);
					info.collision = false;
					break;
				}
				if (info.target.fsm.logTraverseInfo) Debug.Log("Traverse from queue started: " + info.target.model.name);
				StartCoroutineStrict(Traverse(info));
				traverseQueue.Dequeue();
			}
		}
	}

	/// <summary>
	/// Only raises a flag; the queue is drained later, from Update.
	/// </summary>
	internal void OnLockReleased() {
		newLockReleased = true;
	}
}
