/*
 * A condition with an Update step for its owner to call.
 */
namespace Wizards.People
{
    public interface UpdateableCondition
    {
        void Update();
    }
}
