using ELLEDEX.CharacterCreation;
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using WelroRix.Singletons;

namespace ELLEDEX.SaveLoad
{
	/// <summary>
	/// Keeps the player's progression as data by key and writes it to a save file under the
	/// persistent data path, so the next start of the game reads back what this one saved. The
	/// file is read on first use and written whenever data is saved.
	/// </summary>
	public class SaveLoadManager : MonoBehaviourSingletonLazy<SaveLoadManager>
	{
		public const string c_strSaveFileName = "ProgressionSaveData.json";
		public const string c_strDefaultPlayerTwoCharacterName = "Player 2";

		private const string c_strCharacterConfigurationKey = "PlayerCharacterConfiguration_";
		private const string c_strPlayerTwoCharacterNameKey = "PlayerTwoCharacterName";

		/// <summary>
		/// If true, the artifacts of a run stay in the save when the players return to the hub.
		/// </summary>
		public static bool s_bSaveAndKeepArtifactsInHub = false;

		/// <summary>
		/// Raised before the progression is written to storage, so every system can hand in its
		/// data with SaveProgressionData first.
		/// </summary>
		public static event Action OnBeforeSaveProgressionToStorage;

		private JsonObject m_progressionData;

		/// <summary>
		/// While the whole progression is being saved, single saves wait for the one write at the
		/// end.
		/// </summary>
		private bool m_bSavingProgressionToStorage = false;

		public static string strSaveFilePath => Path.Combine(Application.persistentDataPath, c_strSaveFileName);

		public static string strPlayerTwoCharacterName => Instance.LoadProgressionDataWithKey(c_strPlayerTwoCharacterNameKey, c_strDefaultPlayerTwoCharacterName);

		private JsonObject ProgressionData
		{
			get
			{
				if (m_progressionData == null)
				{
					LoadProgressionFromStorage();
				}
				return m_progressionData;
			}
		}

		#region Progression Data

		/// <summary>
		/// Returns the data saved under the key, or the default when nothing is saved there.
		/// </summary>
		public T LoadProgressionDataWithKey<T>(string _strKey, T _defaultValue)
		{
			if (!ProgressionData.TryGetPropertyValue(_strKey, out JsonNode node))
			{
				return _defaultValue;
			}

			T value = (T)SaveDataSerializer.FromNode(node, typeof(T));
			(value as ICustomSerializationCallbackReceiver)?.OnAfterCustomDeserialize();
			return value;
		}

		/// <summary>
		/// Returns a runtime copy of the default asset with the fields saved under the key written
		/// over it, so the asset itself is never changed. The copy rebuilds its runtime references
		/// from its saved keys also when nothing is saved, as in a new game.
		/// </summary>
		public T LoadProgressionDataSOWithKey<T>(string _strKey, T _defaultValue) where T : ScriptableObject
		{
			T instance = _defaultValue != null ? UnityEngine.Object.Instantiate(_defaultValue) : ScriptableObject.CreateInstance<T>();

			if (ProgressionData.TryGetPropertyValue(_strKey, out JsonNode node) && node is JsonObject jsonObject)
			{
				SaveDataSerializer.Populate(instance, jsonObject);
			}

			(instance as ICustomSerializationCallbackReceiver)?.OnAfterCustomDeserialize();
			return instance;
		}

		/// <summary>
		/// Keeps the data under the key and writes the save file.
		/// </summary>
		public void SaveProgressionData<T>(string _strKey, T _value)
		{
			(_value as ICustomSerializationCallbackReceiver)?.OnBeforeCustomSerialize();

			ProgressionData[_strKey] = SaveDataSerializer.ToNode(_value, _value != null ? _value.GetType() : typeof(T));

			if (!m_bSavingProgressionToStorage)
			{
				WriteProgressionToStorage();
			}
		}

		/// <summary>
		/// Lets every system hand in its data through OnBeforeSaveProgressionToStorage, then writes
		/// the save file once.
		/// </summary>
		public void SaveProgressionToStorage()
		{
			m_bSavingProgressionToStorage = true;
			try
			{
				OnBeforeSaveProgressionToStorage?.Invoke();
			}
			finally
			{
				m_bSavingProgressionToStorage = false;
			}

			WriteProgressionToStorage();
		}

		private void OnApplicationQuit()
		{
			SaveProgressionToStorage();
		}

		private void LoadProgressionFromStorage()
		{
			m_progressionData = new JsonObject();

			string strPath = strSaveFilePath;
			if (!File.Exists(strPath))
			{
				return;
			}

			try
			{
				if (JsonNode.Parse(File.ReadAllText(strPath)) is JsonObject jsonObject)
				{
					m_progressionData = jsonObject;
				}
			}
			catch (JsonException _ex)
			{
				// An unreadable save file is left on disk and the game starts without progression.
				Debug.LogException(_ex);
			}
		}

		private void WriteProgressionToStorage()
		{
			File.WriteAllText(strSaveFilePath, ProgressionData.ToJsonString());
		}

		#endregion

		#region Character Configuration

		/// <summary>
		/// Hands the saved character configuration of the player to the callback, or the default
		/// configuration when the player has none saved.
		/// </summary>
		public static void LoadPlayerCharacterConfiguration(CharacterCustomizationSaveData _defaultConfiguration, int _iPlayerId, Action<CharacterCustomizationSaveData> _onConfigurationLoaded)
		{
			CharacterCustomizationSaveData configuration = Instance.LoadProgressionDataWithKey(c_strCharacterConfigurationKey + _iPlayerId, _defaultConfiguration);
			_onConfigurationLoaded?.Invoke(configuration);
		}

		public static void SavePlayerCharacterConfiguration(CharacterCustomizationSaveData _configuration, int _iPlayerId)
		{
			Instance.SaveProgressionData(c_strCharacterConfigurationKey + _iPlayerId, _configuration);
		}

		/// <summary>
		/// Saves the name shown for the second player; without a name the default one is saved.
		/// </summary>
		public static void SetPlayerTwoCharacterName(string _strName = c_strDefaultPlayerTwoCharacterName)
		{
			Instance.SaveProgressionData(c_strPlayerTwoCharacterNameKey, string.IsNullOrEmpty(_strName) ? c_strDefaultPlayerTwoCharacterName : _strName);
		}

		#endregion
	}
}
