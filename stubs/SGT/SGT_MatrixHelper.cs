// Stand-in of the Space Graphics Toolkit's SGT_MatrixHelper: translation, rotation and scaling matrices.
using UnityEngine;

public static class SGT_MatrixHelper
{
	public static Matrix4x4 Translation(Vector3 t)
	{
		return Matrix4x4.TRS(t, Quaternion.identity, Vector3.one);
	}

	public static Matrix4x4 Rotation(Quaternion q)
	{
		return Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
	}

	public static Matrix4x4 Scaling(Vector3 s)
	{
		return Matrix4x4.Scale(s);
	}
}
