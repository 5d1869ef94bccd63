/*
 * Each LateUpdate overwrites local position with sine waves at 5, 6 and 7 times speed on x, y and
 * z, scaled per axis by magnitudes.
 */
using UnityEngine;

public class Jitter : MonoBehaviour
{    
    public Vector3 magnitudes;
	public float speed;

	void LateUpdate ()
	{
		transform.localPosition = new Vector3(
			magnitudes.x*Mathf.Sin(Time.time * 5.0f * speed), 
			magnitudes.y * Mathf.Sin(Time.time * 6f * speed), 
			magnitudes.z * Mathf.Sin(Time.time * 7 * speed));
	}
}
