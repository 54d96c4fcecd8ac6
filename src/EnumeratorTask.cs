using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a coroutine body for PSMonoBehaviour.StartCoroutineStrict: each nested IEnumerator it
/// yields (a ParallelTask too) runs to its end before the body goes on, other yields go to Unity.
/// An exception at any depth is logged and ends the task.
/// </summary>
public class EnumeratorTask
{
	private IEnumerator enumerator;

	/// <summary>
	/// The object the task runs on; ParallelTasks start their bodies on it.
	/// </summary>
	public GameObject parent;

	public EnumeratorTask(IEnumerator enumerator)
	{
		this.enumerator = enumerator;
	}

	public IEnumerator CreateInnerEnumerator()
	{
		var stack = new Stack<IEnumerator>();
		stack.Push(enumerator);

		while (stack.Count > 0)
		{
			object current;
			try
			{
				if (!stack.Peek().MoveNext())
				{
					stack.Pop();
					continue;
				}
				current = stack.Peek().Current;
			}
			catch (Exception e)
			{
				Debug.LogException(e, parent);
				yield break;
			}

			if (current is ParallelTask)
				((ParallelTask)current).parent = parent;

			if (current is IEnumerator)
				stack.Push((IEnumerator)current);
			else
				yield return current;
		}
	}
}
