using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Chaos.UI
{
	/// <summary>
	/// Shows its text in the shared tooltip object at the pointer while the pointer is over this
	/// object. An empty text shows nothing.
	/// </summary>
	public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public string tooltip;

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (string.IsNullOrEmpty(tooltip))
			{
				return;
			}

			var template = PopupHandler.TooltipTemplate;
			template.GetComponentInChildren<TextMeshProUGUI>(true).text = tooltip;

			// Placed at the pointer and drawn above its siblings.
			template.transform.position = new Vector3(eventData.position.x, eventData.position.y, template.transform.position.z);
			template.transform.SetAsLastSibling();
			template.SetActive(true);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			PopupHandler.TooltipTemplate.SetActive(false);
		}
	}
}
