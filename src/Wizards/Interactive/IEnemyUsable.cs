/*
 * Lets an enemy use an object, and gives a position to look at while using it.
 */
using UnityEngine;

namespace Wizards.Interactive
{
    public interface IEnemyUsable
    {
        void Use();
        Vector3 LookAtPosition { get; }
    }
}
