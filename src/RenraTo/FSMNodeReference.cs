/*
 * Serializable node and FSM pair that resolves the node's runtime state, or null without an FSM.
 */
using System;
using UnityEngine;

namespace RenraTo {
	[Serializable]
	public class FSMNodeReference {
		public FSMNode node;
		public FSM fsm;

		public FSMNodeState state { get {
			if (fsm == null)
				return null;
			return fsm.GetState(node);
		} }
	}
}
