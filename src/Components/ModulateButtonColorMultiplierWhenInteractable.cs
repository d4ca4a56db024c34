/*
 * While the attached Button is interactable, pulses its color multiplier between 1 and 5, taking
 * timeToTake seconds for each rise or fall, and puts it back to 1 once the button stops being
 * interactable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Chaos.UI.Components
{
	public class ModulateButtonColorMultiplierWhenInteractable : MonoBehaviour
	{
		private Button button;
		private ColorBlock colorBlock;
		[SerializeField] private float timeToTake = 1;

		private bool isModulating, direction;
		private float timeTaken;

		private void Awake()
		{
			button = GetComponent<Button>();
			// The ColorBlock is cached once and reassigned every frame, so color changes made to
			// the button elsewhere after Awake get overwritten.
			colorBlock = button.colors;
		}

		private void Update()
		{
			if (!button.IsInteractable())
			{
				if (isModulating)
				{
					colorBlock.colorMultiplier = 1;
					button.colors = colorBlock;
					isModulating = false;
				}

				return;
			}
			
			if (!isModulating)
			{
				timeTaken = 0;
				direction = false;
				isModulating = true;
			}

			timeTaken += Time.deltaTime;

			var division = Mathf.InverseLerp(0, timeToTake, timeTaken);

			colorBlock.colorMultiplier = !direction ? Mathf.Lerp(1, 5, division) : Mathf.Lerp(5, 1, division);
			button.colors = colorBlock;

			// At the end of each leg the direction flips and the timer restarts; with timeToTake =
			// 1 the multiplier rises from 1 to 5 in one second, then falls back.
			if (division >= 1)
			{
				direction = !direction;
				timeTaken = 0;
			}
		}
	}
}
