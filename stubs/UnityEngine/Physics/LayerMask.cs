// Stand-in for the Unity engine: LayerMask and the 32 named layers.
namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly string[] s_arLayerNames = CreateDefaultNames();

		private int m_Mask;

		public int value
		{
			get => m_Mask;
			set => m_Mask = value;
		}

		public static implicit operator int(LayerMask _mask) => _mask.m_Mask;

		public static implicit operator LayerMask(int _iMask) => new LayerMask { m_Mask = _iMask };

		/// <summary>Names layer _iLayer (0..31), as the project's tag and layer settings do.</summary>
		public static void SetLayerName(int _iLayer, string _strName) => s_arLayerNames[_iLayer] = _strName ?? "";

		public static string LayerToName(int _iLayer) => _iLayer >= 0 && _iLayer < 32 ? s_arLayerNames[_iLayer] : "";

		public static int NameToLayer(string _strName)
		{
			for (int i = 0; i < 32; i++)
			{
				if (!string.IsNullOrEmpty(_strName) && s_arLayerNames[i] == _strName)
				{
					return i;
				}
			}
			return -1;
		}

		public static int GetMask(params string[] _arLayerNames)
		{
			int iMask = 0;
			foreach (string strName in _arLayerNames)
			{
				int iLayer = NameToLayer(strName);
				if (iLayer >= 0)
				{
					iMask |= 1 << iLayer;
				}
			}
			return iMask;
		}

		private static string[] CreateDefaultNames()
		{
			string[] arNames = new string[32];
			for (int i = 0; i < 32; i++)
			{
				arNames[i] = "";
			}
			arNames[0] = "Default";
			arNames[1] = "TransparentFX";
			arNames[2] = "Ignore Raycast";
			arNames[4] = "Water";
			arNames[5] = "UI";
			return arNames;
		}
	}
}
