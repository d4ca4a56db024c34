/*
 * Keeps this RectTransform's width equal to its parent's width, minus the horizontal padding of
 * the parent's VerticalLayoutGroup when there is one, and leaves the height alone. It also runs in
 * edit mode, checks about three times a second, and writes sizeDelta only when the target width
 * has changed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Chaos.UI.Components
{
	[ExecuteInEditMode]
	public class HorizontalScaleToParent : MonoBehaviour
	{
		[SerializeField] private RectTransform _rectTransform;
		[SerializeField] private RectTransform _parentRectTransform;
		[SerializeField] private VerticalLayoutGroup _verticalLayoutGroup;

		private float lastTargetWidth;
		private float nextCheckTime;
		private const float UPDATE_TICK = 0.333f;
		
		private void OnEnable()
		{
			// Resetting the cached width and the timer makes the first Update after enabling
			// resize at once.
			lastTargetWidth = 0;
			nextCheckTime = 0;
			// OnEnable replaces the serialized references with the current parent, its layout
			// group and this object's own RectTransform.
			_parentRectTransform = transform.parent as RectTransform;
			_verticalLayoutGroup = _parentRectTransform.GetComponent<VerticalLayoutGroup>();
			_rectTransform = GetComponent<RectTransform>();
		}

		private void Update()
		{
			var time = Time.time;
			if (time > nextCheckTime)
			{
				CheckUpdate();
				nextCheckTime = time + UPDATE_TICK;
			}
		}

		private void CheckUpdate()
		{
			// Without a VerticalLayoutGroup the full parent width is used; with one, its left and
			// right padding are taken off.
			var width = _parentRectTransform.rect.width - ((_verticalLayoutGroup?.padding?.left ?? 0) + (_verticalLayoutGroup?.padding?.right ?? 0));
			if (width != lastTargetWidth)
			{
				_rectTransform.sizeDelta = new Vector2(width, _rectTransform.sizeDelta.y);
				lastTargetWidth = width;
			}
		}
	}
}
