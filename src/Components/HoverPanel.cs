/*
 * Hides the panel 0.3 seconds after the pointer leaves; entering again before then cancels the
 * pending hide, and only Show makes it visible.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Chaos.UI.Components
{
	public class HoverPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public GameObject panel;
		
		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			if (InvokeHandler.IsInvoking(this, Hide))
			{
				InvokeHandler.CancelInvoke(this, Hide);
			}
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			InvokeHandler.Invoke(this, Hide, 0.3f);
		}

		private void Hide()
		{
			panel.SetActive(false);
		}

		public void Show()
		{
			panel.SetActive(true);
		}
	}
}
