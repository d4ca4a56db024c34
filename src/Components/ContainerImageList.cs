using UnityEngine;

namespace Chaos.UI
{
	/// <summary>
	/// The pictures of loot containers, each texture named after its container.
	/// </summary>
	public class ContainerImageList : Singleton<ContainerImageList>
	{
		public Texture2D[] images;

		/// <summary>
		/// Returns the image whose name equals containerName, or null when there is none.
		/// </summary>
		public static Texture2D Find(string containerName)
		{
			foreach (var image in Instance.images)
			{
				if (image.name == containerName)
				{
					return image;
				}
			}

			return null;
		}
	}
}
