/*
 * Bootstraps a scene's shared objects in Awake. It creates a persistent object that survives scene
 * loads and a per-scene one, each only if no object with that name exists yet. It then records
 * this scene's stage type on the stage manager and destroys itself.
 */
using Wizards.Stages;
using UnityEngine;

public class EssentialsCreator : MonoBehaviour
{
    public GameObject essentialsPrefab;
    public GameObject permanentEssentialsPrefab;
    public StageType stageType;

    private void Awake()
    {
        Dev.Log("AwakeOrder", "EssentialsCreator Awake");

        if (GameObject.Find("PermanentEssentials") == null)
        {
            Dev.Log("AwakeOrder", "Instantiate(permanentEssentialsPrefab)");
            var permanentEssentials = Instantiate(permanentEssentialsPrefab);
            // The Find check above looks objects up by this exact name, so giving it the name
            // makes later scenes' creators skip it.
            permanentEssentials.name = "PermanentEssentials";
            DontDestroyOnLoad(permanentEssentials);
        }

        if (GameObject.Find("Essentials") == null)
        {
            Dev.Log("AwakeOrder", "Instantiate(essentialsPrefab)");
            var essentials = Instantiate(essentialsPrefab);
            essentials.name = "Essentials";
        }

        if (Managers.Stage != null)
        {
            Managers.Stage.loadedStageType = stageType;
        }
        else
        {
            Dev.LogError("EssentialsCreator", "Could not find Stage Manager to set loaded stage type.");
        }

        Destroy(this.gameObject);
    }
}
