using System;
using System.Collections.Generic;

namespace WelroRix.Extensions
{
    /// <summary>
    /// List helpers. The seeded ones draw only from the given System.Random, so the same seed gives
    /// the same picks.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the item unless the list holds it already; true when it was added.
        /// </summary>
        public static bool bAddIfNotContains<T>(this List<T> _li, T _item)
        {
            if (_li.Contains(_item))
            {
                return false;
            }

            _li.Add(_item);
            return true;
        }

        /// <summary>
        /// The last element; the list must not be empty.
        /// </summary>
        public static T GetLast<T>(this List<T> _li)
        {
            return _li[_li.Count - 1];
        }

        /// <summary>
        /// Picks a random element whose index is not in the excluded list (which may be null).
        /// The picked index is written to r_iIndex; with nothing to pick it is -1 and the default is
        /// returned.
        /// </summary>
        public static T GetRandomElementWithSystemSeed<T>(this List<T> _li, List<int> _liExcludedIndices, ref int r_iIndex, Random _random)
        {
            List<int> liValidIndices = new List<int>(_li.Count);
            for (int i = 0; i < _li.Count; i++)
            {
                if (_liExcludedIndices == null || !_liExcludedIndices.Contains(i))
                {
                    liValidIndices.Add(i);
                }
            }

            if (liValidIndices.Count == 0)
            {
                r_iIndex = -1;
                return default;
            }

            r_iIndex = liValidIndices[_random.Next(0, liValidIndices.Count)];
            return _li[r_iIndex];
        }

        /// <summary>
        /// Picks a random element other than the one at the excluded index (-1 excludes none). The
        /// picked index is written to _iIndex; with nothing to pick it is -1 and the default is
        /// returned.
        /// </summary>
        public static T GetRandomElementWithSystemSeed<T>(this List<T> _li, int _iExcludedIndex, out int _iIndex, Random _random)
        {
            bool bExcludes = _iExcludedIndex >= 0 && _iExcludedIndex < _li.Count;
            int iCandidates = bExcludes ? _li.Count - 1 : _li.Count;
            if (iCandidates <= 0)
            {
                _iIndex = -1;
                return default;
            }

            // Drawing from one fewer slot and stepping over the excluded index keeps every other
            // index equally likely.
            _iIndex = _random.Next(0, iCandidates);
            if (bExcludes && _iIndex >= _iExcludedIndex)
            {
                _iIndex++;
            }
            return _li[_iIndex];
        }

        /// <summary>
        /// Shuffles the first _iCount elements in place (Fisher-Yates).
        /// </summary>
        public static void ShuffleWithSystemSeed<T>(this List<T> _li, int _iCount, Random _random)
        {
            for (int i = System.Math.Min(_iCount, _li.Count) - 1; i > 0; i--)
            {
                int j = _random.Next(0, i + 1);
                T temp = _li[i];
                _li[i] = _li[j];
                _li[j] = temp;
            }
        }
    }
}
