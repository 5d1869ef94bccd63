/*
 * Gathers every ISaveableComponent under this object once in Awake, then drives them in that array
 * order: Save writes all of them into one block named by the subclass, Load hands each component
 * the same DataBlock, and FinishLoading runs a second pass once every component has loaded. Awake
 * must run before any of the three, because they all iterate the cached array.
 */
using UnityEngine;
using Wizards.LevelBuilding;

namespace Wizards.SaveSystem
{
    public abstract class AbstractSaveBehaviour : MonoBehaviour
    {
        private ISaveableComponent[] saveables;

        protected abstract string BlockName { get; }

        public System.Collections.Generic.IEnumerable<ISaveableComponent> Saveables => saveables;

        protected virtual void Awake()
        {
            // Placeholders shouldn't be processed until after all other tiles, but because of 
            // initialisation calls, they may be altering something that would also be changed by real
            // tiles, causing wierdness.
            saveables = GetComponentsInChildren<ISaveableComponent>();
            // One backward pass swaps a PlaceholderTile with a non-placeholder just before it, so
            // placeholders move toward lower indexes: [A, B, P] becomes [P, A, B]. The order
            // within each group is kept, because only placeholder and non-placeholder pairs are
            // ever swapped.
            for (int i = saveables.Length - 1; i >= 1; i--) 
            {
                if (saveables[i] is PlaceholderTile && !(saveables[i - 1] is PlaceholderTile))
                {
                    var temp = saveables[i];
                    saveables[i] = saveables[i - 1];
                    saveables[i - 1] = temp;
                }
            }
        }

        public void Save(IDataBlockRecorder writer)
        {
            writer.StartBlock(BlockName);
                foreach (var saveable in saveables)
                {
                    saveable.SaveData(writer);
                }
            writer.EndBlock();
        }

        public void Load(DataBlock data)
        {
            foreach (var saveable in saveables)
            {
                saveable.LoadData(data);
            }
        }

        public void FinishLoading()
        {
            foreach (var saveable in saveables)
            {
                saveable.FinishLoadingData();
            }
        }

    }
}
