/*
 * A thrown object that, on landing, shakes the camera, spawns the `shootableObject` prefab at its
 * destination inside the level container and puts that plant into play mid-turn. It then plays its
 * spawn effect and sound, hides its renderers and destroys itself.
 */
using System;
using UnityEngine;
using Wizards.Interactive;
using Wizards.SaveSystem;
using Wizards.People;

public class DruidPlantGrenade : Throwable
{
    public float screenshakeAmount;
    public float screenshakeDuration;

    public Animator myAnimator;

    public GameObject shootableObject;
    public GameObject spawnEffect;
    public AudioClip spawnSound;

    public bool bloomBlast;

    public override void OnLand()
    {
        base.OnLand();
        Managers.Camera.ScreenshakeByValues(screenshakeAmount, screenshakeDuration);

        // The plant is placed at `destination`, not at the thrown object's current transform
        // position.
        GameObject plant = Instantiate(shootableObject, destination, Quaternion.identity, Managers.Level.levelContainer);

        ExplodingPlant exPlant = plant.GetComponent<ExplodingPlant>();
        // The `shootableObject` prefab must carry an ExplodingPlant component, or `exPlant` is
        // null here.
        exPlant.EnterGameplayMidTurn();

        TriggerSpawnEffects();

        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void OnThrown()
    {
    }

    protected void TriggerSpawnEffects()
    {
        if(spawnEffect != null)
        {
            // Casts down from the point raised by Dev.bulletOffset, for slightly less than that
            // offset's length, against horizontal surfaces. A hit moves the effect onto the
            // surface; otherwise it spawns at the object's own position.
            Vector3 travelCheck = transform.position + Dev.bulletOffset;
            Vector3 effectTravel = transform.position;
            if (Physics.Raycast(travelCheck, -Vector3.up, out RaycastHit hit, Dev.bulletOffset.magnitude - 0.01f, (int)Layers.HorizontalSurfaces))
            {
                effectTravel = hit.point;                
            }
            GameObject effect = Dev.InstantiateOrPool(spawnEffect, effectTravel, Quaternion.identity);
        }
        PlaySound(spawnSound);

        // Hides every child renderer right away, before the object is deactivated and destroyed.
        Array.ForEach(GetComponentsInChildren<Renderer>(), r => r.enabled = false);
    }

    public override void SaveData(IDataBlockRecorder writer)
    {
        base.SaveData(writer);       
    }

    public override void LoadData(DataBlock data)
    {
        base.LoadData(data);
    }

    public override void FinishLoadingData()
    {
        base.FinishLoadingData();
        // After loading, OnThrown is run again, and its body is empty.
        OnThrown();
    }
}
