namespace WelroRix.Maths
{
    public static class MathHelper
    {
        /// <summary>
        /// Moves an index by _iDelta and wraps it into 0 to _iCount - 1, in both directions; with an
        /// empty range the index becomes 0.
        /// </summary>
        public static void ModifyZeroBasedIndex(ref int r_iIndex, int _iDelta, int _iCount)
        {
            if (_iCount <= 0)
            {
                r_iIndex = 0;
                return;
            }

            r_iIndex = ((r_iIndex + _iDelta) % _iCount + _iCount) % _iCount;
        }

        /// <summary>
        /// True when the bit with the given index is set in the value.
        /// </summary>
        public static bool bBitSet(int _iValue, int _iBitIndex)
        {
            return (_iValue & (1 << _iBitIndex)) != 0;
        }
    }
}
