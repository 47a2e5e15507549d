/*
 * Holds one named surface material (shininess, ambient, diffuse and specular RGBA arrays, colour
 * and bump texture paths, and a map from string keys to face index lists) and turns it into the
 * library's Model3DMaterial. Both constructors start from opaque white and empty texture paths, so
 * any value a caller leaves out keeps that default.
 */
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;

namespace CaltaTec.Model3DStructure
{
	public class EMaterial : IMaterial3D
	{
		public Dictionary<string, List<uint>> facesAppliedTo = new Dictionary<string, List<uint>>();
		public int MaterialID { get; set; }
		public string Name { get; set; }
		public string TexPath { get; set; }
		public string TexBumpPath { get; set; }
		public float Shininess { get; set; }
		public float[] AmbientRGBA { get; set; }
		public float[] DiffuseRGBA { get; set; }
		public float[] SpecularRGBA { get; set; }
		public long Revision { get; set; }

		public EMaterial(string name)
		{
			this.Name = name;
			AmbientRGBA = new float[] { 1f, 1f, 1f, 1f };
			DiffuseRGBA = new float[] { 1f, 1f, 1f, 1f };
			SpecularRGBA = new float[] { 1f, 1f, 1f, 1f };
			TexPath = "";
			TexBumpPath = "";
		}

		/// <summary>
		/// The caller's colour arrays are copied element by element into the 4-element white
		/// defaults, so a 3-element input keeps alpha at 1, and an input longer than 4 makes
		/// Array.Copy throw.
		/// </summary>
		public EMaterial(string name, float shininess, float[] ambient_RGBA, float[] diffuse_RGBA, float[] specular_RGBA, string texturePath = null, string textureBumpPath = null, Dictionary<string, List<uint>> facesAppliedTo = null)
		{
			AmbientRGBA = new float[] { 1f, 1f, 1f, 1f };
			DiffuseRGBA = new float[] { 1f, 1f, 1f, 1f };
			SpecularRGBA = new float[] { 1f, 1f, 1f, 1f };
			TexPath = "";
			TexBumpPath = "";

			Name = name;
			Shininess = shininess;
			Array.Copy(ambient_RGBA, AmbientRGBA, ambient_RGBA.Length);
			Array.Copy(diffuse_RGBA, DiffuseRGBA, diffuse_RGBA.Length);
			Array.Copy(specular_RGBA, SpecularRGBA, specular_RGBA.Length);
			if (texturePath != null)
			{
				TexPath = texturePath;
			}
			if (textureBumpPath != null)
			{
				TexBumpPath = textureBumpPath;
			}
			if (facesAppliedTo != null)
			{
				this.facesAppliedTo = facesAppliedTo;
			}
		}

		/// <summary>
		/// MaterialID is rebuilt from a hash of Name, not read from the MaterialID property.
		/// ENode.ToNode3D hashes the mesh material's Name the same way, so a node and its material
		/// end up with the same ID.
		/// </summary>
		public Model3DMaterial ToModel3DMaterial()
		{
			return new Model3DMaterial()
			{
				MaterialID = UtilMethods.GetUniqueIntHashCode(Name),
				Name = Name,
				Shininess = Shininess,
				AmbientRGBA = AmbientRGBA,
				DiffuseRGBA = DiffuseRGBA,
				SpecularRGBA = SpecularRGBA,
				TexBumpPath = TexBumpPath,
				TexPath = TexPath
			};
		}
	}
}
