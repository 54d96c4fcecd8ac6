/*
 * Page components find their FSM and bound node in Awake; the generic version also exposes the
 * FSM's generated hierarchy as T.
 */
using UnityEngine;

namespace RenraTo {

	public class FSMPage : PSMonoBehaviour {
		protected FSM fsm;

		[System.NonSerialized]
		[HideInInspector]
		public FSMNode node;

		protected override void Awake () {
			base.Awake();
			fsm = FSM.FindFSM (transform);
			if (fsm == null) {
				Debug.LogWarning ("This FSMPage wont work without an FSM in parent hierarchy.", gameObject);
				return;
			}

			// node stays null if this GameObject has no FSMNodeBinding.
			var b = GetComponent<FSMNodeBinding>();
			if (b != null) {
				node = b.source;
			}

		}
	}

	public class FSMPage<T> : FSMPage where T : FSMHierarchy {
		protected T fsmHierarchy;

		protected override void Awake () {
			base.Awake();
			if (fsm == null)
				return;
			var h = fsm.generatedHierarchy;
			// A null or wrongly typed hierarchy logs an error and leaves fsmHierarchy null.
			if (h is T) {
				fsmHierarchy = (T)h;
			} else  {
				Debug.LogError ("FSM hierarchy type does not match the FSMPage template parameter.", gameObject);
			}
		}
	}

}
