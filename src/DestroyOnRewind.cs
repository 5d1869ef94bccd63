/*
 * Removes its object when a "Rewind" or "LevelComplete" message is broadcast, listening only while
 * it is enabled. An object with a PoolableObject goes to Dev.PoolIfPossible. Any other object is
 * deactivated and then destroyed.
 */
using UnityEngine;

public class DestroyOnRewind : MonoBehaviour
{
    private void OnEnable()
    {
        Managers.Message.StartListening("Rewind", DestroyMe);
        Managers.Message.StartListening("LevelComplete", DestroyMe);
    }

    private void OnDisable()
    {
        Managers.Message.StopListening("Rewind", DestroyMe);
        Managers.Message.StopListening("LevelComplete", DestroyMe);
    }

    void DestroyMe()
    {
        PoolableObject poolable = GetComponent<PoolableObject>();

        if(poolable != null)
        {
            Dev.PoolIfPossible(poolable);
        }
        else
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }
}
