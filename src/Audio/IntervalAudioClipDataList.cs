using System;
using UnityEngine;

namespace ELLEDEX.Audio
{
    /// <summary>
    /// Random clips played one after another, with a pause picked between x and y seconds.
    /// </summary>
    [Serializable]
    public class IntervalAudioClipDataList : AudioClipDataList
    {
        public Vector2 m_v2Interval = new Vector2(1f, 3f);
    }
}
