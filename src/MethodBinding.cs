/*
 * Finds a method by name on the owner's current source and calls it. InitParameters sets the owner
 * and the expected parameter types. UpdateBinding looks up the method and decides whether Invoke
 * appends one extra trailing argument, the parent list item's data source. Invoke then calls the
 * method on the current source.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

[Serializable]
public class MethodBinding
{
	public string methodName;

	public Type[] parameterTypes{get;private set;}

	private MethodInfo methodInfo;

	public DataBindingBase parent{get; private set;}

	private bool useListBoxItemParameter;

	public void InitParameters(DataBindingBase parent, params Type[] parameterTypes)
	{
		this.parent = parent;
		this.parameterTypes = parameterTypes;
	}

	public void UpdateBinding()
	{
		if (parent.currentSource == null)
			return;

		// Cached after the first lookup, and looked up again for a source of another type.
		if (methodInfo == null || !methodInfo.DeclaringType.IsInstanceOfType(parent.currentSource))
			methodInfo = parent.currentSource.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.Instance);

		// Example: with parameterTypes { bool }, a method taking two parameters gets the toggle
		// state and then the list item's data source.
		useListBoxItemParameter = methodInfo != null && (methodInfo.GetParameters().Length == parameterTypes.Length + 1);
	}

	public void Invoke(params object[] parameters)
	{
		if (methodInfo != null)
		{
			var list = new List<object>(parameters);
			// Without a parent list item nothing is appended, even if the method expects the extra
			// parameter.
			if ((parent.parentListBoxItem != null) && useListBoxItemParameter)
				list.Add(parent.parentListBoxItem.dataSource);


			// An empty list is passed as null, as reflection expects for a method with no
			// parameters.
			if (list.Count > 0)
				methodInfo.Invoke(parent.currentSource, list.ToArray());
			else
				methodInfo.Invoke(parent.currentSource, null);

		}
	}
}
