using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WelroRix.Unity.EventManager;
using WelroRix.Singletons;

namespace ELLEDEX.GameConstants
{
    /// <summary>
    /// This component handles the random seeds used by the game systems.
    /// </summary>
    public class RandomSeedManager : SerializedMonoBehaviour
    {
        /// <summary>
        /// Keyed by seed type name; each entry owns its own System.Random so one system's draws
        /// never shift another's sequence.
        /// </summary>
        [SerializeField]
        private Dictionary<string, RandomSeedData> m_dictTypeSeedData = new Dictionary<string, RandomSeedData>();

        /// <summary>
        /// -1 means no seed has been chosen yet; RequestRandomInstance generates one only while it
        /// stays -1.
        /// </summary>
        public int	iCurrentSeed			{ get; private set; } = -1;	// Internal Seed to get the random generator
        public string strCurrentVisualSeed	{ get; private set; }		// External Seed the player can see and type to share with mode friends

        public static RandomSeedManager Instance;

        // Constants
        public const string c_strDungeonGenerationSeedType  = "DungeonGeneration";
        public const string c_strArtifactsSeedType          = "Artifacts";
        public const string c_strSingleEntitySpawnerSeedType = "SingleEntitySpawner";
        public const string c_strShopSeedType               = "ShopSeed";
        public const string c_strDropSeedType               = "Drops";

		#region Handle Unique Seeds
		/// <summary>
		/// If this is true, we use the hasty seed. Used for optimalization purposes.
		/// </summary>
		public static bool s_bForcingSeed = false;
		#endregion

		void Awake()
        {
            // Check if we have instances before
            if (Instance != null)
            {
                // The newest instance wins: an older manager is destroyed rather than this one.
                Destroy(Instance.gameObject);
            }
            Instance = this;
        }

        #region Update Seed

        public void RandomizeSeed()
        {
            string strVisualSeed = "";
            string strInternalSeed = "";

            // Both strings start empty because GenerateSeed appends to them.
            GenerateSeed(ref strVisualSeed, ref strInternalSeed);
            
            // The internal string is eight digits, so it always fits in an int. Example: values 1,
            // 10, 0, 34 give "01100034", parsed as 1100034.
            UpdateCurrentSeed(ParsePureStringToInt(strInternalSeed), strVisualSeed);
        }

        /// <summary>
        /// Requests the random instance based on the type name passed.
        /// If an entry with the requested type name exists, it is reset to the current seed
        /// and returned. If it doesn't we just create a new entry
        /// with our current seed and return that.
        /// </summary>
        /// <param name="_strKey"></param>
        /// <param name="_iSeed"></param>
        public RandomSeedData RequestRandomInstance(string _strKey, int _iSeed = 0)
        {
            // An existing entry is replaced with a fresh generator, so its sequence restarts from
            // the current seed on every request.
            if (m_dictTypeSeedData.ContainsKey(_strKey))
            {
                m_dictTypeSeedData[_strKey] = new RandomSeedData(this.iCurrentSeed, this.strCurrentVisualSeed);
                return m_dictTypeSeedData[_strKey];
            }

            // Generate seed, if no seed is generated yet
            string strVisualSeed = "";
            string strInternalSeed = "";
            // A new seed is generated only when none is current and the caller passed 0; 0
            // therefore can't be used as an explicit seed.
            if (this.iCurrentSeed == -1 && _iSeed == 0)
            {
                GenerateSeed(ref strVisualSeed, ref strInternalSeed);
            }
            else
            {
                // If the seed was provided externally, we need to parse from it
                strVisualSeed = this.strCurrentVisualSeed;
            }

            // The current seed takes priority over _iSeed; _iSeed is used only while no seed is
            // current.
            int		iSeed						= (this.iCurrentSeed == -1) ? ((_iSeed == 0) ? ParsePureStringToInt(strInternalSeed) : _iSeed) : this.iCurrentSeed;
            RandomSeedData	seedData			= new RandomSeedData(iSeed, strVisualSeed);

            // The first request ever also makes this seed current and fills in the five constant
            // seed types before the requested key is added.
            if (this.m_dictTypeSeedData.Count == 0)
            {
                this.UpdateCurrentSeed(iSeed, strVisualSeed);
                CreateConstantSeeds(iSeed, strVisualSeed);
            }

            // If there isn't an instance of that type currently- means this is an artifact instance seed, we add it
            if (!this.m_dictTypeSeedData.ContainsKey(_strKey))
                this.m_dictTypeSeedData.Add(_strKey, seedData);

            return seedData;
        }

