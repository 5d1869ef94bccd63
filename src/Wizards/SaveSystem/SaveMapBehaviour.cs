/*
 * Empty abstract subtype of NamedSaveBehaviour, so components of this kind can be told apart by
 * type.
 */
namespace Wizards.SaveSystem {
    public abstract class SaveMapBehaviour : NamedSaveBehaviour {

    }
}
