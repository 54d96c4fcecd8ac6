/*
 * Asset holding a hash; FSMPage<T> expects a subtype of it.
 */
using UnityEngine;

using RenraTo;

namespace RenraTo {
	public class FSMHierarchy : PSScriptableObject {
		public int hash;
	}
}
