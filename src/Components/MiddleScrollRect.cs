using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Chaos.UI
{
	/// <summary>
	/// The grid's scroll view. It scrolls with the middle mouse button only, since the left button
	/// selects and drags nodes. ScrollRect itself scrolls only for the left button, so a middle drag
	/// is passed on as a left one and the event is set back afterwards for later handlers.
	/// </summary>
	public class MiddleScrollRect : ScrollRect
	{
		public override void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Middle) return;

			eventData.button = PointerEventData.InputButton.Left;
			try
			{
				base.OnBeginDrag(eventData);
			}
			finally
			{
				eventData.button = PointerEventData.InputButton.Middle;
			}
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Middle) return;

			eventData.button = PointerEventData.InputButton.Left;
			try
			{
				base.OnDrag(eventData);
			}
			finally
			{
				eventData.button = PointerEventData.InputButton.Middle;
			}
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Middle) return;

			eventData.button = PointerEventData.InputButton.Left;
			try
			{
				base.OnEndDrag(eventData);
			}
			finally
			{
				eventData.button = PointerEventData.InputButton.Middle;
			}
		}
	}
}
