// Stand-in of Vectrosity's VectorLine: a named line through points3 drawn in the world; nothing is drawn, Draw3D keeps what would be on screen.
using UnityEngine;

public enum LineType
{
	Continuous,
	Discrete,
}

public enum Joins
{
	Fill,
	Weld,
	None,
}

public class VectorLine
{
	public string name;
	public Vector3[] points3;
	public Color color;
	public Material material;
	public float lineWidth;
	public LineType lineType;
	public Joins joins;

	/// <summary>Whether the line is shown.</summary>
	public bool active = true;

	/// <summary>The points as the last Draw3D drew them (empty before the first).</summary>
	public Vector3[] drawnPoints3 = new Vector3[0];

	public VectorLine(string lineName, Vector3[] linePoints, Color color, Material lineMaterial, float width, LineType lineType, Joins joins)
	{
		name = lineName;
		points3 = linePoints;
		this.color = color;
		material = lineMaterial;
		lineWidth = width;
		this.lineType = lineType;
		this.joins = joins;
	}

	/// <summary>Draws the line through the current points3 in world space.</summary>
	public void Draw3D()
	{
		drawnPoints3 = (Vector3[])points3.Clone();
	}
}
