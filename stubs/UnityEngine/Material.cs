// Stand-in of the engine's Material and Shader: named shader properties kept as data (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		/// <summary>
		/// One shader object per name; there is no shader code behind it.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}

		public int renderQueue { get { return 2000; } }
	}

	public class Material : Object
	{
		// A list rather than a dictionary, so that copies made by Instantiate get their own.
		List<KeyValuePair<string, object>> m_Properties = new List<KeyValuePair<string, object>>();
		int m_RenderQueue = -1;

		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_RenderQueue = source.m_RenderQueue;
			m_Properties = new List<KeyValuePair<string, object>>(source.m_Properties);
		}

		/// <summary>
		/// The shader's queue until one is set.
		/// </summary>
		public int renderQueue
		{
			get { return m_RenderQueue >= 0 || shader == null ? m_RenderQueue : shader.renderQueue; }
			set { m_RenderQueue = value; }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public void SetColor(string propertyName, Color color) { Set(propertyName, color); }
		public void SetFloat(string propertyName, float value) { Set(propertyName, value); }
		public void SetTexture(string propertyName, Texture texture) { Set(propertyName, texture); }
		public void SetVector(string propertyName, Vector4 vector) { Set(propertyName, vector); }
		public void SetMatrix(string propertyName, Matrix4x4 matrix) { Set(propertyName, matrix); }

		public Color GetColor(string propertyName) { return Get<Color>(propertyName); }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName); }

		void Set(string propertyName, object value)
		{
			m_Properties.RemoveAll(p => p.Key == propertyName);
			m_Properties.Add(new KeyValuePair<string, object>(propertyName, value));
		}

		T Get<T>(string propertyName)
		{
			foreach (KeyValuePair<string, object> p in m_Properties)
			{
				if (p.Key == propertyName && p.Value is T)
				{
					return (T)p.Value;
				}
			}
			return default(T);
		}
	}
}
