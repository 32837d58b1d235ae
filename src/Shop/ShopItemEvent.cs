/*
 * Shop events carry the ShopObject they concern; the two subclasses tell the creation of a shop
 * object apart from a purchase.
 */
using WelroRix.Unity.EventManager;

namespace ELLEDEX.Shop
{
    public class ShopEvent : GameEvent
    {
        #region FIELDS
        public ShopObject m_shopObject;
        #endregion FIELDS


        public ShopEvent(ShopObject _shopObject)
        {
            m_shopObject = _shopObject;
        }
    }

    public class ShopObjectCreatedEvent : ShopEvent
    {
        public ShopObjectCreatedEvent(ShopObject _shopObject) : base(_shopObject)
        {

        }
    }

    public class ShopObjectPurchasedEvent : ShopEvent
    {
        public ShopObjectPurchasedEvent(ShopObject _shopObject) : base(_shopObject)
        {

        }
    }

}
