using UnityEngine;

namespace RenraTo {
	/// <summary>
	/// This class must be attached to dynamically instantiated gameobjects who are using FSM 
	/// to change their state. Since all bindings are tracked down by source FSM this component 
	/// will tell FSM that this object wants bindings to be processed and setup during awake and ondestroy phases. 
	/// </summary>
	public class FSMPrefab : PSMonoBehaviour {

		private FSM sourceFSM;

		/// <summary>
		/// Lets objects created at runtime register their bindings with the nearest FSM above them.
		/// </summary>
		protected override void Awake() {
			base.Awake();
			sourceFSM = FSM.FindFSM(transform);
			if (sourceFSM != null) {
				sourceFSM.InitializeTransform(transform);
			}
		}

		/// <summary>
		/// Uses the FSM found in Awake; with no FSM above the object both steps do nothing.
		/// </summary>
		void OnDestroy()
		{
			if (sourceFSM != null) {
				sourceFSM.DeinitializeTransform(transform);
			}
		}	
	}
}
