using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("RenraTo/FSM/Set active node binding")]
/// <summary>
/// Keeps the GameObject active when the node is, if the component is active!
/// </summary>
public class FSMSetActiveNodeBinding : FSMNodeBinding
{
	private Animator animator;
	public bool inverse;

	public override void UpdateInEditor(bool isActive)
	{
		// XOR with inverse: an inverse object is shown exactly when the node is inactive.
		gameObject.SetActive(isActive ^ inverse);
	}

	public override bool InitializeBinding(FSM fsm)
	{
		bool successful = base.InitializeBinding(fsm);
		animator = GetComponent<Animator>();
		// Only a binding the base accepted has a state in this FSM.
		if (successful)
			gameObject.SetActive(sourceState.isActive ^ inverse);
		return successful;
	}

	public override IEnumerator OnEnter(bool noAnimations)
	{
		// Activated first even when inverse, so the Animator can play while the object is visible.
		gameObject.SetActive(true);

		if (animator != null && gameObject.activeInHierarchy)
		{
			if (noAnimations)
			{
				// Play jumps straight to the end state without a transition.
				if (!inverse)
					animator.Play("Enter");
				else
					animator.Play("Exit");
			}
			else
			{
				if (!inverse)
					animator.SetTrigger("Enter");
				else
					animator.SetTrigger("Exit");

				// Two frames are skipped before polling because IsInTransition can still be false
				// right after SetTrigger.
				yield return null;//wait for transition to start - on very laggy devices this might take 2 frames
				yield return null;
				// Waits for the layer-0 transition and then for the current state to reach one
				// full loop; a looping state would hold the FSM until that point.
				while (animator.IsInTransition(0) || animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
					yield return null;
			}
		}
	}

	public override void OnEnterFinished()
	{
		// Final visibility is applied only once the animation is done.
		gameObject.SetActive(!inverse);
	}

	public override IEnumerator OnExit(bool noAnimations)
	{
		gameObject.SetActive(true);
		if (animator != null && gameObject.activeInHierarchy)
		{
			if (noAnimations)
			{
				if (!inverse)
					animator.Play("Exit");
				else
					animator.Play("Enter");
			}
			else
			{
				if (!inverse)
					animator.SetTrigger("Exit");
				else
					animator.SetTrigger("Enter");

				yield return null;//wait for transition to start - on very laggy devices this might take 2 frames
				yield return null;
				while (animator.IsInTransition(0) || animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
					yield return null;
			}
		}
	}

	public override void OnExitFinished()
	{
		gameObject.SetActive(inverse);
	}
}
