/*
 * Static helpers shared by the ROV protocol code. They cover licence and ROV-type lookup cached in
 * static fields, 3D model loading that falls back to the installed ROV model, and several packet
 * checksums and CRCs whose lookup tables are built on first use. They also cover pressure and
 * depth formulas, geodesic distances, value scaling and clamping, and Euler-angle conversion.
 * Members that change target lines or waypoints re-invoke themselves on the main form's thread
 * when called from another thread, then find items by name and create them if absent.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.GeneralObject;
using NaviModel.ProjectTree;
using NaviModel.ROV_Protocols.PRO4PROTOCOL.Helper_Classes;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using Alvetro.Utils;
using System.IO;
using NaviModel.ROV_Protocols.Manipulator.Inuktun2.HeaderInformation;
using Models3D;
using Point = System.Drawing.Point;
using Point3D = Alvetro.Common.MGeometry.EVector3D;
using static Alvetro.AlvetroLock;
using Matrix = Alvetro.Common.MGeometry.EMatrix;
using PhotogrammetryUtils;

namespace NaviModel.ROV_Protocols
{
	public static class Utility
	{
		/// <summary>
		/// Cached licence key. A non-null value means Variant has already been read, so
		/// GetMobulaLicenseVariant skips the licence query on later calls.
		/// </summary>
		private static Alvetro.AlvetroLock.key key;
		/// <summary>
		/// Variant read from the licence flags; it only holds a real value once key is non-null.
		/// </summary>
		private static MobulaVariant Variant;

		private const uint INITIAL_XOR_CHECKSUM_SEED = 0xFFFFFFFF;
		private const uint FINAL_XOR_CHECKSUM_SEED = 0xFFFFFFFF;
		/// <summary>
		/// Start value and final XOR mask for ComputeCRC8. With no input bytes the result is 0 ^
		/// 0xFF = 0xFF.
		/// </summary>
		private const byte INITIAL_CRC_VALUE = 0;
		private const byte FINAL_CRC_XOR_VALUE = 0xFF;

		public const string UTF16ResumeSymbol = "\u23F5"; //&#x23F5;Play Button &#x23F5;&#xFE0E;textstyle
		public const string UTF16PauseSymbol = "\u23F8"; //&#x23F8;Pause Button &#x23F8;&#xFE0E;text style
		
		/// <summary>
		/// Compares, case-sensitively, against the names of four MobulaRovTypes members, so it
		/// expects strings in the form GetROVType returns. The default type that GetROVTypeFromFile
		/// falls back to is not among them and gives false.
		/// </summary>
		public static bool IsRovABlueRovVariant(string rovType) => 
						rovType == nameof(Alvetro.AlvetroLock.MobulaRovTypes.Simulator) || 
						rovType == nameof(Alvetro.AlvetroLock.MobulaRovTypes.Flappy) ||
						rovType == nameof(Alvetro.AlvetroLock.MobulaRovTypes.ACOMAR) || 
						rovType == nameof(Alvetro.AlvetroLock.MobulaRovTypes.ResearchProjects);
		/// <summary>
		/// Splits the path into folder, name and extension and hands them to GetModel. With a null
		/// path every part comes back null from the Path methods, so GetModel returns null at once
		/// and the installed ROV model is loaded instead.
		/// </summary>
		public static NM3DObject GetROVModel(string modelPath = null)
		{
			string extension = Path.GetExtension(modelPath);
			string name = Path.GetFileNameWithoutExtension(modelPath);
			string path = Path.GetDirectoryName(modelPath);
			
			NM3DObject model = GetModel(path, name, extension);

			//If model not found, assume ROV.3ds is fit to load
			if (model == null)
			{
				// This fallback can also return null if that file is absent, and the caller then
				// gets null.
				model = GetModel(EUtil.GetInstallFolder() + @"\3D Models\ROV", "ROV", ".3ds");
			}

			return model;
		}
		/// <summary>
		/// A model stored in the project under modelName is used before any file on disk with the
		/// same name. The result is null only when both lookups miss, or when both path and name
		/// are null.
		/// </summary>
		public static NM3DObject GetModel(string modelPath, string modelName, string extension = "3DS")
		{
			if (modelPath == null && modelName == null)
			{
				return null;
			}

			NM3DObject model = FindModelInProject(modelName);
			if (model != null)
			{
				return model;
			}

			model = FindModel(modelPath, modelName, extension);

			return model;
		}

		private static NM3DObject FindModelInProject(string modelName)
		{
			// Project models sit in a per-model subfolder:
			// <DataPath>\<savefolder>\<name>\<name><databaseExt>.
			string projectPath = System.IO.Path.Combine(GlobalSingleton.DataModel.DataPath,
				E3DModelManager.savefolder);

			string filepath = projectPath + "\\" + modelName + "\\" + modelName + DatabaseModel3D_SQL.databaseExt;

			if (File.Exists(filepath))
			{
				return NM3DObject.Load3DModelInfo(filepath, null, NM3DObject.ImportOptions.Target, false);
			}

			return null;
		}

		private static NM3DObject FindModel(string modelPath, string modelName, string extension = "3DS")
		{
			if (modelPath == null && modelName == null)
			{
				return null;
			}
			// A dot is inserted only when the extension lacks one. For example, path C:\Models
			// with name ROV gives C:\Models\ROV.3DS for both "3DS" and ".3DS".
			string ext = extension[0] == '.' ? "" : ".";
			string filepath = modelPath + @"\" + modelName + ext + extension;
				
			if (File.Exists(filepath))
			{
				return NM3DObject.Load3DModelInfo(filepath, null, NM3DObject.ImportOptions.Target, false);
			}

			return null;
		}
		/// <summary>
		/// Returns the ROV type. 
		/// The ROV type allowed by the license has priority; if the license allows none, the type from the ROVType.txt file is used.
		/// </summary>
		public static string GetROVType()
		{
			// The first result is kept in ROVType for the rest of the process. Changes to the
			// licence or to ROVType.txt after the first call are not seen.
			if (ROVType != null)
			{
				return ROVType;
			}

			string rovType;
			Alvetro.AlvetroLock.MobulaRovTypes allowedMobulaRovType = Alvetro.AlvetroLock.GetAllowedMobulaRovType(System.Windows.Forms.Application.StartupPath);
			// The file is read on the first call even when the licence decides the type. Its value
			// is used only when the licence reports -1.
			string rovTypeFromFile = GetROVTypeFromFile();
			if ((int)allowedMobulaRovType == -1)
			{
				rovType = rovTypeFromFile;
			}
			else
			{
				rovType = allowedMobulaRovType.ToString();
			}


			ROVType = rovType;
			return rovType;
		}
		
		/// <summary>
		/// Cache for GetROVType, null until the first call.
		/// </summary>
		private static string ROVType = null;

		/// <summary>
		/// Enum name of the licence variant, for example "Pro", or "Error" when no key is found.
		/// </summary>
		public static string GetMobulaVariant()
		{
			return GetMobulaLicenseVariant().ToString();
		}

		/// <summary>
		/// While key stays null, every call queries the licence again and returns Error. Once a key
		/// is found, its variant is cached and returned without another query.
		/// </summary>
		public static MobulaVariant GetMobulaLicenseVariant()
		{
			if (key != null)
			{
				return Variant;
			}

			key = Alvetro.AlvetroLock.getLegalKey((Alvetro.AlvetroLock.Flags)1024, System.Windows.Forms.Application.StartupPath, true);
			if (key == null)
			{
				return MobulaVariant.Error;
			}
			Variant = GetMobulaVariant(key.flags);
			return Variant;
		}

		/// <summary>
		/// The variant is the flag at index 3. A shorter or null array throws and yields Error. The
		/// cast accepts any integer, so a value not listed in MobulaVariant comes back as an
		/// undefined enum value rather than Error.
		/// </summary>
		private static MobulaVariant GetMobulaVariant(int[] flags)
		{
			try
			{
				return (MobulaVariant)flags[3];
			}
			catch (Exception)
			{
				return MobulaVariant.Error;
			}
		}
		/// <summary>
		/// Takes the longest matching folder name from the directory scan and returns the word
		/// after its last space, or "" when the scan finds none.
		/// </summary>
		private static string GetMobulaInstallVariant()
		{
			string installDirectory = GetNameOfInstallDirectory_Debug();

			return ExtractInstallVariantFromInstallDirectory(installDirectory);
		}
		/// <summary>
		/// Picks the longest directory name under the ALVETRO folder on drive C that contains
		/// "Mobula". Returns null when there is none, and throws if the parent folder does not
		/// exist.
		/// </summary>
		private static string GetNameOfInstallDirectory_Debug()
		{
			string[] mobulaDirectories = Directory.GetDirectories(@"C:\ALVETRO").Where(name => name.Contains("Mobula")).ToArray();

			if (!mobulaDirectories.Any())
			{
				return null;
			}

			return mobulaDirectories.MaxBy(directory => directory.Length);
		}
		/// <summary>
		/// Returns the text after the last whitespace in the path. For example, "C:\ALVETRO\Mobula
		/// Pro" gives "Pro". Index 0 is never examined, and a path with no whitespace returns
		/// everything except its first character.
		/// </summary>
		private static string ExtractInstallVariantFromInstallDirectory(string installDirectory)
		{
			string endOfFilename = "";
			if (installDirectory == null)
			{
				return endOfFilename;
			}
			for (int characterIndex = installDirectory.Length - 1; characterIndex > 0; characterIndex--)
			{
				char character = installDirectory[characterIndex];
				if (Char.IsWhiteSpace(character))
				{
					break;
				}

				endOfFilename += character;
			}
			// Characters were collected from the end backwards, so they are reversed before
			// returning.
			return new string(endOfFilename.Reverse().ToArray());
		}
		public enum IsNavigatingAnswer
		{
			Yes, No, Cancel
		}
		
		/// <summary>
		/// The cast relies on EMessageBox.Show returning the position of the pressed button in
		/// "Yes|No|Cancel", which matches the enum order Yes=0, No=1, Cancel=2.
		/// </summary>
		public static IsNavigatingAnswer ShowIsNavigatingMessageBox()
		{
			return (IsNavigatingAnswer) EMessageBox.Show("Start new navigation task?", "Another navigation task is already in progress", "Yes|No|Cancel");
		}

		/// <summary>
		/// Only the first line of ROVType.txt in the install folder counts. A missing or empty file
		/// gives the default type name, and the line "BlueROV" is replaced by that same name. Any
		/// other first line, including a blank one, is returned exactly as written.
		/// </summary>
		private static string GetROVTypeFromFile()
		{
			string installPath = EUtil.GetInstallFolder();
			string rovTypeFilePath = Path.Combine(installPath, @"ROVType.txt");
			// A null result from EFile.Exists is taken to mean the file is absent.
			if (EFile.Exists(rovTypeFilePath, false) == null)
			{
				return Alvetro.AlvetroLock.MobulaRovTypes.BlueROV2.ToString();
			}

			List<string> lines = File.ReadLines(rovTypeFilePath).ToList();

			if (lines.Count == 0)
			{
				return Alvetro.AlvetroLock.MobulaRovTypes.BlueROV2.ToString();
			}

			if (lines[0] == "BlueROV")
			{
				return "BlueROV2";
			}

			return lines[0];
		}

		/// <summary>
		/// Extension method that copies a slice into a new array. A length of -1 means "to the
		/// end": for a 10-byte array and startIndex 4 the result has 6 bytes. Array.Copy throws if
		/// startIndex plus length runs past data.Length.
		/// </summary>
		public static byte[] SubArray(this byte[] data, int startIndex, int length = -1)
		{
			if (length == -1)
			{
				length = data.Length - startIndex;
			}
			
			byte[] result = new byte[length];
			
			Array.Copy(data, startIndex, result, 0, length);
			
			return result;
		}
		
		/// <summary>
		/// Compute PRO4ROV checksum. The checksum is the result of a XOR between the input buffer characters. The computation starts from the beginning of the buffer.
		/// </summary>
		/// <param name="buffer">Data over which the checksum will be computed</param>
		/// <param name="size">Size of the data</param>
		public static byte PRO4ROVChecksum(byte[] buffer, int size)
		{
			// Only the first size bytes are XORed. For example {0x01, 0x02, 0x04} gives 0x07, and
			// size 0 gives 0. A size larger than the buffer throws IndexOutOfRangeException.
			byte checksum = 0;
			for (int i = 0; i < size; ++i)
			{
				checksum = (byte)(checksum ^ buffer[i]);
			}

			return checksum ;
		}

		/// <summary>
		/// Latitude is in degrees; dividing by 57.29578 turns it into radians. The value a is sin²
		/// of the latitude, and b is a gravity term that depends on latitude and pressure. Depth is
		/// a fourth-order polynomial in pressure with no constant term, divided by b, so pressure 0
		/// with del 0 gives 0. del/9.8 is added as an offset.
		/// </summary>
		public static double UNESCOPressure2Depth(double pressure, double latitude, double del = 0)
		{
			double a = Math.Sin(latitude/57.29578);
			a *= a;
			double b = 9.780318*(1.0 + (5.2788e-3 + 2.36e-5*a)*a) + 1.092e-6*pressure;
			return (((-1.82e-15*pressure + 2.279e-10)*pressure - 2.2512e-5)*pressure + 9.72659)*pressure/b + del/9.8;
		}

		/// <summary>
		/// Bitwise 16-bit CRC starting at 0xFFFF. Each data bit, most significant first, is shifted
		/// into the low end of the register, and when a 1 reaches bit 16 the register is XORed with
		/// 0x1021 and masked back to 16 bits. No zero bits are appended after the data. An empty
		/// buffer returns 0xFFFF, and every input gives the same value as Inuktun2CRC(byte[]).
		/// </summary>
		public static ushort PRO4ROVChecksumInuktun(byte[] buffer)
		{
			uint checksum = 0xFFFF;
			foreach (byte d in buffer)
			{
				byte temp = d;
				for (int i = 0; i < 8; i++)
				{
					byte top = (byte)((temp & 0x80) >> 7);

					temp <<= 1;
					checksum = (checksum << 1) | top;
					if ((checksum & 0x10000) == 0x10000)
					{
						checksum ^= 0x1021;
					}
					checksum &= 0xFFFF;
				}
			}
			
			return (ushort)checksum;
		}

		/// <summary>
		/// Maps the symmetric range [-range/2, range/2] onto [0, 1]. With range 200, -100 gives 0,
		/// 0 gives 0.5 and 100 gives 1. Values outside the range are not clamped.
		/// </summary>
		public static double Scale(double range, double value)
		{
			return (value + range / 2) / range * 1.0d;
		}

		/// <summary>
		/// Linear map from [oldMin, oldMax] to [newMin, newMax]. For example, 5 in [0, 10] mapped
		/// to [100, 200] gives 150. The result is not clamped, and equal oldMin and oldMax divide
		/// by zero, giving infinity or NaN.
		/// </summary>
		public static double ScaleValueToNewRange(double value,
			double oldMin, double oldMax, double newMin, double newMax)
		{
			return (value - oldMin) / (oldMax - oldMin) * (newMax - newMin) + newMin;
		}

		/// <summary>
		/// Same linear map as ScaleValueToNewRange and Map, computed in two steps.
		/// </summary>
		public static double ScaleValue(double value, 
			double valueMin, double valueMax, double scaleMin, double scaleMax)
		{
			double valueScale = (value - valueMin) / (valueMax - valueMin) * (scaleMax - scaleMin);
			double scaledValue = scaleMin + valueScale;
			return scaledValue;
		}

		public static Int16 ScaleValue(Int16 value,	Int16 valueMin, Int16 valueMax, Int16 scaleMin, Int16 scaleMax)
		{
			// The ratio is computed in double so it is not truncated by integer division. Only the
			// final cast truncates toward zero: 5 in [0, 10] mapped to [0, 3] gives 1.5 and then
			// 1.
			double valueScale = (value - valueMin) / (double)(valueMax - valueMin) * (scaleMax - scaleMin);
			Int16 scaledValue = (Int16)(scaleMin + valueScale);
			return scaledValue;
		}

		/// <summary>
		/// Compares with Comparer&lt;T&gt;.Default and checks the lower bound first, so when min
		/// exceeds max a value below min returns min.
		/// </summary>
		public static T Clamp<T>(T value, T min, T max) where T : struct
		{
			if (Comparer<T>.Default.Compare(value, min) < 0)
			{
				return min;
			}
			if (Comparer<T>.Default.Compare(value, max) > 0)
			{
				return max;
			}
			return value;
		}

		/// <summary>
		/// NaN compares false against both bounds, so it is mapped to min explicitly before the
		/// bounds are checked.
		/// </summary>
		public static double Clamp(double value, double min, double max)
		{
			if (double.IsNaN(value))
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			if (value < min)
			{
				return min;
			}
			return value;
		}

		/// <summary>
		/// Unlike the double overload, NaN passes through unchanged because both comparisons are
		/// false. When min exceeds max, min wins because it is applied last.
		/// </summary>
		public static float Clamp(float value, float min, float max)
		{
			if (value > max)
			{
				value = max;
			}
			if (value < min)
			{
				value = min;
			}
			return value;
		}

		public static Int16 Clamp(Int16 value, Int16 min, Int16 max)
		{
			if (value > max)
			{
				return max;
			}
			if (value < min)
			{
				return min;
			}
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value > max)
			{
				value = max;
			}
			if (value < min)
			{
				value = min;
			}
			return value;
		}

		public static UInt16 Clamp(UInt16 value, UInt16 min, UInt16 max)
		{
			if (value > max)
			{
				value = max;
			}
			if (value < min)
			{
				value = min;
			}
			return value;
		}

		/// <summary>
		/// Clamps in place, only column 0 of rows 0 to values.Y - 1. For a column vector every
		/// entry is clamped; entries in any other column stay untouched.
		/// </summary>
		public static void Clamp(Matrix values, double min, double max)
		{
			for (int i = 0; i < values.Y; i++)
			{
				if (values[i, 0] > max)
				{
					values[i, 0] = max;
				}
				if (values[i, 0] < min)
				{
					values[i, 0] = min;
				}
			}
		}

		/// <summary>
		/// Gives the same result as ScaleValueToNewRange, with the scale factor computed first.
		/// Equal inMin and inMax give an infinite or NaN scale.
		/// </summary>
		public static double Map(double inValue, double inMin, double inMax, 
			double outMin, double outMax)
		{
			double inMinMax = inMax - inMin;
			double outMinMax = outMax - outMin;
			double scale = outMinMax / inMinMax;
			return (inValue - inMin) * scale + outMin;
		}

		/// <summary>
		/// Haversine distance in metres on a sphere of radius 6371 km, with X as latitude and Y as
		/// longitude, both in degrees. Example: (0, 0) to (0, 1) gives 6371000 × π/180 ≈ 111195 m.
		/// </summary>
		public static double GreatCircleDistance(Vector source, Vector target)
		{
			const double radiusOfEarth = 6371e3;//m
			double sourceLatitudeInRad = Convert.DegToRad(source.X);
			double targetLatitudeInRad = Convert.DegToRad(target.X);
			double deltaLat = Convert.DegToRad(target.X - source.X);
			double deltaLon = Convert.DegToRad(target.Y - source.Y);
			double a = Math.Sin(deltaLat / 2) * Math.Sin(deltaLat / 2) +
			           Math.Cos(sourceLatitudeInRad) * Math.Cos(targetLatitudeInRad) *
			           Math.Sin(deltaLon / 2) * Math.Sin(deltaLon / 2);
			double angle = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
			return radiusOfEarth * angle;
		}

		/// <summary>
		/// Same computation for Point3D inputs; the two overloads must be changed together to keep
		/// agreeing.
		/// </summary>
		public static double GreatCircleDistance(Point3D source, Point3D target)
		{
			const double earthRadius = 6371e3;//m
			double sourceLatitudeInRad = Convert.DegToRad(source.X);
			double targetLatitudeInRad = Convert.DegToRad(target.X);
			double deltaLat = Convert.DegToRad(target.X - source.X);
			double deltaLon = Convert.DegToRad(target.Y - source.Y);
			double a = Math.Sin(deltaLat / 2) * Math.Sin(deltaLat / 2) +
									 Math.Cos(sourceLatitudeInRad) * Math.Cos(targetLatitudeInRad) *
									 Math.Sin(deltaLon / 2) * Math.Sin(deltaLon / 2);
			double angle = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
			return earthRadius * angle;
		}

		/// <summary>
		/// Same axes and radius as GreatCircleDistance, but the central angle comes from Acos of
		/// the spherical cosine formula.
		/// </summary>
		public static double SphericalLawOfCosines(Vector source, Vector target)
		{
			const double radiusOfTheEarth = 6371e3;//m
			double sourceLatitudeInRad = Convert.DegToRad(source.X);
			double targetLatitudeInRad = Convert.DegToRad(target.X);
			double deltaLon = Convert.DegToRad(target.Y - source.Y);
			return Math.Acos(Math.Sin(sourceLatitudeInRad) * Math.Sin(targetLatitudeInRad) + 
				Math.Cos(sourceLatitudeInRad) * Math.Cos(targetLatitudeInRad)	* Math.Cos(deltaLon)) * radiusOfTheEarth;
		}

		/// <summary>
		/// Flat approximation. The longitude difference is shrunk by the cosine of the mean
		/// latitude and combined with the latitude difference by Pythagoras. Example: (60, 0) to
		/// (60, 1) gives 0.5 × 111195 ≈ 55597 m.
		/// </summary>
		public static double EquirectangularApproximation(Vector source, Vector target)
		{
			const double radiusOfEarth = 6371e3;//m
			double y = Convert.DegToRad(target.Y - source.Y) * Math.Cos(Convert.DegToRad((source.X + target.X) / 2));
			double x = Convert.DegToRad(target.X - source.X);
			return Math.Sqrt(y * y + x * x) * radiusOfEarth;
		}

		/// <summary>
		/// Planar Euclidean distance in X and Y only, in the units of the inputs; Z is ignored.
		/// </summary>
		public static double DistanceBetweenTwoPoints(Vector source, Vector target)
		{
			double x = (target.X - source.X) * (target.X - source.X);
			double y = (target.Y - source.Y) * (target.Y - source.Y);
			return Math.Sqrt(x + y);
		}

		/// <summary>
		/// Leaves out the square root; squared distances keep their order, so they can still be
		/// compared and ranked.
		/// </summary>
		public static double SquaredDistanceBetweenTwoPoints(Vector source, Vector target)
		{
			double x = (target.X - source.X) * (target.X - source.X);
			double y = (target.Y - source.Y) * (target.Y - source.Y);
			return x + y;
		}

		/// <summary>
		/// Round-trips the object through BinaryFormatter in memory. Every type reachable from item
		/// must be serializable, or Serialize throws, and the copy includes the whole reachable
		/// graph.
		/// </summary>
		public static T DeepCopy<T>(T item)
		{
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			formatter.Serialize(stream, item);
			stream.Seek(0, SeekOrigin.Begin);
			T result = (T)formatter.Deserialize(stream);
			stream.Close();
			return result;
		}

		/// <summary>
		/// Parameterless delegate that wraps the lambdas passed to GlobalSingleton.MF.Invoke.
		/// </summary>
		private delegate void UIMutationMethod();

		/// <summary>
		/// Off the main form's thread, the call re-enters itself through MF.Invoke so the lookup
		/// and the change happen on that thread. It then takes the first digitized line whose model
		/// name matches, creates a white one if none matches, and replaces its point list.
		/// </summary>
		public static void CreateOrUpdateTargetLine(string name, List<Point3D> points)
		{
			if (GlobalSingleton.MF_InvokeRequired)
			{
				GlobalSingleton.MF.Invoke(new UIMutationMethod(() =>
				{
					CreateOrUpdateTargetLine(name, points);
				}));
				return;
			}

			List<EDigitizedLine> tLineList = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>();
			EDigitizedLine theLine;
			// An empty list and a missing name both end in CreateTargetLine; the empty-list branch
			// only skips the search.
			if (!tLineList.Any())
			{
				theLine = CreateTargetLine(name);
			}
			else
			{
				theLine = tLineList.FirstOrDefault(line => line.EModel.Name == name);
			}
			if (theLine == null)
			{
				theLine = CreateTargetLine(name);
			}

			theLine.m_vPointList_cm = points;
		}

		/// <summary>
		/// The line is named before being added to the lines manager, so later lookups by name find
		/// it.
		/// </summary>
		private static EDigitizedLine CreateTargetLine(string name)
		{
			LinesManager linesManager = GlobalSingleton.DataModel.GetDigitizedLineManager(true);
			var newLine = new EDigitizedLine();
			newLine.EModel.Name = name;
			newLine.color = System.Drawing.Color.White;
			linesManager.AddChild(newLine);
			return newLine;
		}


		/// <summary>
		/// Uses the same thread handoff as CreateOrUpdateTargetLine. It deletes only the first line
		/// with the given name and does nothing when none matches.
		/// </summary>
		public static void RemoveTargetRoute(string name)
		{
			if (GlobalSingleton.MF_InvokeRequired)
			{
				GlobalSingleton.MF.Invoke(new UIMutationMethod(() =>
				{
					RemoveTargetRoute(name);
				}));
				return;
			}

			List<EDigitizedLine> tLineList = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>();

			if (!tLineList.Any())
			{
				return;
			}

			EDigitizedLine theLine = tLineList.FirstOrDefault(line => line.EModel.Name == name);
			if (theLine == null)
			{
				return;
			}
			theLine.Delete();
		}

		/// <summary>
		/// Creates a yellow waypoint if it does not exists or updates the position of the waypoint
		/// if it exists
		/// </summary>
		/// <param name="name">Name of the waypoint (should not be empty or null)</param>
		/// <param name="northing">Northing of the waypoint (in meters)</param>
		/// <param name="easting">Easting of the waypoint (in meters)</param>
		/// <param name="depth">Depth of the waypoint (positive down)</param>
		public static void CreateOrUpdateTargetWaypoint(string name, double northing, double easting, double depth = 0)
		{
			CreateOrUpdateTargetWaypoint(name, northing, easting, depth, null);
		}
		
		/// <summary>
		/// Places the waypoint at depth 0.
		/// </summary>
		public static void CreateOrUpdateTargetWaypoint(string name, double northing, double easting, List<Ellipse> ellipses)
		{
			CreateOrUpdateTargetWaypoint(name, northing, easting, 0, ellipses);
		}
		
		/// <summary>
		/// The position is built as (easting, northing, depth), so X is east and Y is north.
		/// Ellipses take effect only when a new waypoint is created; an existing waypoint keeps its
		/// own.
		/// </summary>
		public static void CreateOrUpdateTargetWaypoint(string name, double northing, double easting, double depth, List<Ellipse> ellipses)
		{
			if (GlobalSingleton.MF_InvokeRequired)
			{
				GlobalSingleton.MF.Invoke(new UIMutationMethod(() =>
				{
					CreateOrUpdateTargetWaypoint(name, northing, easting, depth, ellipses);
				}));
				return;
			}
			
			WaypointFile wpFile = GetActiveWaypointFile();

			List<Waypoint> wps = GlobalSingleton.DataModel.getSelectables<Waypoint>();
			Waypoint wp;
			if (!wps.Any())
			{
				wp = CreateTargetWaypoint(name, wpFile, ellipses);
			}
			else
			{
				wp = wps.FirstOrDefault(waypoint => waypoint.EModel.Name == name);
			}
			if (wp == null)
			{
				wp = CreateTargetWaypoint(name, wpFile, ellipses);
			}

			wp.SetPosition(new Point3D(easting, northing, depth));
		}
		
		/// <summary>
		/// Chooses where new waypoints go: the first waypoint file shown in bold, otherwise the
		/// first file, or null when the project has none.
		/// </summary>
		private static WaypointFile GetActiveWaypointFile()
		{
			List<WaypointFile> wpFiles = GlobalSingleton.DataModel.getSelectables<WaypointFile>();
			WaypointFile wpFile = null;
			if (wpFiles.Any())
			{
				bool activeFile = false;
				foreach (WaypointFile waypointFileLoop in wpFiles)
				{
					if (waypointFileLoop.IsBold())
					{
						wpFile = waypointFileLoop;
						activeFile = true;
						break;
					}
				}

				if (!activeFile)
				{
					wpFile = wpFiles.FirstOrDefault();
				}
			}

			return wpFile;
		}
		/// <summary>
		/// Without a file, the waypoint manager creates the waypoint, its parent is renamed
		/// "Waypoints 1", and the waypoint is selected. With a file, a bare waypoint is named and
		/// added to it. Either way it starts white, the colour ChangeWaypointActivationStatus uses
		/// for active.
		/// </summary>
		private static Waypoint CreateTargetWaypoint(string name, WaypointFile waypointFile, List<Ellipse> ellipses)
		{
			Waypoint wp;
			if (waypointFile == null)
			{
				WaypointManager wpManager = GlobalSingleton.DataModel.GetWaypointManager(true);
				wp = wpManager.CreateNewWaypoint(name);
				wp.m_Parent.EModel.Name = "Waypoints 1";//We are overwriting the name, so it does not always possible to track the changes in the save file.
				GlobalSingleton.DataModel.Select(wp);
			}
			else
			{
				wp = new Waypoint();
				wp.EModel.Name = name;
				waypointFile.AddChild(wp);
			}

			wp.WPColor = System.Drawing.Color.White;
				
			if (ellipses != null)//without this, we may get null reference exception if no ellipses are given 
			{
				// Relies on each AddEllipse call appending one entry to Ellipses, so index i of
				// the waypoint lines up with ellipses[i]. Only the radius and colour are copied.
				for (int i = 0; i < ellipses.Count; i++)
				{
					wp.AddEllipse();
					wp.Ellipses[i].Radius_m = ellipses[i].Radius_m;
					wp.Ellipses[i].Color = ellipses[i].Color;
				}
			}

			return wp;
		}

		/// <summary>
		/// Same thread handoff and first-match lookup by name as RemoveTargetRoute; an unknown name
		/// leaves the project unchanged.
		/// </summary>
		public static void RemoveTargetWaypoint(string name)
		{
			if (GlobalSingleton.MF_InvokeRequired)
			{
				GlobalSingleton.MF.Invoke(new UIMutationMethod(() =>
				{
					RemoveTargetWaypoint(name);
				}));
				return;
			}

			List<Waypoint> wps = GlobalSingleton.DataModel.getSelectables<Waypoint>();

			if (!wps.Any())
			{
				return;
			}

			Waypoint wp = wps.FirstOrDefault(waypoint => waypoint.EModel.Name == name);
			if (wp == null)
			{
				return;
			}
			wp.Delete();
		}

		/// <summary>
		/// Activation is shown only through colour: white for active, gray for inactive. Unknown
		/// names are ignored.
		/// </summary>
		public static void ChangeWaypointActivationStatus(string name, bool active)
		{
			if (GlobalSingleton.MF_InvokeRequired)
			{
				GlobalSingleton.MF.Invoke(new UIMutationMethod(() =>
				{
					ChangeWaypointActivationStatus(name, active);
				}));
				return;
			}

			List<Waypoint> wps = GlobalSingleton.DataModel.getSelectables<Waypoint>();

			if (!wps.Any())
			{
				return;
			}

			Waypoint wp = wps.FirstOrDefault(waypoint => waypoint.EModel.Name == name);
			if (wp == null)
			{
				return;
			}

			wp.WPColor = active ? System.Drawing.Color.White : System.Drawing.Color.Gray;
		}

		/// <summary>
		/// Rotation about the x axis by phi radians, with the entries written row by row as laid
		/// out.
		/// </summary>
		public static Matrix R_x(double phi)
		{
			return new Matrix(3, 3)
			{
				1, 0, 0,
				0, Math.Cos(phi), -Math.Sin(phi),
				0, Math.Sin(phi), Math.Cos(phi)
			};
		}

		/// <summary>
		/// Rotation about the y axis by theta radians. The sign of the sine terms is the reverse of
		/// R_x and R_z, as a right-handed y rotation needs.
		/// </summary>
		public static Matrix R_y(double theta)
		{
			return new Matrix(3, 3)
			{
				Math.Cos(theta), 0, Math.Sin(theta),
				0, 1, 0,
				-Math.Sin(theta), 0, Math.Cos(theta)
			};
		}

		/// <summary>
		/// Rotation about the z axis by psi radians. R_z(psi) * R_y(theta) * R_x(phi) is the
		/// z-y'-x'' order that SO3ToEuler decomposes.
		/// </summary>
		public static Matrix R_z(double psi)
		{
			return new Matrix(3, 3)
			{
				Math.Cos(psi), -Math.Sin(psi), 0,
				Math.Sin(psi), Math.Cos(psi), 0,
				0, 0, 1
			};
		}

		/// <summary>
		/// Lookup table for MSSChecksum, built once on first use and reused after that.
		/// </summary>
		private static int[] CRC32Table;
		public static void InitializeCRC32Table()
		{
			if (CRC32Table != null)
			{
				return;
			}
			CRC32Table = new int[256];
			for (int i = 0; i < 256; i++)
			{
				// Each entry is first built in non-reflected form: the index is reversed, moved to
				// the top byte, and put through eight shift-and-XOR steps with 0x04C11DB7. The
				// whole entry is then reversed, which gives the table for the right-shifting loop
				// in MSSChecksum.
				CRC32Table[i] = Reflect(i, 8) << 24;
				for (int j = 0; j < 8; j++)
				{
					CRC32Table[i] = (CRC32Table[i] << 1) ^ (((CRC32Table[i] & (1 << 31)) != 0) ? 0x04C11DB7 : 0);
				}
				CRC32Table[i] = Reflect(CRC32Table[i], 32);
			}
		}

		/// <summary>
		/// Reverses the lowest b bits of val and drops the rest. Reflect(1, 8) is 0x80 and
		/// Reflect(0x06, 8) is 0x60.
		/// </summary>
		private static int Reflect(int val, byte b)
		{
			int result = 0;
			for (int i = 1; i < (b + 1); i++)
			{
				if ((val & 1) != 0)
				{
					result |= 1 << (b - i);
				}

				val >>= 1;
			}
			return result;
		}
		/// <summary>
		/// Table-driven CRC over the first size bytes. It starts from all ones; for each byte, the
		/// low byte of crc XOR the data byte indexes the table, and that entry is XORed into crc
		/// shifted right by 8. The result is then inverted. The four bytes come out in
		/// BitConverter's machine byte order, low byte first on little-endian machines.
		/// </summary>
		public static byte[] MSSChecksum(byte[] buffer, int size)
		{
			if (CRC32Table == null)
			{
				InitializeCRC32Table();
			}
			uint crc = uint.MaxValue;

			for (int i = 0; i < size; i++)
			{
				crc = ((uint)(crc >> 8)) ^ (uint)CRC32Table[((int)crc & 0xff) ^ buffer[i]];
			}
			crc = crc ^ uint.MaxValue;

			return BitConverter.GetBytes(crc);
		}

		/// <summary>
		/// The CRC covers the header bytes followed by the payload, copied into one buffer in that
		/// order.
		/// </summary>
		public static byte[] Inuktun2CRC(Inuktun2Header header, byte[] payload)
		{
			byte[] headerBytes = header.ToByteArray();
			byte[] completeData = new byte[headerBytes.Length + payload.Length];

			Buffer.BlockCopy(headerBytes, 0, completeData, 0, headerBytes.Length);
			Buffer.BlockCopy(payload, 0, completeData, headerBytes.Length, payload.Length);

			return Inuktun2CRC(completeData);
		}

		/// <summary>
		/// Same shift-register CRC as PRO4ROVChecksumInuktun, returned as two bytes in
		/// BitConverter's machine byte order. An empty array gives the bytes of 0xFFFF.
		/// </summary>
		public static byte[] Inuktun2CRC(byte[] data)
		{
			uint checksum = 0xFFFF;
			for (int i = 0; i < data.Length; i++)
			{
				byte temp = data[i];
				for (int j = 0; j < 8; j++)
				{
					byte top = (byte)((temp & 0x80) >> 7);

					temp <<= 1;
					checksum = (checksum << 1) | top;
					if ((checksum & 0x10000) == 0x10000)
					{
						checksum ^= 0x1021;
					}
					checksum &= 0xFFFF;
				}
			}

			checksum &= 0xFFFF;

			return BitConverter.GetBytes((ushort)checksum);
		}

		/// <summary>
		/// Computes the CRC-8 checksum of the given data.
		/// </summary>
		/// <param name="data">The data to compute the checksum of.</param>
		/// <returns>The CRC-8 checksum.</returns>
		public static byte ComputeCRC8(byte[] data)
		{
			if (crc8ReciprocalTable == null)
			{
				PopulateCRC8TableReciprocal();
			}

			byte crc = INITIAL_CRC_VALUE;

			foreach (byte b in data)
			{
				// crc is a byte, so shifting it right by 8 leaves 0, and each step sets crc to the
				// table entry at crc XOR b. Example: data {0x00} gives table[0] = 0, then 0 ^ 0xFF
				// = 0xFF.
				crc ^= b;
				byte index = (byte) (crc & 0xff);
				crc >>= 8;
				crc ^= crc8ReciprocalTable[index];
			}

			return (byte) (crc ^ FINAL_CRC_XOR_VALUE);
		}
		
		/// <summary>
		/// Builds the table for right-shifting CRC-8. For each byte value, eight steps shift right
		/// and XOR in the bit-reversed polynomial whenever the bit shifted out was 1;
		/// GenericReflect(0x4D, 8) is 0xB2.
		/// </summary>
		private static void PopulateCRC8TableReciprocal()
		{
			crc8ReciprocalTable = new byte[256];

			for (int value = 0; value < 256; ++value)
			{
				byte remainder = (byte) value;
				
				for (byte bit = 1; bit <= 8; ++bit)
				{
					if ((remainder & 1) != 0)
					{
						remainder >>= 1;
						remainder ^= (byte) GenericReflect(0x4D, 8);
					}
					else
					{
						remainder >>= 1;
					}
				}
				crc8ReciprocalTable[value] = remainder;
			}
		}
		
		private static byte[] crc8ReciprocalTable;

		/// <summary>
		/// Same bit reversal as Reflect: the lowest b bits of val in reverse order.
		/// </summary>
		private static int GenericReflect(int val, byte b)
		{
			int result = 0;
			for (int i = 1; i < (b + 1); ++i)
			{
				if ((val & 1) != 0)
				{
					result |= 1 << (b - i);
				}

				val >>= 1;
			}

			return result;
		}
		/// <summary>
		/// Compute PRO4 checksum. The checksum is the result of a XOR between the input buffer characters. The computation starts from the beginning of the buffer.
		/// </summary>
		/// <param name="buffer">Data over which the checksum will be computed</param>
		/// <param name="size">Size of the data</param>
		public static byte[] PRO4Checksum(byte[] buffer, int size)
		{
			byte checksum = 0;
			for (int i = 0; i < size; ++i)
			{
				checksum = (byte)(checksum ^ buffer[i]);
			}

			// Same XOR over the first size bytes as PRO4ROVChecksum, returned wrapped in a
			// one-element array.
			return new byte[] { checksum };
		}

		/// <summary>
		/// Maps min to 0 and max to 1 without clamping: 15 in [10, 20] gives 0.5, and 25 gives 1.5.
		/// </summary>
		public static double Normalize(double value, double min, double max)
		{
			return (value - min) / (max - min);
		}
		public static float Normalize(float value, float min, float max)
		{
			return (value - min) / (max - min);
		}

		/// <summary>
		/// Values strictly between the thresholds become 0; a value equal to a threshold passes
		/// through. With thresholds -0.05 and 0.05, 0.03 becomes 0 and 0.05 stays 0.05.
		/// </summary>
		public static float ThrusterDeadZone(float value, float lowThreshold, float highThreshold)
		{
			if (value < highThreshold && value > lowThreshold)
			{
				value = 0;
			}
			return value;
		}

		public static double ThrusterDeadZone(double value, double lowThreshold, double highThreshold)
		{
			if (value < highThreshold && value > lowThreshold)
			{
				value = 0;
			}
			return value;
		}

		/// <returns>result of a XOR between all the characters of a given buffer</returns>
		public static byte Checksum(byte[] buffer, int size)
		{
			// Same result as PRO4ROVChecksum; size 0 gives 0.
			byte checksum = 0;
			for (int i = 0; i < size; ++i)
			{
				checksum = (byte)(checksum ^ buffer[i]);
			}

			return checksum;
		}

		/// <summary>
		/// Running trapezoidal integration. Each call adds timeStep times the mean of the previous
		/// and current measurements to the previous output, and the caller keeps the state between
		/// calls.
		/// </summary>
		internal static class NumericalIntegrator
		{
			/// <summary>
			/// Updates both previousOutput and previousMeasurement, so the same two variables can
			/// be passed on every call. Example: output 1, previous measurement 2, current 4 and
			/// step 0.025 give 1 + 0.0125 × 6 = 1.075. A NaN measurement returns 0 and leaves both
			/// state variables untouched.
			/// </summary>
			public static double TrapIntegration(ref double previousOutput, double currentMeasurement, ref double previousMeasurement, double timeStep = 0.025)
			{
				if (double.IsNaN(currentMeasurement))
				{
					return 0;
				}

				double currentOutput = previousOutput + 0.5 * timeStep * (currentMeasurement + previousMeasurement);

				previousOutput = currentOutput;
				previousMeasurement = currentMeasurement;

				return currentOutput;
			}
			
			/// <summary>
			/// Stores only previousMeasurement, so the caller must pass the returned value back in
			/// as previousOutput next time, or the sum starts over. A NaN measurement returns 0,
			/// not previousOutput.
			/// </summary>
			public static double TrapIntegration(double previousOutput, double currentMeasurement, ref double previousMeasurement, double timeStep = 0.025)
			{
				if (double.IsNaN(currentMeasurement))
				{
					return 0;
				}

				double currentOutput = previousOutput + 0.5 * timeStep * (currentMeasurement + previousMeasurement);

				previousMeasurement = currentMeasurement;

				return currentOutput;
			}
			
		}
		/// <summary>
		/// Value taken from the licence flags by GetMobulaVariant; Error is returned when no key or
		/// flag is available.
		/// </summary>
		public enum MobulaVariant
		{
			Error = -1,
			All	  = 0,
			Core  = 1,
			Sonar = 4,
			Pro   = 8,
		}
		
		public static class Convert
		{
			public static double RadToDeg(double angleInRad)
			{
				return angleInRad * (180.0 / Math.PI);
			}

			public static double DegToRad(double angleInDeg)
			{
				return angleInDeg * (Math.PI / 180.0);
			}

			/// <summary>
			/// Millibar is divided by 100 to give decibar before the factor is applied: 1000 mbar
			/// gives 10 dbar, which gives 10.19716.
			/// </summary>
			public static double MillibarToDepth(double millibar)
			{
				return DecibarToDepth(millibar / 100.0);
			}

			public static double DecibarToDepth(double decibar)
			{
				return decibar * 1.019716;
			}

			public static double DepthToBar(double depth)
			{
				return depth * 0.098064;
			}

			/// <summary>
			/// Truncated toward zero through Int16 before being returned as a double: depth 10
			/// gives 980.64 and then 980.
			/// </summary>
			public static double DepthToMillibar(double depth)
			{
				return (Int16)(DepthToBar(depth) * 1000);
			}

			/// <summary>
			/// Subtracts 1013 mbar of surface pressure before scaling, so 1013 gives 0 and 2033
			/// gives about 10.003.
			/// </summary>
			public static double SimpleMBarPressureToDepth(double millibar)
			{
				return 0.009806651622056961 * (millibar - 1013);//static air pressure at 45deg north in Denmark
			}

			/// <summary>
			/// Int32.MaxValue signals a parse failure and cannot be told apart from a parsed
			/// "2147483647". Parsing uses the current culture.
			/// </summary>
			public static System.Int32 StringToInt(string value)
			{
				int val;
				if (Int32.TryParse(value, out val))
				{
					return val;
				}
				return Int32.MaxValue;
			}

			/// <summary>
			/// Boolean.TryParse accepts "true" or "false" in any case, with surrounding spaces;
			/// anything else, including null, gives false.
			/// </summary>
			public static Boolean StringToBool(string value)
			{
				Boolean val;
				if (Boolean.TryParse(value, out val))
				{
					return val;
				}
				return false;
			}

			public static double mTocm(double meters)
			{
				return meters * 100;
			}

			public static Point3D mTocm(Point3D pointInMeters)
			{
				pointInMeters.X = mTocm(pointInMeters.X);
				pointInMeters.Y = mTocm(pointInMeters.Y);
				pointInMeters.Z = mTocm(pointInMeters.Z);
				return pointInMeters;
			}

			/// <summary>
			/// double.MinValue passes through unchanged, so a caller's no-reading marker is not
			/// turned into a depth.
			/// </summary>
			public static double SimplePressure2Depth(double pressure)
			{
				if (pressure == double.MinValue)
				{
					return pressure;
				}
				return 0.009806651622056961 * (pressure - 1013);//static air pressure at 45deg north in Denmark
			}

			/// <summary>
			/// Inverse of SimplePressure2Depth, since 101.9716 is 1 / 0.0098067. Depth 10 maps back
			/// to about 2032.7.
			/// </summary>
			public static double SimpleDepth2Pressure(double depth)
			{
				return 101.97160339355469 * depth + 1013.0;//static air pressure at 45deg north in Denmark
			}

			/// <summary>
			/// Parsing uses the invariant culture and NumberStyles.Any, so "1.5" gives 1.5 whatever
			/// the system locale. A comma is read as a thousands separator, so "1,5" gives 15.
			/// Failures return NaN.
			/// </summary>
			public static double String2Double(string value)
			{
				double val;
				if (Double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out val))
				{
					return val;
				}
				return double.NaN;
			}

			//For angles note: that the convention used for Euler angle conversions is based on the z-y'-x'' rotation
			public static void SE3ToEuler(TF H_co_instrument, out InstrumentPosition position, out InstrumentAttitude attitude)
			{
				// The translation is read as a 3×1 column from rows 0 to 2 of column 0. The
				// rotation goes through SO3ToEuler, so the attitude holds roll, pitch and yaw in
				// degrees.
				var p = H_co_instrument.pos;
				position = new InstrumentPosition(p[0, 0], p[1, 0], p[2, 0]);
				double roll, pitch, yaw;
				SO3ToEuler(H_co_instrument.rot, out roll, out pitch, out yaw);
				attitude = new InstrumentAttitude(roll, pitch, yaw);
			}

			//For angles note: that the convention used for Euler angle conversions is based on the z-y'-x'' rotation
			public static void SO3ToEuler(Matrix R, out double Roll_deg, out double Pitch_deg, out double Yaw_deg)
			{
				// For R = R_z(yaw) R_y(pitch) R_x(roll), R[2,0] is -sin(pitch). Atan2 against the
				// non-negative column-0 norm therefore keeps pitch within [-90, 90]. Otherwise yaw
				// comes from R[1,0] and R[0,0], and roll from R[2,1] and R[2,2].
				Pitch_deg = RadToDeg(Math.Atan2(-R[2, 0], Math.Sqrt(R[0, 0] * R[0, 0] + R[1, 0] * R[1, 0])));
				// At exactly ±90 degrees only the sum or the difference of yaw and roll can be
				// recovered from column 2. Roll is set to 0 and that angle becomes yaw. The test
				// is exact, so pitches merely near ±90 take the general branch.
				if (Pitch_deg == -90) // gimbal lock
				{
					Yaw_deg = RadToDeg(Math.Atan2(-R[1, 2], -R[0, 2]));
					Roll_deg = 0;
				}
				else if (Pitch_deg == 90) // gimbal lock
				{
					Yaw_deg = RadToDeg(Math.Atan2(R[1, 2], R[0, 2]));
					Roll_deg = 0;
				}
				else
				{
					Yaw_deg = RadToDeg(Math.Atan2(R[1, 0], R[0, 0]));
					Roll_deg = RadToDeg(Math.Atan2(R[2, 1], R[2, 2]));
				}
			}

			//For angles note: that the convention used for Euler angle conversions is based on the z-y'-x'' rotation
			public static InstrumentAttitude RotationVectorToEuler(double fore, double starboard, double heave_NED)
			{
				// Normalised to a unit direction; a zero vector gives NaN entries.
				Matrix e = new Matrix(3,1) { fore, starboard, heave_NED }; //assuming fore/starboard are in NED reference frame
				e /= e.l2norm();

				// Builds the rotation that turns the x axis onto e. u = i × e has length equal to
				// the sine of the angle between them, and i·e is its cosine. I + [u]× + [u]×²(1 −
				// cos)/sin² is Rodrigues' formula, which gives NaN when e lies along the x axis.
				Matrix i = new Matrix(3, 1) { 1, 0, 0 };
				Matrix u = i.skew() * e;
				double tmp2 = u.l2norm();
				double tmp1 = (i.t() * e)[0, 0];
				Matrix u_m = u.skew();
				double pitch, roll, yaw;
				// The locals named pitch and roll receive SO3ToEuler's roll and pitch outputs in
				// that order. The attitude is therefore built as (roll, pitch, yaw), the same
				// order SE3ToEuler uses.
				SO3ToEuler(Matrix.Eye(3) + u_m + u_m * u_m * ((1 - tmp1) / (tmp2 * tmp2)), out pitch, out roll, out yaw);
				return new InstrumentAttitude(pitch, roll, yaw);
			}

			//For angles note: that the convention used for Euler angle conversions is based on the z-y'-x'' rotation
			//Will most likely not be needed since the position and rotation columns are saved separately
			public static void ConfigColumnToEuler(Matrix configColumn, out InstrumentPosition position, out InstrumentAttitude attitude)
			{
				position = new InstrumentPosition();
				attitude = new InstrumentAttitude();
			}

			/// <summary>
			/// Convert position expressed in the mobula coordinate system to the position in the Navimodel coordinate system
			/// both coordinate systems have the X and Y values being switched, with the Z the same
			/// </summary>
			public static Point3D MobulaPositionToNavimodel(Point3D mobulaPositionPoint)
			{
				// X and Y are exchanged and Z is copied, so (1, 2, 3) becomes (2, 1, 3) in a new
				// point.
				return new Point3D()
				{
					X = mobulaPositionPoint.Y,
					Y = mobulaPositionPoint.X,
					Z = mobulaPositionPoint.Z
				};
			}

			/// <summary>
			/// Returns a new list in the same order. The swap is its own inverse, so this and
			/// NavimodelPositionToMobula give the same result.
			/// </summary>
			public static List<Point3D> MobulaPositionToNavimodel(List<Point3D> mobulaPosition)
			{
				List<Point3D> navimodelPosition = new List<Point3D>();
				foreach (var pointInMobula in mobulaPosition)
				{
					var pointInNaviModel = MobulaPositionToNavimodel(pointInMobula);
					navimodelPosition.Add(pointInNaviModel);
				}

				return navimodelPosition;
			}

			/// <summary>
			/// The coordinate system used in Navimodel has the X's and Y's switched, with the Z the same.
			/// y_mobula =  x_navimodel
			/// x_mobula =  y_navimodel
			/// z_mobula =  z_navimodel
			/// </summary>
			public static Point3D NavimodelPositionToMobula(Point3D navimodelPositionPoint)
			{
				return new Point3D()
				{
					X = navimodelPositionPoint.Y,
					Y = navimodelPositionPoint.X,
					Z = navimodelPositionPoint.Z
				};

			}


			/// <summary>
			/// Converts a list of positions from the Navimodel coordinate system to the mobula coordinate system
			/// </summary>
			public static List<Point3D> NavimodelPositionToMobula(List<Point3D> navimodelPosition)
			{
				List<Point3D> mobulaPosition = new List<Point3D>();
				foreach (var pointInNaviModel in navimodelPosition)
				{
					var pointInMobula = NavimodelPositionToMobula(pointInNaviModel);
					mobulaPosition.Add(pointInMobula);
				}

				return mobulaPosition;
			}
			/// <summary>
			/// Byte encoding converter used to convert the data 
			/// </summary>
			public static T ByteArrayToStructure<T>(ConcurrentQueue<byte> data) where T : struct => ByteArrayToStructure<T>(data.ToArray());

			/// <summary>
			/// Pins the array and marshals T from its first byte using T's declared layout. The
			/// array must hold at least Marshal.SizeOf(T) bytes, and an empty array throws at
			/// data[0]. The queue overload marshals from a snapshot of the queue in its current
			/// order.
			/// </summary>
			public static unsafe T ByteArrayToStructure<T>(byte[] data) where T : struct
			{
				fixed (byte* dataPtr = &data[0])
				{
					return (T)Marshal.PtrToStructure(new IntPtr(dataPtr), typeof(T));
				}
			}
		}

		// Alvetro-specific definition of MODE based on Pixhawk autopilot modes
		public enum MODES { STABILIZE, ACRO, ALT_HOLD, AUTO, GUIDED, CIRCLE, SURFACE, POS_HOLD, MANUAL }
		/// <summary>
		/// Integer code for each mode. The codes are not the enum ordinals (CIRCLE is 7, SURFACE 9,
		/// MANUAL 19), so look up ModeMapping[mode] rather than casting (int)mode.
		/// </summary>
		public static Dictionary<MODES, int> ModeMapping = new Dictionary<MODES, int>() 
		{ 
			{ MODES.STABILIZE, 0 }, 
			{ MODES.ACRO, 1 }, 
			{ MODES.ALT_HOLD, 2 }, 
			{ MODES.AUTO, 3 }, 
			{ MODES.GUIDED, 4 }, 
			{ MODES.CIRCLE, 7 }, 
			{ MODES.SURFACE, 9 }, 
			{ MODES.POS_HOLD, 16 }, 
			{ MODES.MANUAL, 19 } 
		};
	}
}