        /// <summary>
        /// Generate a four character Seed solely based on Number-Letter combinations.
        /// </summary>
        void GenerateSeed(ref string strVisualSeed, ref string strInternalSeed)
        {
            List<int> liChosenSeeds = new List<int>();

            for (int i = 0; i < 4; i++)
            {
                // Range with int bounds excludes the maximum, so each value is 0 to 34, which
                // gives '0'-'9' and 'A'-'Y'.
                liChosenSeeds.Add(UnityEngine.Random.Range(0, 35));
            }

            foreach (int iVisualSeed in liChosenSeeds)
            {
                strVisualSeed += cConvertInternalToVisualSeed(iVisualSeed);
                strInternalSeed += cTryAddToNumber(iVisualSeed);
            }
        }

        public void SetCurrentSeed(string _strSeed)
        {
            // ParseMixedStringToInt reads each non-digit as an uppercase letter, so the input is
            // uppercased before parsing.
            _strSeed = _strSeed.ToUpper();
            int iSeed;

            // Four characters that include any letter give eight digits; a value above
            // int.MaxValue fails TryParse and yields -1.
            iSeed = ParseMixedStringToInt(_strSeed);

            UpdateCurrentSeed(iSeed, _strSeed);
            // UpdateCurrentSeed has already set the current seed, so existing entries are reset to
            // the new values.
            UpdateOrCreateConstantSeeds(_strSeed, iSeed);
            
            // The change event fires twice here, once from UpdateCurrentSeed and once from this
            // line.
            MonoBehaviourSingleton<UnityEventManager<GeneralGameEvent>>.Instance.TriggerEvent(new OnDungeonGenerationSeedChanged(gameObject, iSeed, _strSeed));
        }

        void UpdateCurrentSeed(int _iSeed, string _strPublicSeed)
        {
            iCurrentSeed = _iSeed;
            strCurrentVisualSeed = _strPublicSeed;

            MonoBehaviourSingleton<UnityEventManager<GeneralGameEvent>>.Instance.TriggerEvent(new OnDungeonGenerationSeedChanged(gameObject, iCurrentSeed, strCurrentVisualSeed));
        }
        #endregion

        #region Add sub-Seeds
        public void AddInstance(string _strTypeName, RandomSeedData _seedData)
        {
            // First check if we already have an instance of that type.
            // If there is one, we don't override it just return
            if (m_dictTypeSeedData.ContainsKey(_strTypeName))
                return;

            // The first registration for a name is kept and later ones are ignored.
            this.m_dictTypeSeedData.Add(_strTypeName, _seedData);
        }
        #endregion

        /// <summary>
        /// This updates our constant seeds whenever the seed changes. If there are no seeds yet,
        /// the constant seeds are created.
        /// </summary>
        /// <param name="strSeedVisual"></param>
        /// <param name="iSeed"></param>
        private void UpdateOrCreateConstantSeeds(string strSeedVisual, int iSeed)
        {
            if(m_dictTypeSeedData.Count > 0)
            {
                // The values are copied into a list before the loop; SetSeed changes each entry in
                // place and doesn't replace it.
                var valueList = m_dictTypeSeedData.Values.ToList();

                for(int i = 0; i < valueList.Count; i++)
                {
                    valueList[i].SetSeed(iCurrentSeed, strCurrentVisualSeed);
                }
                return;
            }

            CreateConstantSeeds(iSeed, strSeedVisual);
        }

        /// <summary>
        /// Creates all the constant seeds we can have in this game version.
        /// </summary>
        /// <param name="_iSeed"></param>
        private void CreateConstantSeeds(int _iSeed, string _strSeedVisual)
        {
            this.AddInstance(c_strDungeonGenerationSeedType,  new RandomSeedData(_iSeed, _strSeedVisual));
            this.AddInstance(c_strArtifactsSeedType,          new RandomSeedData(_iSeed, _strSeedVisual));
            this.AddInstance(c_strSingleEntitySpawnerSeedType, new RandomSeedData(_iSeed, _strSeedVisual));
            this.AddInstance(c_strShopSeedType,               new RandomSeedData(_iSeed, _strSeedVisual));
            this.AddInstance(c_strDropSeedType,               new RandomSeedData(_iSeed, _strSeedVisual));
        }

