/*
 * On wake, swaps itself for the real art and puts that art at Y zero.
 */
using UnityEngine;

public class ArtPreview : MonoBehaviour
{
    public GameObject realArt;

    void Awake()
    {
        gameObject.SetActive(false);
        realArt.SetActive(true);
        realArt.transform.SetY(0);
    }
}
