using ELLEDEX.Audio;
using ELLEDEX.Entities;
using ELLEDEX.GameConstants;
using WelroRix.Unity.EventManager;
using System.Collections.Generic;
using UnityEngine;

namespace ELLEDEX.DropFramework
{
    public class DropEvent : GameEvent
    {

    }

    /// <summary>
    /// Raised after drops spawn so listeners can track the resources handed out. The list passed in
    /// is cleared by the DropManager right after raising, so listeners must copy it if they need it
    /// later.
    /// </summary>
    public class DropDataCreatedEvent : DropEvent
    {
        #region Variables

        public List<RuntimeDropData> m_liDropData;

        #endregion

        public DropDataCreatedEvent(List<RuntimeDropData> _liDropData)
        {
            m_liDropData = _liDropData;
        }
    }

    public class DropPickUpEvent : DropEvent
    {
        #region Variables

        public DropObject m_dropObject;
        public DropEntry.DropType m_eDropType;
        public int m_iDropAmount;
        public int m_iResourceValue;

        #endregion

        public DropPickUpEvent(DropObject _dropObject, DropEntry.DropType _eDrop, int _iDropAmount, int _iResourceValue)
        {
            m_dropObject = _dropObject;
            m_eDropType = _eDrop;
            m_iDropAmount = _iDropAmount;
            m_iResourceValue = _iResourceValue;
        }
    }

    public class DropPickUpInitiatedEvent : DropEvent
    {
        #region Variables

        public Entity m_entity;
        public DropEntry.DropType m_eDropType;
        public bool m_bBlockPickUp;

        #endregion

        /// <summary>
        /// Pickup is blocked by default; a caller must pass false explicitly to allow it.
        /// </summary>
        public DropPickUpInitiatedEvent(Entity entity, DropEntry.DropType eDropType, bool _bBlockPickUp = true)
        {
            m_entity = entity;
            m_eDropType = eDropType;
            m_bBlockPickUp = _bBlockPickUp;
        }
    }

    /// <summary>
    /// Used so we can access the UnityEventManager by a different type name, so in scripts it needs no "generic" argument.
    /// This contributes to a cleaner inspector, where only the overarching DropEventManager has to be drag and dropped
    /// </summary>
    public class DropEventManager : UnityEventManager<DropEvent>
    { 
    
    }
}
