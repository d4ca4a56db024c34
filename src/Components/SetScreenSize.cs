using UnityEngine;

namespace Chaos.UI
{
	/// <summary>
	/// Sits on the root canvas and holds its UI scale factor, which connection curves use to turn
	/// screen units into canvas units.
	/// </summary>
	public class SetScreenSize : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so it refers to the last instance that woke.
		/// </summary>
		public static SetScreenSize Size { get; private set; }

		public float UIScale = 1f;

		private void Awake()
		{
			Size = this;
		}
	}
}
