/*
 * Stores one mesh as flat arrays (x,y,z per vertex, three face indices per triangle) plus
 * per-point attribute lists. The constructor then rebuilds the mesh so that each vertex owns
 * exactly one normal and one UV. The order of steps matters: null normals and UVs become empty
 * arrays before the rebuild reads their lengths, and colours are built after it, so the colour
 * count and the attribute lists follow the new vertex numbering. The remaining methods work in
 * place on the vertices, or add into buffers the caller provides, for bounding boxes, centring and
 * value lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CaltaTec.Model3DStructure
{
	public class EMesh
	{
		public string name;

		public double[] vertices;
		public float[] normals;
		public float[] uvs;

		/// <summary>
		/// Indices into the vertex triples, three per triangle. ENode divides the length by 3 to
		/// get a face count.
		/// </summary>
		public uint[] faces;

		/// <summary>
		/// Per-vertex RGBA, four floats per vertex. These stay null when the mesh has no
		/// attributes.
		/// </summary>
		public float[] diffColor;
		public float[] ambColor;
		public float[] specColor;
		public EMaterial material;

		public SortedSet<int> selectedIndices = new SortedSet<int>();

		/// <summary>
		/// Lists keyed by attribute name and indexed by point. After the rebuild they hold one
		/// entry per new vertex.
		/// </summary>
		public Dictionary<string, List<double>> attributes;

		public EMesh(string name, double[] vertices, float[] normals, float[] uvs, uint[] faces, int[] allNormals_Idx, int[] allUVs_Idx, EMaterial material,
			Dictionary<string, List<double>> attributes = null)
		{
			this.name = name;
			this.vertices = vertices;
			this.normals = normals;
			this.uvs = uvs;

			if (this.normals == null)
			{
				this.normals = new float[0];
			}
			if (this.uvs == null)
			{
				this.uvs = new float[0];
			}

			this.faces = faces;
			this.material = material;
			this.attributes = attributes == null ? new Dictionary<string, List<double>>() : attributes;

			MakeEqualAmountsOfVertices_Normals_UVs(allNormals_Idx, allUVs_Idx);

			AssigColorInfoFromAttributes(this.vertices.Length / 3);
		}

		private void FillWithDefaultColoring(float[] diffColor)
		{
			for (int i = 0; i < diffColor.Length; i++)
			{
				diffColor[i] = 1f;
			}
		}

		/// <summary>
		/// A colour channel set counts only when all three of its keys are present. The three
		/// arrays are allocated whenever there is at least one attribute, so a mesh with unrelated
		/// attributes gets all-zero colours.
		/// </summary>
		private void AssigColorInfoFromAttributes(int amount)
		{
			if (attributes == null || attributes.Count == 0)
			{
				return;
			}

			bool hasDiffuseColors_0 = attributes.TryGetValue("diffuse_red", out List<double> diffuse_redChannel);
			bool hasDiffuseColors_1 = attributes.TryGetValue("diffuse_green", out List<double> diffuse_greenChannel);
			bool hasDiffuseColors_2 = attributes.TryGetValue("diffuse_blue", out List<double> diffuse_blueChannel);

			bool hasAmbienstColors_0 = attributes.TryGetValue("ambient_red", out List<double> ambient_redChannel);
			bool hasAmbienstColors_1 = attributes.TryGetValue("ambient_green", out List<double> ambient_greenChannel);
			bool hasAmbienstColors_2 = attributes.TryGetValue("ambient_blue", out List<double> ambient_blueChannel);

			bool hasSpecularColors_0 = attributes.TryGetValue("specular_red", out List<double> specular_redChannel);
			bool hasSpecularColors_1 = attributes.TryGetValue("specular_green", out List<double> specular_greenChannel);
			bool hasSpecularColors_2 = attributes.TryGetValue("specular_blue", out List<double> specular_blueChannel);

			bool hasRed = attributes.TryGetValue("red", out List<double> red);
			bool hasGreen = attributes.TryGetValue("green", out List<double> green);
			bool hasBlue = attributes.TryGetValue("blue", out List<double> blue);

			bool hasDiffuse = hasDiffuseColors_0 && hasDiffuseColors_1 && hasDiffuseColors_2;
			bool hasAmbient = hasAmbienstColors_0 && hasAmbienstColors_1 && hasAmbienstColors_2;
			bool hasSpecular = hasSpecularColors_0 && hasSpecularColors_1 && hasSpecularColors_2;
			bool hasDefaultColoring = hasRed && hasGreen && hasBlue;

			//now preallocate based on this info
			diffColor = new float[amount * 4];
			ambColor = new float[amount * 4];
			specColor = new float[amount * 4];

			if (hasDiffuse || hasDefaultColoring)
			{
				FillWithDefaultColoring(diffColor);
			}

			if (hasAmbient)
			{
				FillWithDefaultColoring(ambColor);
			}

			if (hasSpecular)
			{
				FillWithDefaultColoring(specColor);
			}


			if (hasDiffuse)
			{
				for (int i = 0; i < amount; i++)
				{
					diffColor[i * 4] = GetColorValue(diffuse_redChannel, i);
					diffColor[i * 4 + 1] = GetColorValue(diffuse_greenChannel, i);
					diffColor[i * 4 + 2] = GetColorValue(diffuse_blueChannel, i);
					diffColor[i * 4 + 3] = 1f;
				}

			}
			if (hasAmbient)
			{
				for (int i = 0; i < amount; i++)
				{
					ambColor[i * 4] = GetColorValue(ambient_redChannel, i);
					ambColor[i * 4 + 1] = GetColorValue(ambient_greenChannel, i);
					ambColor[i * 4 + 2] = GetColorValue(ambient_blueChannel, i);
					ambColor[i * 4 + 3] = 1f;
				}

			}

			if (hasSpecular)
			{
				for (int i = 0; i < amount; i++)
				{
					specColor[i * 4] = GetColorValue(specular_redChannel, i);
					specColor[i * 4 + 1] = GetColorValue(specular_greenChannel, i);
					specColor[i * 4 + 2] = GetColorValue(specular_blueChannel, i);
					specColor[i * 4 + 3] = 1f;
				}
			}

			// This block runs after the diffuse_* block, so plain red, green and blue values win
			// when both sets are present.
			if (hasDefaultColoring)
			{
				for (int i = 0; i < amount; i++)
				{
					diffColor[i * 4] = GetColorValue(red, i);
					diffColor[i * 4 + 1] = GetColorValue(green, i);
					diffColor[i * 4 + 2] = GetColorValue(blue, i);
					diffColor[i * 4 + 3] = 1f;
				}
			}
		}

		/// <summary>
		/// A value above 1 is taken to be on a 0–255 scale. For example, 128 becomes 128/255 ≈
		/// 0.502, while 0.5 and 1 are kept as they are. An index past the end of the list throws.
		/// </summary>
		static float GetColorValue(List<double> attributes, int i)
		{
			float val = Convert.ToSingle(attributes[i], CultureInfo.InvariantCulture);
			val = val > 1 ? val / 255f : val;
			return val;
		}

		private void ScaleVertices(double[] vertices, float scale)
		{
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] *= scale;
			}
		}

		/// <summary>
		/// Returns without change when the array lengths already match, or when either index array
		/// is null. An empty index array falls back to the position indices. Each face corner is
		/// then made unique by its point, UV and normal indices. For example, faces [0,1,2, 2,1,3]
		/// with matching UV and normal indices give 4 new vertices, while a point used with two
		/// different UV indices becomes two vertices.
		/// </summary>
		private void MakeEqualAmountsOfVertices_Normals_UVs(int[] allNormals_Idx, int[] allUVs_Idx)
		{
			if (vertices.Length == normals.Length && vertices.Length == uvs.Length)
			{
				return;
			}
			if (allNormals_Idx == null || allUVs_Idx == null)
			{
				return;
			}

			bool normalsAreEmpty = allNormals_Idx.Length == 0;
			bool uvsAreEmpty = allUVs_Idx.Length == 0;

			if (normalsAreEmpty)
			{
				allNormals_Idx = new int[faces.Length];
			}
			if (uvsAreEmpty)
			{
				allUVs_Idx = new int[faces.Length];
			}


			if (normalsAreEmpty || uvsAreEmpty)
			{
				for (int idx = 0; idx < faces.Length; idx++)
				{
					int point_idx = (int)faces[idx];
					if (normalsAreEmpty)
					{
						allNormals_Idx[idx] = point_idx;
					}
					if (uvsAreEmpty)
					{
						allUVs_Idx[idx] = point_idx;
					}
				}
			}

			// Computed normals are per point, so the normal index of each corner is reset to its
			// point index, replacing any indices that were passed in.
			if (normals.Length == 0)
			{
				normals = Utilities.CalculateNormals(vertices, faces);
				for (int idx = 0; idx < faces.Length; idx++)
				{
					allNormals_Idx[idx] = (int)faces[idx];
				}
			}

			//but now the texture handling
			bool hasSensibleUV = false;
			// With no UVs supplied, each new vertex gets three zero UV values.
			if (uvs.Length == 0)
			{
				hasSensibleUV = true;
			}


			List<double> nVertices = new List<double>();
			List<float> nNormals = new List<float>();
			List<float> nUVs = new List<float>();
			Dictionary<string, List<double>> nAttributes = new Dictionary<string, List<double>>();
			foreach (string key in attributes.Keys)
			{
				nAttributes[key] = new List<double>();
			}

			uint[] newFaceIndices = new uint[faces.Length];
			Dictionary<string, uint> entryIndexMap = new Dictionary<string, uint>();

			bool entryExists = false;
			uint newIndex = 0;
			for (int idx = 0; idx < faces.Length; idx++)
			{
				int point_idx = (int)faces[idx];
				int normal_idx = allNormals_Idx[idx];
				int uv_idx = allUVs_Idx[idx];


				// For example, point 5 with UV 2 and normal 7 gives the key "5|2|7". Corners with
				// the same key share one new vertex.
				string key = point_idx.ToString() + "|" + uv_idx.ToString() + "|" + normal_idx.ToString();
				if (entryIndexMap.ContainsKey(key))
				{
					entryExists = true;
				}
				else
				{
					entryIndexMap.Add(key, newIndex++);
					entryExists = false;
				}

				if (!entryExists)
				{
					// A point or normal index that lies past the end of its array gives 0 instead
					// of throwing.
					nVertices.Add(point_idx * 3 < vertices.Length ? vertices[point_idx * 3] : 0);
					nVertices.Add(point_idx * 3 + 1 < vertices.Length ? vertices[point_idx * 3 + 1] : 0);
					nVertices.Add(point_idx * 3 + 2 < vertices.Length ? vertices[point_idx * 3 + 2] : 0);

					nNormals.Add(normal_idx * 3 < normals.Length ? normals[normal_idx * 3] : 0);
					nNormals.Add(normal_idx * 3 + 1 < normals.Length ? normals[normal_idx * 3 + 1] : 0);
					nNormals.Add(normal_idx * 3 + 2 < normals.Length ? normals[normal_idx * 3 + 2] : 0);


					foreach (string key1 in attributes.Keys)
					{
						// Each attribute list must have an entry for every point index that
						// appears in faces, or this line throws.
						nAttributes[key1].Add(attributes[key1][point_idx]);
					}

					if (!hasSensibleUV)
					{
						nUVs.Add(uv_idx * 2 < uvs.Length ? uvs[uv_idx * 2] : 0);
						nUVs.Add(uv_idx * 2 + 1 < uvs.Length ? uvs[uv_idx * 2 + 1] : 0);
						// UVs are written three floats per vertex, with the third always 0.
						nUVs.Add(0);
					}
					else
					{
						nUVs.Add(0);
						nUVs.Add(0);
						nUVs.Add(0);
					}
				}
				newFaceIndices[idx] = entryIndexMap[key];
			}
			vertices = nVertices.ToArray();
			normals = nNormals.ToArray();
			uvs = nUVs.ToArray();
			faces = newFaceIndices;
			attributes = nAttributes;
		}

		/// <summary>
		/// Widens the caller's min and max arrays in place, so the same arrays can collect bounds
		/// across several meshes. The arrays must be seeded before the first call.
		/// </summary>
		public void FindMinMax(double[] min, double[] max)
		{
			if (vertices == null)
			{
				return;
			}
			for (int i = 0; i < vertices.Length; i += 3)
			{
				if (vertices[i] < min[0])
				{
					min[0] = vertices[i];
				}
				else if (vertices[i] > max[0])
				{
					max[0] = vertices[i];
				}

				if (vertices[i + 1] < min[1])
				{
					min[1] = vertices[i + 1];
				}
				else if (vertices[i + 1] > max[1])
				{
					max[1] = vertices[i + 1];
				}

				if (vertices[i + 2] < min[2])
				{
					min[2] = vertices[i + 2];
				}
				else if (vertices[i + 2] > max[2])
				{
					max[2] = vertices[i + 2];
				}
			}
		}

		/// <summary>
		/// Adds every x, y and z into average and counts the points. The caller divides by
		/// pointsAmount to get the mean.
		/// </summary>
		public void SumPoints(double[] average, ref int pointsAmount)
		{
			if (vertices == null)
			{
				return;
			}

			int idx = 0;
			while (idx < vertices.Length)
			{
				average[0] += vertices[idx++];
				average[1] += vertices[idx++];
				average[2] += vertices[idx++];
				pointsAmount++;
			}
		}

		/// <summary>
		/// Moves every vertex in place. For example, center (1,2,3) moves the point (1,2,3) to the
		/// origin.
		/// </summary>
		public void TranslatePoints(double[] center)
		{
			if (vertices == null)
			{
				return;
			}

			int idx = 0;
			while (idx < vertices.Length)
			{
				vertices[idx++] -= center[0];
				vertices[idx++] -= center[1];
				vertices[idx++] -= center[2];
			}
		}

		/// <summary>
		/// idx is a flat index into the coordinate array, not a vertex number. An index out of
		/// range, or a null array, gives 0.
		/// </summary>
		public double GetVertexValue(uint idx)
		{
			if (vertices == null || vertices.Length <= idx)
			{
				return 0.0;
			}

			return vertices[idx];
		}

	}


}
