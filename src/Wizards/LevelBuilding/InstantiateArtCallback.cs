/*
 * A callback raised when art has been instantiated for a level-building object.
 */
namespace Wizards.LevelBuilding
{
    public interface InstantiateArtCallback
    {
        void OnArtInstatiated();
    }
}
