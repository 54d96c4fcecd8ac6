using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A script that will be enabled when the attached node is active. Note that the underlying link will always work, even when the script is disabled!
/// It is a MonoBehaviour that must be added to a GameObject!
/// </summary>
public abstract class FSMBoundScriptBase : FSMNodeBinding
{
	public override bool InitializeBinding(FSM fsm)
	{
		// Enabled only while its node is active, so the script runs only between OnEnter and
		// OnExit, also when it arrives in an FSMPrefab under an active node.
		bool successful = base.InitializeBinding(fsm);
		enabled = successful && sourceState.isActive;
		return successful;
	}

	public override IEnumerator OnEnter(bool noAnimations)
	{
		enabled = true;
		yield break;
	}

	public override IEnumerator OnExit(bool noAnimations)
	{
		enabled = false;
		yield break;
	}
}
