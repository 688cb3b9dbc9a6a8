using UnityEngine;

namespace BrivaRo.PickupManager
{
	public static class Generic
	{
		/// <summary>
		/// Parents child under parent, at the parent's position. With no parent the child stays where it is, at the root.
		/// </summary>
		public static void ObjectAttach( Transform child, Transform parent )
		{
			if( parent == null )
			{
				return;
			}
			child.parent = parent;
			// Moves the child onto the parent; parenting alone keeps its world position.
			child.position = parent.position;
		}
	}
}
