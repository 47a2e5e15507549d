/*
 * Maps a 3D model reference for XmlSerializer, with its file path and scale read from the filePath
 * and modelScale attributes.
 */
using System.Xml.Serialization;

namespace NaviModel.NaviPac.Configuration.DataModel.Model3D
{
	public class Model3DContainer
	{
		[XmlAttribute("filePath")]
		public string FilePath { get; set; }

		[XmlAttribute("modelScale")]
		public double ModelScale { get; set; }

		// Default Ctors
		public Model3DContainer() : base() { }

	} // Model3DContainer

} // Ns
