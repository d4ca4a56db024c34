using UnityEngine;

namespace Chaos.UI
{
	/// <summary>
	/// The full-screen blur shown behind a modal panel.
	/// </summary>
	public class BlurToggle : Singleton<BlurToggle>
	{
		public GameObject blur;

		public static void Toggle(bool isOn)
		{
			Instance.blur.SetActive(isOn);
		}
	}
}
