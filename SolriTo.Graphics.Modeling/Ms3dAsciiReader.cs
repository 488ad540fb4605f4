/*
 * Parses a line-based ASCII model format into a Model. ReadFile requires the first line to equal
 * MS3D_ASCII_HEADER. It then treats each line of the form name: count as a section header and
 * hands the stream to the matching method, which consumes that section's lines. Afterwards it adds
 * a default material, turns frame numbers into seconds, builds mesh boxes and face normals,
 * settles the model box and calls InitBones. Any exception ends the read with null.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections;

namespace SolriTo.Graphics.Modeling {
	public class Ms3dAsciiReader {
		#region Fields
		private static Ms3dAsciiReader m_instance = null;
		
		/// <summary>
		/// Invariant culture makes decimal points parse the same under any system locale.
		/// </summary>
		private readonly NumberFormatInfo NUMBER_FORMAT = CultureInfo.InvariantCulture.NumberFormat;
		
		// file header
		private const string MS3D_ASCII_HEADER = "// MilkShape 3D ASCII";

		// sections
		private const string MS3D_ASCII_MESHES = "Meshes";
		private const string MS3D_ASCII_FRAMES = "Frames";
		private const string MS3D_ASCII_FRAME  = "Frame";
		private const string MS3D_ASCII_MATERIALS = "Materials";
		private const string MS3D_ASCII_BONES = "Bones";
		private const string MS3D_ASCII_GROUP_COMMENTS = "GroupComments";
		private const string MS3D_ASCII_MATERIAL_COMMENTS = "MaterialComments";
		private const string MS3D_ASCII_BONE_COMMENTS = "BoneComments";
		private const string MS3D_ASCII_MODEL_COMMENTS = "ModelComment";

		/// <summary>
		/// ScaleTimeFps divides by this to turn frame numbers into seconds.
		/// </summary>
		private const float DEFAULT_FPS = 24.0f;
		#endregion
		
		#region Methods
		private Ms3dAsciiReader() {
		}
		public static Ms3dAsciiReader GetInstance() {
			if (m_instance == null)
				m_instance = new Ms3dAsciiReader();
				
			return m_instance;
		}
		/// <summary>
		/// Advances past sep by a fixed two characters, which matches the two-character backslash-n
		/// text the callers pass. For example, a\nb\n yields a and b, a trailing separator adds no
		/// empty item, and an empty string yields nothing.
		/// </summary>
		private string[] SplitString(string s, string sep) {
			int start = 0;
			int end = 0;
			ArrayList items = new ArrayList();
				
			while (end != -1 && start < s.Length) {
				end = s.IndexOf(sep, start);
						
				if (end == -1)
					end = s.Length;
						
				items.Add(s.Substring(start, end - start));

				start = end + 2;
			}
				
			return items.ToArray(typeof(string)) as string[];
		}
		private void ReadMeshes(Model model, StreamReader reader, int count) {
			model.m_meshes = new Mesh[count];
			
			for (int i = 0; i < count; ++i) {
				Mesh mesh = new Mesh();
				string[] line;
				
				// Header line: a quoted name, an unused field, then the material index, where -1
				// means none.
				line = reader.ReadLine().Split(' ');
				mesh.m_model = model;
				// Drops the first and last characters, which are the quotes around the name.
				mesh.m_name = line[0].Substring(1, line[0].Length - 2);
				mesh.m_materialIndex = int.Parse(line[2]);
				
				// vertices
				int vertexCount = int.Parse(reader.ReadLine().Trim());
				mesh.m_vertices = new Vertex[vertexCount];

				for (int j = 0; j < vertexCount; ++j) {
					line = reader.ReadLine().Split(' ');

					Vertex vertex = new Vertex();
					
					// Field 0 is skipped, and fields 1 to 6 are x, y, z, u, v and the bone index;
					// the transformed copies start equal to the raw values.
					vertex.m_x = float.Parse(line[1], NUMBER_FORMAT);
					vertex.m_y = float.Parse(line[2], NUMBER_FORMAT);
					vertex.m_z = float.Parse(line[3], NUMBER_FORMAT);
					vertex.m_transX = vertex.m_x;
					vertex.m_transY = vertex.m_y;
					vertex.m_transZ = vertex.m_z;

					vertex.m_texCoordU = float.Parse(line[4], NUMBER_FORMAT);
					vertex.m_texCoordV = float.Parse(line[5], NUMBER_FORMAT);
					vertex.m_transTexCoordU = vertex.m_texCoordU;
					vertex.m_transTexCoordV = vertex.m_texCoordV;
					
					vertex.m_boneIndex = int.Parse(line[6]);
					
					mesh.m_vertices[j] = vertex;
				}
				
				// vertex normals
				int vertexNormalCount = int.Parse(reader.ReadLine().Trim());
				// Normals form their own list, and the triangle lines refer to them by index.
				Math.Vector[] normals = new Math.Vector[vertexNormalCount];

				for (int j = 0; j < vertexNormalCount; ++j) {
					line = reader.ReadLine().Split(' ');
					
					normals[j] = new Math.Vector(float.Parse(line[0], NUMBER_FORMAT), float.Parse(line[1], NUMBER_FORMAT), float.Parse(line[2], NUMBER_FORMAT));
				}
				
				// indices
				int indexCount = int.Parse(reader.ReadLine().Trim());
				// indexCount counts triangles, so each triangle reserves three indices and one
				// face normal slot.
				mesh.m_indices = new int[indexCount * 3];
				mesh.m_normals = new Math.Vector[indexCount];
				mesh.m_transNormals = new Math.Vector[indexCount];

				for (int j = 0; j < indexCount; ++j) {
					line = reader.ReadLine().Split(' ');
					
					int p1 = int.Parse(line[1]);
					int p2 = int.Parse(line[2]);
					int p3 = int.Parse(line[3]);
					
					mesh.m_indices[3 * j + 0] = p1;
					mesh.m_indices[3 * j + 1] = p2;
					mesh.m_indices[3 * j + 2] = p3;
					
					// Fields 4 to 6 pick each corner's normal, and a vertex shared by several
					// triangles keeps the normal from the last triangle that names it.
					mesh.m_vertices[p1].Normal = new Math.Vector(normals[int.Parse(line[4])]);
					mesh.m_vertices[p2].Normal = new Math.Vector(normals[int.Parse(line[5])]);
					mesh.m_vertices[p3].Normal = new Math.Vector(normals[int.Parse(line[6])]);
				}
				
				model.m_meshes[i] = mesh;
			}
		}
		private void ReadMaterials(Model model, StreamReader reader, int count) {
			model.m_materials = new Material[count];
			
			for (int i = 0; i < count; ++i) {
				Material material = new Material();
				material.m_model = model;
				string[] line;
				
				reader.ReadLine();
				
				line = reader.ReadLine().Split(' ');
				material.m_ambient = new float[]{float.Parse(line[0], NUMBER_FORMAT), float.Parse(line[1], NUMBER_FORMAT), float.Parse(line[2], NUMBER_FORMAT), float.Parse(line[3], NUMBER_FORMAT)};

				line = reader.ReadLine().Split(' ');
				material.m_diffuse = new float[]{float.Parse(line[0], NUMBER_FORMAT), float.Parse(line[1], NUMBER_FORMAT), float.Parse(line[2], NUMBER_FORMAT), float.Parse(line[3], NUMBER_FORMAT)};

				line = reader.ReadLine().Split(' ');
				material.m_specular = new float[]{float.Parse(line[0], NUMBER_FORMAT), float.Parse(line[1], NUMBER_FORMAT), float.Parse(line[2], NUMBER_FORMAT), float.Parse(line[3], NUMBER_FORMAT)};

				// emissive
				reader.ReadLine();

				material.m_shininess = float.Parse(reader.ReadLine().Trim(), NUMBER_FORMAT);
				material.m_opacity = float.Parse(reader.ReadLine().Trim(), NUMBER_FORMAT);
				// The texture path, with surrounding spaces and quotes removed.
				material.m_texture = reader.ReadLine().TrimStart(' ', '\"').TrimEnd(' ', '\"');
				
				reader.ReadLine();
				
				model.m_materials[i] = material;
			}
		}
		private void ReadBones(Model model, StreamReader reader, int count) {
			model.m_bones = new Bone[count];
			
			// Names read so far, used to turn parent names into indices.
			string[] names = new string[count];
			
			for (int i = 0; i < count; ++i) {
				Bone bone = new Bone();
				bone.m_model = model;
				string[] line;

				//name
				names[i] = reader.ReadLine();
				
				//parent
				string parent = reader.ReadLine();
				if (parent != "") {
					// Only earlier bones are searched, so a parent index is always below its
					// child's, which InitBones and AdvanceToTime rely on. An unmatched name leaves
					// the bone as a root, and among duplicate names the last earlier match wins.
					for (int j = 0; j < i; ++j)
						if (names[j] == parent)
							bone.m_parentIndex = j;
				}
					
				//position rotation
				line = reader.ReadLine().Split(' ');
				// Field 0 is skipped; fields 1 to 3 are the rest position and 4 to 6 the rest
				// rotation.
				bone.m_position = new Math.Vector(float.Parse(line[1], NUMBER_FORMAT), float.Parse(line[2], NUMBER_FORMAT), float.Parse(line[3], NUMBER_FORMAT));
				bone.m_rotation = new Math.Vector(float.Parse(line[4], NUMBER_FORMAT), float.Parse(line[5], NUMBER_FORMAT), float.Parse(line[6], NUMBER_FORMAT));
				
				//position keyframes
				int positionKeyCount = int.Parse(reader.ReadLine().Trim());
				
				AnimationKey[] keys = new AnimationKey[positionKeyCount];
				
				for (int j = 0; j < positionKeyCount; ++j) {
					line = reader.ReadLine().Split(' ');
					
					AnimationKey key = new AnimationKey();
					
					key.m_time = float.Parse(line[0], NUMBER_FORMAT);
					key.m_position = new Math.Vector(float.Parse(line[1], NUMBER_FORMAT), float.Parse(line[2], NUMBER_FORMAT), float.Parse(line[3], NUMBER_FORMAT));
					
					keys[j] = key;
				}
				
				//rotation keyframes
				int rotationKeyCount = int.Parse(reader.ReadLine().Trim());
				// Rotation key j fills the same slot as position key j and keeps that key's time.
				// Any extra rotation keys get new keys with the rotation line's time and a zero
				// position.
				if (rotationKeyCount > positionKeyCount)
					Array.Resize(ref keys, rotationKeyCount);
				for (int j = 0; j < rotationKeyCount; ++j) {
					line = reader.ReadLine().Split(' ');
					
					if (keys[j] == null) {
						keys[j] = new AnimationKey();
						keys[j].m_time = float.Parse(line[0], NUMBER_FORMAT);
					}
					keys[j].m_rotation = new Math.Vector(float.Parse(line[1], NUMBER_FORMAT), float.Parse(line[2], NUMBER_FORMAT), float.Parse(line[3], NUMBER_FORMAT));
				}
				
				bone.m_animationKeys = keys;
				model.m_bones[i] = bone;
			}
		}
		private void ReadBoneComments(Model model, StreamReader reader, int count) {
			for (int i = 0; i < count; ++i) {
				// Each entry is a bone index line followed by one line of key scales separated by
				// the backslash-n text.
				int index = int.Parse(reader.ReadLine());
				string[] line;
				
				int j = 0;
				
				foreach (string key in SplitString(reader.ReadLine().Trim(), "\\n")) {
					line = key.Split(' ');
					// Fields 1 to 3 of each part set, in place, the scale of the bone's next key
					// in key order.
					model.Bones[index].AnimationKeys[j++].Scale.Set(float.Parse(line[1], NUMBER_FORMAT), float.Parse(line[2], NUMBER_FORMAT), float.Parse(line[3], NUMBER_FORMAT));
				}
			}
		}
		private void ReadModelComments(Model model, StreamReader reader, int count) {
			for (int i = 0; i < count; ++i) {
				string[] coords = SplitString(reader.ReadLine(), "\\n");
				
				// Only a comment with exactly two parts, min and max, sets the model box;
				// otherwise ReadFile computes the box from the meshes.
				if (coords.Length == 2) {
					model.m_box = new Math.BoundingBox();
					
					string[] min = coords[0].Split(' ');
					string[] max = coords[1].Split(' ');
					model.m_box.Min.Set(float.Parse(min[0], NUMBER_FORMAT), float.Parse(min[1], NUMBER_FORMAT), float.Parse(min[2], NUMBER_FORMAT));
					model.m_box.Max.Set(float.Parse(max[0], NUMBER_FORMAT), float.Parse(max[1], NUMBER_FORMAT), float.Parse(max[2], NUMBER_FORMAT));
				}
			}
		}
		/// <summary>
		/// Consumes nothing, which leaves the section's lines to the loop in ReadFile.
		/// </summary>
		private void ReadComments(Model model, StreamReader reader, int count) {
		}
		private void ReadFrames(Model model, string[] line) {
			// Stores the frame count as the duration, which ScaleTimeFps later converts to
			// seconds.
			model.m_duration = int.Parse(line[1].Trim());
		}
		private void ReadFrame(Model model, string[] line) {
		}
		
		private void AddDefaultMaterial(Model model) {
			// One shared default material is appended the first time a mesh has index -1, and
			// every such mesh gets its index. For example, with three materials and two unassigned
			// meshes, both meshes get index 3 and the array grows to four.
			int index = -1;
			
			foreach (Mesh mesh in model.m_meshes)
				if (mesh.MaterialIndex == -1) {
					if (index == -1) {
						Material material = new Material();
						material.m_model = model;
						material.m_ambient = new float[]{0.7f, 0.7f, 0.7f, 1.0f};
						material.m_diffuse = new float[]{0.8f, 0.8f, 0.8f, 1.0f};
						material.m_specular = new float[]{0.2f, 0.2f, 0.2f, 1.0f};
						
						index = model.m_materials.Length;
						Material[] materials = new Material[index + 1];
						model.m_materials.CopyTo(materials, 0);
						model.m_materials = materials;
						model.m_materials[index] = material;
					}
					
					mesh.m_materialIndex = index;
				}
		}
		private void ScaleTimeFps(Model model) {
			// Frames count from 1, so frame f becomes (f - 1) / 24 seconds: frame 1 is 0 seconds
			// and frame 25 is 1 second.
			model.m_duration = (model.m_duration - 1) / DEFAULT_FPS;
			model.m_time = 0;
			
			foreach (Bone bone in model.m_bones)
				foreach (AnimationKey key in bone.AnimationKeys)
					key.m_time = (key.m_time - 1) / DEFAULT_FPS;
		}
		public Model ReadFile(string filename) {
			StreamReader reader = null;
			try {
				reader = new StreamReader(filename);
	
				Model model = new Model();
	
				string line = reader.ReadLine();
				if (line != MS3D_ASCII_HEADER) {
					reader.Close();
					return null;
				}

				while ((line = reader.ReadLine()) != null) {
					string[] tokens = line.Split(':');

					// Only lines with exactly one colon are section headers, and every other line
					// is skipped.
					if (tokens.Length == 2) {
						int count = int.Parse(tokens[1].Trim());

						switch (tokens[0].Trim()) {
							case MS3D_ASCII_MESHES:
								ReadMeshes(model, reader, count);
								break;
							case MS3D_ASCII_MATERIALS:
								ReadMaterials(model, reader, count);
								break;
							case MS3D_ASCII_BONES:
								ReadBones(model, reader, count);
								break;
							case MS3D_ASCII_GROUP_COMMENTS:
								ReadComments(model, reader, count);
								break;
							case MS3D_ASCII_MATERIAL_COMMENTS:
								ReadComments(model, reader, count);
								break;
							case MS3D_ASCII_BONE_COMMENTS:
								ReadBoneComments(model, reader, count);
								break;
							case MS3D_ASCII_MODEL_COMMENTS:
								ReadModelComments(model, reader, count);
								break;
							case MS3D_ASCII_FRAMES:
								ReadFrames(model, tokens);
								break;
							case MS3D_ASCII_FRAME:
								ReadFrame(model, tokens);
								break;
						}
					}
				}
				reader.Close();
				
				AddDefaultMaterial(model);
				ScaleTimeFps(model);
				
				// This runs before InitBones, while posed positions still equal the file
				// positions, so the mesh boxes bound the unposed geometry.
				foreach (Mesh mesh in model.m_meshes) {
					mesh.UpdateBoundingBox();
					mesh.UpdateFaceNormals();
				}
				
				if (model.m_box == null)
					model.m_box = model.CalculateBoundingBox();
				model.m_transBox = new Math.BoundingBox(model.m_box.Min, model.m_box.Max);
				
				// Runs last because it needs the bones, the meshes and the model box, and it ends
				// by posing the model at time zero.
				model.InitBones();
				
				return model;
			} catch {
				// Any exception, such as a parse failure or a section cut short by the end of the
				// file, closes the stream and makes ReadFile return null.
				if (reader != null)
					reader.Close();
			}
			
			return null;
		}
		#endregion
	}
}