        #region Seed Parsers
        /// <summary>
        /// Parse the Seed into an integer. We parse it by each letter and added together into a string.
        /// Ex: AB would be parsed into 1011. BDF would be parsed into 111315.
        /// 
        /// This method assumes total usage of our seed generation method. It requires that the string
        /// be only letters and capitalized- and the same for numbers.
        /// </summary>
        /// <param name="_strSeed"></param>
        private int ParseMixedStringToInt(string _strSeed)
        {
            string strResultingInteger = "";

            // First try to parse each letter
            foreach (var chr in _strSeed)
            {
                if (Char.IsDigit(chr))
                {
                    // Each digit becomes two characters, the same width as a letter code, so '1A'
                    // gives "0110" and can't be confused with other inputs.
                    strResultingInteger += "0"; // Add 0 physically to ensure that no two inputs produces a similar temp seed
                    strResultingInteger += ((int)(chr - '0')).ToString();
                }
                else
                {
                    // 'A' is 65, so 'A' gives 1 and then 10 after the next line; 'Y' gives 34.
                    // These match the values from GenerateSeed.
                    int iNumberParsedFromLetters = (int)Char.ToUpper(chr) - 64;				// 'A' is the smallest capitalized letter, thus using it as the starting point
                    iNumberParsedFromLetters += 9;											// Letters follow the digits 0-9, so 'A' becomes 10

                    strResultingInteger += iNumberParsedFromLetters.ToString();
                }
            }

            int iParsedInt;
            if(Int32.TryParse(strResultingInteger, out iParsedInt))
            {
                return iParsedInt;
            }

            // If we reach this, the string is invalid in some way. Return -1 to ensure that we generate a new seed, next time the dungeon generates.
            return -1;
        }

        /// <summary>
        /// Parses a random string into a single integer, this method doesn't assume anything about
        /// what's in the string.
        /// </summary>
        /// <param name="_strSeed"></param>
        private int ParsePureStringToInt(string _strSeed)
        {
            int iParsedInt;
            if (Int32.TryParse(_strSeed, out iParsedInt))
            {
                return iParsedInt;
            }

            // If we reach this, the string is invalid in some way. Return -1 to ensure that we generate a new seed, next time the dungeon generates.
            return -1;
        }
        #endregion

        #region Seed Genration
        /// <summary>
        /// Converts an integer into a character, to be used as our visual output of the seed. By using characters,
        /// we just shorten seeds a bit.
        /// </summary>
        /// <param name="_iValue"></param>
        private char cConvertInternalToVisualSeed(int _iValue)
        {
            if(_iValue < 10)
            {
                // Values 0 to 9 map to the digit characters '0' to '9'.
                return (char)(_iValue + '0');
            }

            // Values from 10 upward map onto the letters starting at 'A'
            return (char)(_iValue + 55);
        }

        /// <summary>
        /// Tries to add zeroes where we might need it since we're parsing into numbers
        /// - this results in uniqueness.
        /// </summary>
        /// <param name="_iValue"></param>
        private string cTryAddToNumber(int _iValue)
        {
            // Padding to two digits keeps the generated internal seed the same as
            // ParseMixedStringToInt gives for the visual seed. Example: 7 becomes "07", the same
            // as '7' gives.
            if (0 <= _iValue && _iValue < 10) return "0" + _iValue.ToString();

            return _iValue.ToString();
        }
        #endregion

        void OnDestroy()
        {
            // Only the current instance clears the static, so destroying an older duplicate in
            // Awake leaves the new one registered.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }

    /// <summary>
    /// This class handles a specific seed- we need this
    /// so that we can have specific random generators for given
    /// types instead of just one global variable.
    /// </summary>
    [System.Serializable]
    public class RandomSeedData
    {
        public int iSeed { get { return m_iSeed; } }
        [SerializeField] private int							m_iSeed;

        public System.Random RandomInstance { get { return m_randomInstance; } }
        [SerializeField] private System.Random					m_randomInstance;

        public string strSeedVisual { get { return m_strSeedVisual; } }
        [SerializeField] private string							m_strSeedVisual;

        public RandomSeedData(int _iSeed, string _strSeedVisual = null)
        {
            this.SetSeed(_iSeed, _strSeedVisual);
        }

        public void SetSeed(int _iSeed, string _strSeedVisual = null)
        {
            this.m_iSeed = _iSeed;
            // Every SetSeed starts a new generator, so draws made before it are not carried over.
            this.m_randomInstance = new System.Random(this.iSeed);
            this.m_strSeedVisual = _strSeedVisual;
        }
    }
}
