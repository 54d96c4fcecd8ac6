/*
 * Writes a bound number, vector or colour into one named property of the material on this object's
 * Renderer or UI Graphic. The material is taken once in OnFirstEnable. Each update then picks the
 * Material setter from the value's runtime type, and values of other types are ignored without a
 * message.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("RenraTo/FSM/Material property binding")]
public class MaterialPropertyBinding : DataBindingBase
{

    public string propertyName;

    private Material material;

    public override bool AcceptsType(System.Type type)
    {
        // Only exact matches pass; no subclass check is possible for these value types.
        if (type != typeof(int) &&
            type != typeof(float) &&
            type != typeof(Vector2) &&
            type != typeof(Vector3) &&
            type != typeof(Vector4) &&
            type != typeof(Color) &&
            type != typeof(Color32))
            return false;

        return true;
    }

    protected override void OnFirstEnable()
    {
        var renderer = GetComponent<Renderer>();
        var graphic = GetComponent<Graphic>();

        // sharedMaterial is the material asset itself, so a change shows on every renderer that
        // uses it.
        if (renderer != null)
            material = renderer.sharedMaterial;

        // Assigned second, so when both components exist the Graphic's material wins.
        if (graphic != null)
        {
            material = graphic.materialForRendering;
        }

        // With no material the first update never runs, and later updates return at the null
        // check.
        if (material == null)
        {
            Debug.LogError("No Renderer or Graphic component found, nothing to bind to!", gameObject);
        }
        else
            UpdateBindingSource();
    }

    protected override void UpdateBinding(object value)
    {
        if (!firstEnableCompleted)
            return;

		if (value == null)
			return;

        if (material == null)
            return;

        // A missing property is only logged; the setter below still runs.
        if (!material.HasProperty(propertyName))
        {
            Debug.LogError("The material has no property named " + propertyName, gameObject);
        }

        if (value is int)
        {
            material.SetInt(propertyName, (int)value);
        }

        if (value is float)
        {
            material.SetFloat(propertyName, (float)value);
        }

        if (value is Vector4 || value is Vector3 || value is Vector2)
        {
            // Vector2 and Vector3 are widened with zeros: (1, 2) becomes (1, 2, 0, 0).
            material.SetVector(propertyName, value is Vector4 ? (Vector4)value : value is Vector3 ? (Vector4)(Vector3)value : (Vector4)(Vector2)value);
        }

        if (value is Color || value is Color32)
        {
            // Color32 channels go from 0–255 to 0–1, so 255 becomes 1.
            material.SetColor(propertyName, value is Color ? (Color)value : (Color)(Color32)value);
        }

    }
}
