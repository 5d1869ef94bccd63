/*
 * A hook for work to run before an object is destroyed.
 */
namespace Wizards.SaveSystem
{
    public interface IBeforeDestroy
    {
        void OnBeforeDestroy();
    }
}
