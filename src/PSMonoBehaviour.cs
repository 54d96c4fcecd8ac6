/*
 * Base MonoBehaviour and ScriptableObject types serialized through FullInspector's FullSerializer
 * backend.
 */
using FullInspector;
using FullInspector.Internal;
using FullSerializer;
using System.Collections;
using UnityEngine;

public class PSMonoBehaviour : BaseBehavior<FullInspector.FullSerializerSerializer>
{
	/// <summary>
	/// Wraps the enumerator in an EnumeratorTask tied to this GameObject and starts that task's
	/// inner enumerator as the coroutine.
	/// </summary>
	public new Coroutine StartCoroutineStrict(IEnumerator enumerator)
	{
		var task = new EnumeratorTask(enumerator);
		task.parent = gameObject;

		return StartCoroutine(task.CreateInnerEnumerator());
	}

	/// <summary>
	/// Runs FullInspector's awake-time deserialization on demand.
	/// </summary>
	public void ForceDeserialize()
	{
		fiSerializationManager.OnUnityObjectAwake<FullInspector.FullSerializerSerializer>(this);
	}
}

public class PSScriptableObject : BaseScriptableObject<FullInspector.FullSerializerSerializer>
{

}
