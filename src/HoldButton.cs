using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// A button that tells when it is pressed and when it is released.
/// </summary>
public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public UnityEvent onDown = new UnityEvent();
	public UnityEvent onUp = new UnityEvent();

	public void OnPointerDown(PointerEventData eventData)
	{
		onDown.Invoke();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		onUp.Invoke();
	}
}
