using System;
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
		public override void OnBeginDrag(PointerEventData eventData) => AsLeftButton(eventData, base.OnBeginDrag);

		public override void OnDrag(PointerEventData eventData) => AsLeftButton(eventData, base.OnDrag);

		public override void OnEndDrag(PointerEventData eventData) => AsLeftButton(eventData, base.OnEndDrag);

		private static void AsLeftButton(PointerEventData eventData, Action<PointerEventData> handler)
		{
			if (eventData.button != PointerEventData.InputButton.Middle) return;

			eventData.button = PointerEventData.InputButton.Left;
			try
			{
				handler(eventData);
			}
			finally
			{
				eventData.button = PointerEventData.InputButton.Middle;
			}
		}
	}
}
