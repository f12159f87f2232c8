using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A small bar graph of a command node's recent values (one column per value, oldest at the
/// left), drawn into a texture shown by the UITexture on the same object. Columns are scaled to
/// the largest magnitude in the data, so the tallest column fills the height.
/// </summary>
public class MiniGraph : MonoBehaviour
{
	public int width = 60;
	public int height = 16;
	public Color color = new Color(0.6f, 1f, 0.6f, 1f);
	public Color backgroundColor = new Color(0f, 0f, 0f, 0f);
	
	private Texture2D texture;
	private float[] values = new float[0];
	
	public void SetData(IEnumerable<float> data)
	{
		values = new List<float>(data).ToArray();
		Draw();
	}
	
	public void SetData(IEnumerable<int> data)
	{
		List<float> list = new List<float>();
		foreach(int v in data)
		{
			list.Add(v);
		}
		values = list.ToArray();
		Draw();
	}
	
	/// <summary>
	/// With more values than columns the newest ones are drawn. A value's column is
	/// |value| / max * height pixels tall, at least one pixel for any value other than 0.
	/// </summary>
	private void Draw()
	{
		if(texture == null)
		{
			texture = new Texture2D(width, height);
			UITexture uiTexture = GetComponent<UITexture>();
			if(uiTexture != null)
			{
				uiTexture.mainTexture = texture;
			}
		}
		
		float max = 0f;
		foreach(float v in values)
		{
			max = Mathf.Max(max, Mathf.Abs(v));
		}
		
		int first = Mathf.Max(0, values.Length - width);
		for(int x = 0; x < width; x++)
		{
			int i = first + x;
			int columnHeight = 0;
			if(i < values.Length && max > 0f && values[i] != 0f)
			{
				columnHeight = Mathf.Max(1, (int)(Mathf.Abs(values[i]) / max * height));
			}
			for(int y = 0; y < height; y++)
			{
				texture.SetPixel(x, y, y < columnHeight ? color : backgroundColor);
			}
		}
		texture.Apply();
	}
}
