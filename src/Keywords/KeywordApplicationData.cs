/*
 * Holds one keyword asset reference; Dispose sets it to null so this object no longer holds the
 * asset.
 */
using System;

namespace ELLEDEX.Keywords
{
    public class KeywordApplicationData : IDisposable
    {
        public KeywordBase m_keyword;

        public KeywordApplicationData(KeywordBase _keyword)
        {
            m_keyword = _keyword;
        }

        public void Dispose()
        {
            m_keyword = null;
        }
    }
}
