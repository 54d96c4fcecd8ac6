using System;
using UnityEngine;

namespace RenraTo {
	/// <summary>
	/// FSM transitions are necessary to freeze traversiona and hold on some 'critical moments'. 
    /// Some in game events often must stop normal sequence of some activity and switch FSM to not 'next' but to 'extra' event.
	/// Other container children can be traversed behind default node of the container in the process of some task solving.
	/// For example: if $Person is loading a map the 'Warning' and 'Disconnect' nodes will appear and the 'Person' will stay at the waiting at map node.
    /// --child-behind-parent--
	///      esc -> stop_loading -> map (disconnect)
	///      \-> waiting (warning) /
    /// --box--
	/// default -> zoom in -> zoom out
	/// /
	/// For example. When player creates a new cube its area mantains 'zooming in progress' state. If there is gun object switch in this mode (happens at projecting box into near plane) then gun fallbacks to crosshair and works with zooming to accept another grid of inputs.      
	/// </summary>
	[Serializable]
	public class FSMTransition : PSScriptableObject
	{
		/// <summary>
		/// A transition is directed from one node to another; FSMContainer.GetTransition matches
		/// both ends exactly.
		/// </summary>
		public FSMNode from;
		public FSMNode to;
	}
}
