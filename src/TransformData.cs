/*
 * Value snapshot of a transform's world position, world rotation and local scale. It is created
 * implicitly from a Transform, and Lerp blends between two snapshots.
 */
using UnityEngine;

public struct TransformData
{
	public Vector3 position;
	public Quaternion rotation;
	public Vector3 localScale;

	public TransformData(Transform _copyFrom)
	{
		position = _copyFrom.position;
		rotation = _copyFrom.rotation;
		localScale = _copyFrom.localScale;
	}

	public static implicit operator TransformData(Transform _copyFrom)
	{
		return new TransformData(_copyFrom);
	}

	public static TransformData Lerp(TransformData _from, TransformData _to, float _delta)
	{
		// Clamping keeps the blend between the two poses; a delta of 1.5 gives the end pose.
		_delta = Mathf.Clamp01(_delta);
		return new TransformData()
		{
			position = Vector3.Lerp(_from.position, _to.position, _delta),
			rotation = Quaternion.Slerp(_from.rotation, _to.rotation, _delta),
			localScale = Vector3.Lerp(_from.localScale, _to.localScale, _delta)
		};
	}

	public override string ToString()
	{
		return string.Format("pos: {0} rot: {1} scale: {2}", position, rotation.eulerAngles, localScale);
	}
}
