/*
 * A button that shows a container name and, when pressed, has ProfilePopulator load the profile
 * with that name.
 */
using TMPro;
using UnityEngine;

namespace Chaos.UI.Components
{
	public class ContainerSelectionButton : MonoBehaviour
	{
		public TextMeshProUGUI text;

		public void Setup(string container)
		{
			text.text = container;
		}

		public void OnButtonPressed()
		{
			ProfilePopulator.Instance.PopulateProfile(text.text);
		}
	}
}
