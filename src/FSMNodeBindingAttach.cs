/// <summary>
/// A component that is not on the same GameObject as the node, but a child of it!
/// </summary>
public abstract class FSMNodeBindingAttach : FSMNodeBinding
{
	public override bool InitializeBinding(FSM fsm)
	{
		// A false result with a matching FSM means this binding has no source of its own, so it is
		// hooked to a parent instead.
		bool successful = base.InitializeBinding(fsm);
		//We are a child binding... try to find the parent node
		if (!successful && sourceFSM == fsm)
		{
			// Includes inactive parents and this object itself; the nearest binding that has a
			// source wins.
			FSMNodeBinding[] parents = transform.GetComponentsInParent<FSMNodeBinding>(true);

			foreach (FSMNodeBinding parent in parents)
			{
				if (parent.source == null)
					continue;

				parent.attachedBindings.Add(this);
				break;
			}
		}
		return successful;
	}
}
