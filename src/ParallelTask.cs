using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Yielded from a strict coroutine: runs all added bodies side by side, each as its own
/// EnumeratorTask, and holds the yielding coroutine until the last one has finished.
/// </summary>
public class ParallelTask : IEnumerator
{
	private List<IEnumerator> enumerators = new List<IEnumerator>();
	private bool started;
	private int running;

	/// <summary>
	/// Set by the EnumeratorTask that yields this task; the bodies run on its MonoBehaviour.
	/// </summary>
	internal GameObject parent;

	public void AddEnumeratorTask(IEnumerator enumerator)
	{
		enumerators.Add(enumerator);
	}

	public bool IsEmpty()
	{
		return enumerators.Count == 0;
	}

	public object Current
	{
		get { return null; }
	}

	/// <summary>
	/// The first call starts every body; true while any of them is still running.
	/// </summary>
	public bool MoveNext()
	{
		if (!started)
		{
			started = true;
			MonoBehaviour runner = parent.GetComponent<MonoBehaviour>();
			running = enumerators.Count;
			foreach (var e in enumerators)
			{
				var task = new EnumeratorTask(e);
				task.parent = parent;
				runner.StartCoroutine(RunBody(task));
			}
		}
		return running > 0;
	}

	private IEnumerator RunBody(EnumeratorTask task)
	{
		yield return task.CreateInnerEnumerator();
		running--;
	}

	public void Reset()
	{
	}
}
