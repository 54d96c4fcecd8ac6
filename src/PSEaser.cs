/*
 * Plays UI enter and exit animations for a state-machine node attachment. PSEaser holds lists of
 * ease steps, and OnEnter and OnExit run every step of the chosen list at once through one
 * ParallelTask that finishes when all are done. Each PSEaseBase subclass uses DOTween to animate
 * one property: the RectTransform's local position, z rotation or scale, or a CanvasGroup's alpha.
 * Init records each step's starting state. Easing in animates from the offset state back to that
 * recorded state, and easing out goes the other way. useTimeScale decides whether delays and
 * tweens follow Time.timeScale or real time.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PSEaser : FSMNodeBindingAttach
{
	public List<PSEaseBase> easeIns = new List<PSEaseBase>();
	public List<PSEaseBase> easeOuts = new List<PSEaseBase>();

	public bool useEaseInsForOuts = false;

	bool initialized;
	public bool useTimeScale;

	protected override void Awake()
	{
		base.Awake();
		InitializeEaser();
	}

	/// <summary>
	/// The guard means the calls from Awake, OnEnter and OnExit initialize each ease only once.
	/// </summary>
	void InitializeEaser()
	{
		if (initialized)
			return;
		// Runs FullInspector's awake-time deserialization first, so the ease lists hold their
		// serialized entries before Init reads them.
		ForceDeserialize();

		foreach (var ease in easeIns)
		{
			// The cast needs a RectTransform. Originals are captured from the transform's state at
			// this first initialization.
			ease.Init(this, (RectTransform)transform);
		}
		foreach (var ease in easeOuts)
		{
			ease.Init(this, (RectTransform)transform);
		}
		initialized = true;
	}

	public override IEnumerator OnEnter(bool noAnimations)
	{
		InitializeEaser();
		if (easeIns.Count == 0)
			yield break;
		var task = new ParallelTask();
		foreach (var ease in easeIns)
		{
			task.AddEnumeratorTask(ease.EaseFunc(true));
		}
		yield return task;
	}

	public override IEnumerator OnExit(bool noAnimations)
	{
		InitializeEaser();
		List<PSEaseBase> easeList;
		// With this flag set, exit replays the enter steps in the outward direction, through
		// EaseFunc(false).
		if (useEaseInsForOuts)
			easeList = easeIns;
		else
			easeList = easeOuts;

		if (easeList.Count == 0)
			yield break;

		var task = new ParallelTask();
		foreach (var ease in easeList)
		{
			task.AddEnumeratorTask(ease.EaseFunc(false));
		}
		yield return task;
	}
}


public abstract class PSEaseBase
{
	public float easeDuration = 1f;
	public Ease easeType = Ease.InOutQuad;
	public float delay = 0f;
	protected RectTransform parent;
	protected PSEaser easer;

	public abstract IEnumerator EaseFunc(bool easeIn);

	public virtual void Init(PSEaser easer, RectTransform parent)
	{
		this.easer = easer;
		this.parent = parent;
	}

}

public class PSEasePosition : PSEaseBase
{
	Vector2 originalPosition;

	public override IEnumerator EaseFunc(bool easeIn)
	{
		// Snaps to the start pose at once, so the element holds it during the delay.
		if (easeIn)
			parent.localPosition = originalPosition + relativePosition;
		else
			parent.localPosition = originalPosition;

		if (delay > 0f)
		{

			if (easer.useTimeScale)
				yield return new WaitForSeconds(delay);
			else
				yield return new WaitForSecondsRealtime(delay);
		}

		// Resets to the original so the relative move is measured from it. With From(true), an
		// ease-in starts at original + relativePosition and ends at original.
		parent.localPosition = originalPosition;

		var tweener = parent.DOLocalMove(relativePosition, easeDuration,false);
		if (easeIn)
			tweener.From(true);

		// SetUpdate(true) makes the tween independent of Time.timeScale, matching the real-time
		// delay above.
		tweener.SetUpdate(!easer.useTimeScale).SetRelative().SetEase(easeType);

		yield return tweener.WaitForCompletion();
	}

	public Vector2 relativePosition;


	public override void Init(PSEaser easer, RectTransform parent)
	{
		base.Init(easer, parent);
		originalPosition = parent.localPosition;
	}
}

public class PSEaseRotation : PSEaseBase
{
	float originalRotation;

	public float relativeRotation;
	public override IEnumerator EaseFunc(bool easeIn)
	{
		if (easeIn)
		parent.localRotation = Quaternion.Euler(0f, 0f, originalRotation + relativeRotation);
		else
			parent.localRotation = Quaternion.Euler(0f, 0f, originalRotation);

		if (delay > 0f)
		{

			if (easer.useTimeScale)
				yield return new WaitForSeconds(delay);
			else
				yield return new WaitForSecondsRealtime(delay);
		}

		float currentRotation = originalRotation;

		// Tweens a local float by relativeRotation and writes it as a z-only Euler rotation, so x
		// and y rotation become zero.
		var tweener = DOTween.To(() => currentRotation, rot => {
			currentRotation = rot;
			parent.localRotation = Quaternion.Euler(0f, 0f, rot);
		}, relativeRotation, easeDuration);

		tweener.SetUpdate(!easer.useTimeScale);

		if (easeIn)
			tweener.From(true);

		tweener.SetRelative().SetEase(easeType);

		yield return tweener.WaitForCompletion();
	}

	public override void Init(PSEaser easer, RectTransform parent)
	{
		base.Init(easer, parent);
		originalRotation = parent.localRotation.eulerAngles.z;
	}
}

public class PSEaseScale : PSEaseBase
{
	Vector3 originalScale;

	public Vector3 absoluteScale;

	public override IEnumerator EaseFunc(bool easeIn)
	{
		if (easeIn)
			parent.localScale = absoluteScale;
		else
			parent.localScale = originalScale;

		if (delay > 0f)
		{

			if (easer.useTimeScale)
				yield return new WaitForSeconds(delay);
			else
				yield return new WaitForSecondsRealtime(delay);
		}

		parent.localScale = originalScale;

		// Scale is absolute, not relative. With From(), an ease-in goes from absoluteScale to
		// originalScale, and an ease-out goes from originalScale to absoluteScale.
		var tweener = parent.DOScale(absoluteScale, easeDuration);
		tweener.SetUpdate(!easer.useTimeScale);

		if (easeIn)
			tweener.From();

		tweener.SetEase(easeType);

		yield return tweener.WaitForCompletion();
	}

	public override void Init(PSEaser easer, RectTransform parent)
	{
		base.Init(easer, parent);
		originalScale = parent.localScale;
	}
}

public class PSEaseAlpha : PSEaseBase
{
	public float inAlpha = 1f;
	public float outAlpha = 0f;

	CanvasGroup group;

	public override IEnumerator EaseFunc(bool easeIn)
	{
		if (easeIn)
			group.alpha = outAlpha;
		else
			group.alpha = inAlpha;

		if (delay > 0f)
		{

			if (easer.useTimeScale)
				yield return new WaitForSeconds(delay);
			else
				yield return new WaitForSecondsRealtime(delay);
		}

		// The getter starts at inAlpha and the tween targets outAlpha. From() reverses this, so an
		// ease-in fades from outAlpha to inAlpha.
		float currentAlpha = inAlpha;

		var tweener = DOTween.To(() => currentAlpha, alpha => {
			currentAlpha = alpha;
			group.alpha = alpha;
		}, outAlpha, easeDuration);

		tweener.SetUpdate(!easer.useTimeScale);

		if (easeIn)
			tweener.From();

		tweener.SetEase(easeType);

		yield return tweener.WaitForCompletion();
	}


	public override void Init(PSEaser easer, RectTransform parent)
	{
		base.Init(easer, parent);
		// Adds a CanvasGroup when none exists, so alpha applies to the element and its children.
		group = parent.GetComponent<CanvasGroup>();
		if (group == null)
			group = parent.gameObject.AddComponent<CanvasGroup>();
	}
}
