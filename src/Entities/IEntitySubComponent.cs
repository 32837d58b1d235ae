/*
 * Contract for a part of an Entity that is given its main component and initialized.
 */
namespace ELLEDEX.Entities {
    public interface IEntitySubComponent {
        void SetMainComponent(Entity _mainComponent);
        void InitializeSubComponent();
    }
}
