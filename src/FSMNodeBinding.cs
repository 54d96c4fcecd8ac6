using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

/// <summary>
/// Connects a single or a list of components to a node
/// </summary>
public abstract class FSMNodeBinding : PSMonoBehaviour
{
	[FormerlySerializedAs("target")]
	public FSMNode source;

	public bool isBlockingEnter; //If true, the FSM will wait until OnEnter is finished before calling OnExit on the other nodes
	public bool isBlockingExit; //If true, the FSM will wait until OnExit is finished before the next FSM transition is executed, if this node is not the new target
	public bool isBlockingExitToParent; //If true, the FSM will wait until OnExit is finished before the next FSM transition is executed, if this node is not a target in any way, OR the node is no longer active!
	public UnityEvent onRefreshEvent;

	//Attached components don't have a source set and only the parent will set context
	protected FSM sourceFSM = null;
	internal List<FSMNodeBindingAttach> attachedBindings = new List<FSMNodeBindingAttach>();

	public FSMNodeState sourceState
	{
		get
		{
			// Looked up on every access, so it always reflects the FSM's current state for this
			// node; logs but still returns null when the node has no state.
			FSMNodeState state = sourceFSM.GetState(source);
			if (state == null)
				Debug.LogError("Cannot get state!", gameObject);
			return state;
		}
	}

	/// <summary>
	/// Returns true only when this binding belongs to the given FSM and has a source node; only
	/// then is it added to that node's bindings.
	/// </summary>
	public virtual bool InitializeBinding(FSM fsm)
	{
		if (sourceFSM == null)
		{
			// The owning FSM is found once by walking up the hierarchy and then cached.
			sourceFSM = FSM.FindFSM(transform);
		}

		if (sourceFSM == null)
			Debug.LogError("No FSM parent found", gameObject);
		// Called for every FSM in the scene; bindings under a different FSM must opt out here.
		if (fsm != sourceFSM)
			return false;

		if (source == null)
		{
			// Attach bindings legitimately have no source and are linked through a parent binding
			// instead, so they are neither disabled nor reported.
			if (!(this is FSMNodeBindingAttach))
			{
				enabled = false;
				Debug.LogError("UI Binding target cannot be null", gameObject);
			}
			return false; //The node cannot do anything then
		}

		sourceFSM.GetState(source).bindings.Add(this);
		return true;
	}

	/// <summary>
	/// Called every time in the editor (even if not in playmode!). The state is the state the FSM will be if it is already running
	/// </summary>
	/// <param name="isActive"></param>
	public virtual void UpdateInEditor(bool isActive)
	{
	}

	/// <summary>
	/// The returned coroutine may be waited on by the FSM when isBlockingEnter is set.
	/// </summary>
	public abstract IEnumerator OnEnter(bool noAnimations);
	/// <summary>
	/// Called before OnEnter on the other states is called
	/// </summary>
	public virtual void OnEnterFinished()
	{
	}

	public abstract IEnumerator OnExit(bool noAnimations);
	public virtual void OnExitFinished()
	{
	}

	public void OnRefresh()
	{
		onRefreshEvent.Invoke();
	}
}
