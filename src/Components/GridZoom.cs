/*
 * Zooms the scroll view's content with the mouse wheel or keypad plus and minus, changing its
 * local scale only while the pointer is over the parent MiddleScrollRect.
 */
using Chaos.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Chaos.UI.Components
{
	public class GridZoom : MonoBehaviour
	{
		private MiddleScrollRect scrollView;
		private RectTransform scrollViewTr;
		public float minZoom = 0.5f, maxZoom = 2.0f, keypadZoomSpeed = 0.03f;

		private void Awake()
		{
			scrollView = GetComponentInParent<MiddleScrollRect>();
			scrollViewTr = scrollView.transform as RectTransform;
		}

		private void Update()
		{
			var v = Input.GetAxis("Mouse ScrollWheel");
			// The wheel step is capped at the keypad speed, so a wheel delta of 0.1 becomes 0.03
			// and both inputs zoom at the same rate per frame.
			v = Mathf.Clamp(v, -keypadZoomSpeed, keypadZoomSpeed);
			
			// Support keypad zoom
			if (v == 0)
			{
				// Holding both keys sums to zero, so nothing changes.
				v = (Input.GetKey(KeyCode.KeypadPlus) ? keypadZoomSpeed : 0) + (Input.GetKey(KeyCode.KeypadMinus) ? -keypadZoomSpeed : 0);
			}

			if (v != 0)
			{
				// The mouse position is mapped into the scroll view's local space, and zooming is
				// skipped when the pointer is outside its rect.
				if (scrollViewTr.rect.Contains(scrollViewTr.InverseTransformPoint(Input.mousePosition)))
				{
					// Uniform scale, kept between minZoom and maxZoom; z stays 1.
					var scale = ((Vector2)(scrollView.content.localScale + Vector3.one * v)).Clamp(minZoom, maxZoom);
					scrollView.content.localScale = new Vector3(scale.x, scale.y, 1);
				}
			}
		}
	}
}
