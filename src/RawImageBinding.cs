/*
 * Shows a bound Texture, or any subclass of it, in the RawImage on this object.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("RenraTo/FSM/Raw image data binding")]
[RequireComponent(typeof(RawImage))]
public class RawImageBinding : DataBindingBase
{

    private RawImage image;

    public override bool AcceptsType(System.Type type)
    {
        return typeof(Texture).IsAssignableFrom(type);

    }

    protected override void OnFirstEnable()
    {
        // Fetched before the first update, which UpdateBinding needs.
        image = GetComponent<RawImage>();

        UpdateBindingSource();
    }

	protected override void UpdateBinding(object value)
	{
        if (!firstEnableCompleted)
            return;

		if (value == null)
			return;

		// Values of any other type are logged and leave the current texture in place.
		if (!(value is Texture))
		{
			Debug.LogError("Only can bind to texture", gameObject);
			return;
		}

		image.texture = (Texture)value;
	}
}
