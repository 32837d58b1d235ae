/*
 * Event manager specialised to ShopEvent, the base type of the shop events.
 */
using WelroRix.Unity.EventManager;

namespace ELLEDEX.Shop
{
    public class ShopEventManager : UnityEventManager<ShopEvent>
    {

    }
}
