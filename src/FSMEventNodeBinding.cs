using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

[AddComponentMenu("RenraTo/FSM/Event node binding")]
/// <summary>
/// Invokes an event when a node is entered or exited
/// </summary>
public class FSMEventNodeBinding : FSMNodeBinding
{
	public UnityEvent onEnterEvent;
	public UnityEvent onExitEvent;

	/// <summary>
	/// Completes in the same frame, so a blocking enter adds no delay.
	/// </summary>
	public override IEnumerator OnEnter(bool noAnimations)
	{
		onEnterEvent.Invoke();
		yield break;
	}

	public override IEnumerator OnExit(bool noAnimations)
	{
		onExitEvent.Invoke();
		yield break;
	}
}
