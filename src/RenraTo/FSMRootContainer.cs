/*
 * Root model container that walks the whole model tree, setting each node's container and each
 * child container's parent node.
 */
using System;

namespace RenraTo {
	/// <summary>
	/// Undestandable from name.
	/// </summary>
	[Serializable]
	public class FSMRootContainer : FSMContainer {
		private bool initialized = false;

		public void InitializeContainer(FSMContainer container) {
			foreach (FSMNode node in container.nodes) {
				InitializeNode(node);
				node.container = container;
			}
		}

		public void InitializeNode(FSMNode node) {
			foreach (FSMContainer child in node.containers) {
				InitializeContainer(child);

				child.parent = node;
			}
		}

		public void Initialize() {
			InitializeContainer(this);
			initialized = true;
		}

		/// <summary>
		/// Skips the walk once Initialize has run on this instance.
		/// </summary>
		public void InitializeIfNecessary() {
			if (!initialized)
				Initialize();
		}
	}
}
