using TMPro;
using UnityEngine;

namespace Chaos.UI.Components
{
	/// <summary>
	/// Everything is pooled by default! Use some other type of event to destroy this popup element to properly re-pool it.
	/// </summary>
	public class PopupElement : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI text;

		public void SetText(string text)
		{
			this.text.text = text;
			// The element is activated here, so a pooled, inactive element becomes visible again.
			gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Tells PopupHandler when this element is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			PopupHandler.OnDestroyed(this);
		}
	}
}
