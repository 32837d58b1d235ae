using UnityEngine;

namespace ELLEDEX.CharacterCreation
{
	/// <summary>
	/// Shared data of the customization items; the skin colors are read from one texture that
	/// holds a color per skin color index.
	/// </summary>
	public static class CharacterCustomizationItemContainer
	{
		private static Texture s_skinColorTexture;

		public static Texture SkinColorTexture => s_skinColorTexture;

		public static void SetSkinColorTexture(Texture _skinColorTexture)
		{
			s_skinColorTexture = _skinColorTexture;
		}
	}
}
