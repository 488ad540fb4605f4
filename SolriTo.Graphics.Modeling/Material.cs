/*
 * Describes a mesh surface: four-component ambient, diffuse and specular colours, shininess,
 * opacity and a texture path, with a link back to the owning model.
 */
namespace SolriTo.Graphics.Modeling {
	public class Material {
		#region Fields
		/// <summary>
		/// Each colour array holds four floats and starts at all zero, so the reader or
		/// AddDefaultMaterial must fill them.
		/// </summary>
		internal float[] m_ambient = new float[4];
		internal float[] m_diffuse = new float[4];
		internal float[] m_specular = new float[4];
		internal string m_texture = "";
		internal float m_shininess = 0;
		
		internal float m_opacity = 1.0f;
		
		/// <summary>
		/// Set only by the reader; the Model property has no setter.
		/// </summary>
		internal Model m_model = null;

		internal float m_friction = 0.0f;
		internal float m_bounciness = 0.0f;
		#endregion
		
		#region Methods
		public Material() {
		}
		#endregion
		
		#region Properties
		public float[] Ambient {
			get {
				return m_ambient;
			}
			set {
				m_ambient = value;
			}
		}
		public float[] Diffuse {
			get {
				return m_diffuse;
			}
			set {
				m_diffuse = value;
			}
		}
		public float[] Specular {
			get {
				return m_specular;
			}
			set {
				m_specular = value;
			}
		}
		public string Texture {
			get {
				return m_texture;
			}
			set {
				m_texture = value;
			}
		}
		public Model Model {
			get {
				return m_model;
			}
		}
		public float Shininess {
			get {
				return m_shininess;
			}
			set {
				m_shininess = value;
			}
		}
		#endregion
	}
}
