using System;
using FullInspector;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Sets the corresponding sprite in EnumSprite to the bound enum.
/// Only one way binding!
/// </summary>
public class EnumSpriteBinding : DataBindingBase
{
	private MonoBehaviour enumSprite;
	private PropertyInfo currentValueInfo;

	public override bool AcceptsType(System.Type type)
	{
		return type.IsEnum;
	}

	protected override void OnFirstEnable()
	{
		MonoBehaviour[] mbs = GetComponents<MonoBehaviour>();
		foreach (MonoBehaviour mb in mbs)
		{
			System.Type type = mb.GetType();

			if (type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof (EnumSprite<>))
			{
				enumSprite = mb;
				// The last matching EnumSprite component on the object is used.
				currentValueInfo = type.GetProperty("currentValue");
			}
		}

		if (enumSprite == null)
		{
			Debug.LogError("Could not find an EnumSprite component!", gameObject);
		}

		UpdateBindingSource();
	}

	[InspectorButton]
	protected override void UpdateBinding(object value)
	{
		if (!firstEnableCompleted)
			return;

		//The EnumSprite class has a SpriteSelectAnimator, which will update the shown sprite when currentValue is changed
		if (currentValueInfo != null && value != null)
		{
			currentValueInfo.SetValue(enumSprite, value, null);
		}
	}
}
