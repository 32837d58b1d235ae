using System;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.CharacterCreation
{
	/// <summary>
	/// The look of a customized character: the chosen pieces, the skin color and the body scale.
	/// Saved per player by the SaveLoadManager.
	/// </summary>
	[Serializable]
	public class CharacterCustomizationSaveData
	{
		[SerializeField]
		private List<string> m_liCustomizationPieceGuids = new List<string>();

		[SerializeField]
		private int m_iSkinColorIndex = 0;

		[SerializeField]
		private Vector3 m_v3BodyScale = Vector3.one;

		public List<string> liCustomizationPieceGuids => m_liCustomizationPieceGuids;

		public int iSkinColorIndex
		{
			get => m_iSkinColorIndex;
			set => m_iSkinColorIndex = value;
		}

		public Vector3 v3BodyScale
		{
			get => m_v3BodyScale;
			set => m_v3BodyScale = value;
		}
	}
}
