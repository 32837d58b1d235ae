using System;

namespace WelroRix.Extensions
{
    /// <summary>
    /// Flag tests for enums and their int values.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// True when every bit of the flag is set in the value, as Enum.HasFlag.
        /// </summary>
        public static bool bHasFlag(this int _iValue, int _iFlag)
        {
            return (_iValue & _iFlag) == _iFlag;
        }

        public static bool bHasFlag<T>(this T _eValue, T _eFlag) where T : struct, Enum
        {
            long lFlag = Convert.ToInt64(_eFlag);
            return (Convert.ToInt64(_eValue) & lFlag) == lFlag;
        }
    }
}
