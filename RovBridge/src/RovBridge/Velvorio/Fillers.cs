/*
 * Converts incoming sonar, image, transform, rigid-body, obstacle and arbitrary protobuf messages
 * into the package types built here: wedge data, key/value lists, images, multibeam scans,
 * navigation and obstacle packages. Three fields carry state between calls. sequenceList turns
 * string ids into small sensor numbers, and SensorDict gathers single-beam sonar lines per sensor
 * until an image can be built. navigationTemp holds the latest pose, written by FillNavigation and
 * the instance FillKeyValue(RigidBodyState), and read by GetWedgePacket and FillMultibeam. Until
 * one of those writers runs, wedge and multibeam output carries zero navigation. The static
 * methods read and write no fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.AlertCenter;
using SelroNor;
using Google.Protobuf.Collections;
using Vellevan.Common.Msgs;
using Vellevan.Msgs.Common;
using Vellevan.Msgs.Geometry;
using Vellevan.Msgs.Navigation;
using Vellevan.Msgs.Sensors;
using Vellevan.Perception.Msgs;
using LCM;
using Google.Protobuf.Reflection;
using NaviModel;
using NaviModel.NaviScan.Instruments;
using static NaviScanCommunication.NaviScanPackages;
using Google.Protobuf;
using Obstacle = NaviModel.ObstaclesPackage.Obstacle;

namespace RovBridge.Velvorio
{
    	public class Fillers
{
	/// <summary>
	/// Ping length and range of the last single-beam message; a change in either clears SensorDict
	/// for every sensor, not just the current one.
	/// </summary>
	private int previousLength;
	private int previousRange;

/// <summary>
/// Multi-beam input becomes one wedge directly. Single-beam input is stored by bearing and returns
/// null until this sensor has pings at two or more distinct bearings, then all stored pings form
/// one wedge.
/// </summary>
public WedgeInstrumentDataV2Full FillAcousticImage(SonarData sd, string id)
	{
		byte sensorSeq = (byte)GetSensorSeq(id);
		WedgeInstrumentDataV2Full ret;
		if (sd.NumBeams > 1)
		{
			// One line per bin and one beam per bearing, with radii running from 1 to sd.Range.
			var wedgePacket = GetWedgePacket(sensorSeq, sd.NumBins, sd.NumBeams, 1, sd.Range);
			var values = sd.BearingTable.Values.ToArray();
			for (int i = 0; i < values.Length; i++)
			{
				// Radians to degrees with the sign flipped, e.g. 0.5 rad gives 0.5/π*180 = 28.65,
				// stored as -28.65.
				values[i] = values[i] / (float)Math.PI * 180 * -1;
			}

			ret = new WedgeInstrumentDataV2Full(wedgePacket, values, sd.Data.Values.ToArray());
		}
		else
		{
			// Pings of different lengths or ranges are never mixed, so after a reset every stored
			// array has the current length.
			if (previousLength != sd.Data.Values.Length || previousRange != sd.Range)
			{
				previousLength = sd.Data.Values.Length;
				previousRange = sd.Range;
				SensorDict = new Dictionary<byte, SortedDictionary<float, byte[]>>();
			}

			// The key stays in radians but is negated; SortedDictionary then orders beams by
			// ascending negated bearing.
			var flot = sd.BearingTable.Values[0] * -1;
			if (!SensorDict.ContainsKey(sensorSeq))
			{
				SensorDict.Add(sensorSeq, new SortedDictionary<float, byte[]>());
			}

			// A repeat bearing overwrites the older ping, so Count is the number of distinct
			// bearings.
			if (SensorDict[sensorSeq].ContainsKey(flot))
			{
				SensorDict[sensorSeq][flot] = sd.Data.Values.ToArray();
			}
			else
			{
				SensorDict[sensorSeq].Add(flot, sd.Data.Values.ToArray());
			}

			// A wedge needs at least two beams; the first ping after a reset always returns null
			// here.
			if (SensorDict[sensorSeq].Count < 2)
			{
				return null;
			}

			var length = sd.Data.Values.Length;
			float mountRoll = 0;
			float mountPitch = 0;
			float mountHeading = 0;
			// The ?. yields null when no data model is set, which leaves all mount angles at 0.
			var selectables = ((DataModel)GlobalSingleton.DataModel)?.getSelectables<Wedge>();
			if (selectables != null && selectables.Count > 0)
			{
				// If the data model has wedges but none whose type_seq matches this sensor, the
				// mount values stay 0.
				var wedge = (from x in selectables where x.type_seq == sensorSeq select x).FirstOrDefault();
				if (wedge != null)
				{
					mountRoll = (float)wedge.MountRoll_deg;
					mountPitch = (float)wedge.MountPitch_deg;
					mountHeading = (float)wedge.MountHeading_deg;
				}
			}
			// Unlike the multi-beam path, radii run from 0 to sd.Range and the mount angles from a
			// matching wedge are passed through.
			var wedgePacket = GetWedgePacket(sensorSeq, length, SensorDict[sensorSeq].Count, 0, sd.Range, 0, 0, 0, mountRoll, mountPitch, mountHeading);
			var values = SensorDict[sensorSeq].Keys.ToArray();
			for (int i = 0; i < values.Length; i++)
			{
				// Keys are already negated, so they are only converted to degrees, e.g. key -0.5
				// becomes -28.65.
				values[i] = values[i] / (float)Math.PI * 180;
			}

			// Output is bin-major: byte i of beam b lands at b + i*Count. With 3 beams, bin 1 of
			// beam 0 goes to index 3.
			var data = new byte[SensorDict[sensorSeq].Count * length];
			int x1 = 0;
			int y = 0;
			foreach (var array in SensorDict[sensorSeq].Values)
			{
				for (int i = 0; i < length; i++)
				{
					// Arrays shorter than length are padded with 0; bytes past length are dropped.
					if (i < array.Length)
					{
						data[x1 + y * SensorDict[sensorSeq].Count] = array[i];
					}
					else
					{
						data[x1 + y * SensorDict[sensorSeq].Count] = 0;
					}

					// y runs exactly length times per array, so it wraps to 0 and advances the
					// beam column x1 at the end of each array.
					y++;
					if (y == length)
					{
						y = 0;
						x1++;
					}
				}
			}

			ret = new WedgeInstrumentDataV2Full(wedgePacket, values, data);
		}

		return ret;
	}

	/// <summary>
	/// One item, 1 for true and 0 for false; no time is set on this list.
	/// </summary>
	internal static KeyValueList FillKeyValue(BoolStamped bs, string name)
{
	KeyValueList ret = new KeyValueList { category = "State" };
	if (bs.State)
	{
		ret.items.Add(new KeyValueList.item { name = name, val = 1, unit = "Bool" });
	}
	else
	{
		ret.items.Add(new KeyValueList.item { name = name, val = 0, unit = "Bool" });
	}

	return ret;
}

/// <summary>
/// Time comes from the first transform only, and First() throws on an empty array. Dividing by
/// 1000000 before FromUnixTimeMilliseconds treats the timestamp as nanoseconds.
/// </summary>
internal static KeyValueList FillKeyValue(TransformStampedArray tsa, string prefix = "")
{
	var ret = new KeyValueList
	{
		time = DateTimeOffset.FromUnixTimeMilliseconds(tsa.Transforms.First().Header.Timestamp / 1000000).UtcDateTime,
		category = "Transform"
	};
	foreach (var transformStamped in tsa.Transforms)
	{
		// An exact identity quaternion (1,0,0,0) adds no rotation items, and an exact zero
		// translation adds no translation items; a transform with both adds nothing.
		var rotationHappened = transformStamped.Transform.Rotation.W != 1 || transformStamped.Transform.Rotation.X != 0 ||
		                       transformStamped.Transform.Rotation.Y != 0 || transformStamped.Transform.Rotation.Z != 0;
		var translationHappened = transformStamped.Transform.Translation.X != 0 || transformStamped.Transform.Translation.Y != 0 ||
		                          transformStamped.Transform.Translation.Z != 0;

		if (rotationHappened)
		{
			// Item names follow prefix/frame/child/rotation/w; with the default empty prefix they
			// start with "/".
			ret.items.Add(new KeyValueList.item
			{
				name = prefix + "/" + transformStamped.Header.FrameId + "/" + transformStamped.ChildFrameId +
				       "/rotation/w", val = transformStamped.Transform.Rotation.W, unit = ""
			});
			ret.items.Add(new KeyValueList.item
			{
				name = prefix + "/" + transformStamped.Header.FrameId + "/" + transformStamped.ChildFrameId +
				       "/rotation/x", val = transformStamped.Transform.Rotation.X, unit = ""
			});
			ret.items.Add(new KeyValueList.item
			{
				name = prefix + "/" + transformStamped.Header.FrameId + "/" + transformStamped.ChildFrameId +
				       "/rotation/y", val = transformStamped.Transform.Rotation.Y, unit = ""
			});
			ret.items.Add(new KeyValueList.item
			{
				name = prefix + "/" + transformStamped.Header.FrameId + "/" + transformStamped.ChildFrameId +
				       "/rotation/z", val = transformStamped.Transform.Rotation.Z, unit = ""
			});
		}

		if (translationHappened)
		{
			ret.items.Add(new KeyValueList.item
			{
				name = prefix + "/" + transformStamped.Header.FrameId + "/" + transformStamped.ChildFrameId +
				       "/translation/x", val = transformStamped.Transform.Translation.X, unit = ""
			});
			ret.items.Add(new KeyValueList.item
			{
				name = prefix + "/" + transformStamped.Header.FrameId + "/" + transformStamped.ChildFrameId +
				       "/translation/y", val = transformStamped.Transform.Translation.Y, unit = ""
			});
			ret.items.Add(new KeyValueList.item
			{
				name = prefix + "/" + transformStamped.Header.FrameId + "/" + transformStamped.ChildFrameId +
				       "/translation/z", val = transformStamped.Transform.Translation.Z, unit = ""
			});
		}
	}

	return ret;
}

/// <summary>
/// Instance method because it also stores the pose in navigationTemp. Position.X is reported as
/// northing and Position.Y as easting; Orientation.W is not emitted.
/// </summary>
internal KeyValueList FillKeyValue(RigidBodyState rbs, string name)
{
	KeyValueList ret = new KeyValueList()
	{
		time = DateTimeOffset.FromUnixTimeMilliseconds(rbs.Header.Timestamp / 1000000).UtcDateTime,
		category = RigidBodyState.Descriptor.FullName
	};
	ret.items.Add(new KeyValueList.item { name = name + "/Altitude", val = rbs.Altitude, unit = "m" });
	ret.items.Add(new KeyValueList.item { name = name + "/pose/position/northing", val = rbs.Pose.Position.X, unit = "m" });
	ret.items.Add(new KeyValueList.item { name = name + "/pose/position/easting", val = rbs.Pose.Position.Y, unit = "m" });
	ret.items.Add(new KeyValueList.item { name = name + "/pose/position/z", val = rbs.Pose.Position.Z, unit = "m" });
	ret.items.Add(new KeyValueList.item { name = name + "/pose/orientation/x", val = rbs.Pose.Orientation.X, unit = "" });
	ret.items.Add(new KeyValueList.item { name = name + "/pose/orientation/y", val = rbs.Pose.Orientation.Y, unit = "" });
	ret.items.Add(new KeyValueList.item { name = name + "/pose/orientation/z", val = rbs.Pose.Orientation.Z, unit = "" });
	ret.items.Add(new KeyValueList.item { name = name + "/velocity/angular/x", val = rbs.Velocity.Angular.X, unit = "" });
	ret.items.Add(new KeyValueList.item { name = name + "/velocity/angular/y", val = rbs.Velocity.Angular.Y, unit = "" });
	ret.items.Add(new KeyValueList.item { name = name + "/velocity/angular/z", val = rbs.Velocity.Angular.Z, unit = "" });
	ret.items.Add(new KeyValueList.item { name = name + "/velocity/linear/x", val = rbs.Velocity.Linear.X, unit = "" });
	ret.items.Add(new KeyValueList.item { name = name + "/velocity/linear/y", val = rbs.Velocity.Linear.Y, unit = "" });
	ret.items.Add(new KeyValueList.item { name = name + "/velocity/linear/z", val = rbs.Velocity.Linear.Z, unit = "" });
	// Stored in the easting, northing, z, roll, pitch, heading order that FillNavigation writes
	// and GetWedgePacket reads, hence Y before X.
	navigationTemp[0] = rbs.Pose.Position.Y;
	navigationTemp[1] = rbs.Pose.Position.X;
	navigationTemp[2] = rbs.Pose.Position.Z;
	navigationTemp[3] = rbs.Pose.Orientation.X;
	navigationTemp[4] = rbs.Pose.Orientation.Y;
	navigationTemp[5] = rbs.Pose.Orientation.Z;

	return ret;
}

/// <summary>
/// Reads interleaved 3-byte pixels row by row. With width 2, bytes 0-2 fill (0,0), 3-5 fill (1,0)
/// and 6-8 fill (0,1). Extra bytes are ignored and missing ones stay 0.
/// </summary>
internal static ImagePackage FillImage(Image image, string channel)
{
	var data = new byte[image.Width, image.Height, 3];
	int x = 0;
	int y = 0;
	int z = 0;
	for (int i = 0; i < image.Data.Values.Length; i++)
	{
		if (x >= image.Width || y >= image.Height)
		{
			break;
		}

		data[x, y, z] = image.Data.Values[i];
		z++;
		if (z == 3)
		{
			z = 0;
			x++;
		}

		if (x == image.Width)
		{
			x = 0;
			y++;
		}
	}

	return new ImagePackage(channel, data);
}
/// <summary>
/// Walks the message descriptor by reflection and adds one item per readable scalar, recursing into
/// nested messages with the same list. A top-level call with an empty prefix names items like
/// "pkg.Msg Msg/field".
/// </summary>
internal static KeyObjectList FillUnknown(IMessage message, string category, string prefix = "", KeyObjectList keyValue = null)
{
	if (String.IsNullOrEmpty(prefix))
	{
		prefix = message.Descriptor.FullName + " ";
	}

	// Category and the message name are added only when a new list is made, so nested calls
	// (keyValue not null) keep the outer category and just extend the prefix.
	if (keyValue == null)
	{
		keyValue = new KeyObjectList();
		keyValue.category = category;
		prefix += message.Descriptor.Name;
	}

	foreach (var field in message.Descriptor.Fields.InDeclarationOrder())
	{
		if (field.FieldType == FieldType.Message)
		{
			if (field.IsRepeated)
			{
				// Repeated message fields are skipped with a warning and never recursed into.
				AlertAbout.Warning("517-343", $"Can't read repeated {field.FieldType} data from {prefix}.{field.Name}");
			}
			else
			{
				var nested = (IMessage)field.Accessor.GetValue(message);
				if (nested != null)
				{
					FillUnknown(nested, "", prefix + "/" + field.Name, keyValue);
				}
			}
		}
		else if (field.Name == Header.Descriptor.FindFieldByNumber(1).Name) // Time
		{
			// Matches any field, at any depth, named like Header's field number 1. It must hold a
			// long in nanoseconds; a later match overwrites an earlier time, and the field is not
			// added as an item.
			keyValue.time = DateTimeOffset.FromUnixTimeMilliseconds((long)field.Accessor.GetValue(message) / 1000000).UtcDateTime;
			continue;
		}
		else if (field.FieldType == FieldType.Bool)
		{
			// Bools become 1 or 0. Repeated fields, here and below, get an _index suffix per
			// element.
			if (field.IsRepeated)
			{
				var temp = (RepeatedField<bool>)field.Accessor.GetValue(message);
				for (int i = 0; i < temp.Count; i++)
				{
					if (temp[i])
					{
						KeyObjectList.item item = new KeyObjectList.item()
						{
							name = prefix + "/" + field.Name + $"_{i}",
							val = 1
						};
						keyValue.items.Add(item);
					}
					else
					{
						KeyObjectList.item item = new KeyObjectList.item()
						{
							name = prefix + "/" + field.Name + $"_{i}",
							val = 0
						};
						keyValue.items.Add(item);
					}
				}
			}
			else
			{
				double val = 0;
				if ((bool)field.Accessor.GetValue(message))
					val = 1;
				KeyObjectList.item item = new KeyObjectList.item()
				{
					name = prefix + "/" + field.Name,
					val = val
				};
				keyValue.items.Add(item);
			}
		}
		else if (field.FieldType == FieldType.Double)
		{
			if (field.IsRepeated)
			{
				var temp = (RepeatedField<double>)field.Accessor.GetValue(message);
				for (int i = 0; i < temp.Count; i++)
				{
					KeyObjectList.item item = new KeyObjectList.item()
					{
						name = prefix + "/" + field.Name + $"_{i}",
						val = temp[i]
					};
					keyValue.items.Add(item);
				}
			}
			else
			{
				KeyObjectList.item item = new KeyObjectList.item()
				{
					name = prefix + "/" + field.Name,
					val = (double)field.Accessor.GetValue(message)
				};
				keyValue.items.Add(item);
			}
		}
		else if (field.FieldType == FieldType.Enum)
		{
			// Enum fields produce no item, only an info alert.
			AlertAbout.Info("517-345", $"Can't read {field.FieldType} data from {prefix}.{field.Name}");
			continue;
		}
		else if (field.FieldType == FieldType.String)
		{
			if (field.IsRepeated)
			{
				var temp = (RepeatedField<string>)field.Accessor.GetValue(message);
				for (int i = 0; i < temp.Count; i++)
				{
					KeyObjectList.item item = new KeyObjectList.item()
					{
						name = prefix + "/" + field.Name + $"_{i}",
						val = temp[i]
					};
					keyValue.items.Add(item);
				}
			}
			else
			{
				KeyObjectList.item item = new KeyObjectList.item()
				{
					name = prefix + "/" + field.Name,
					val = (string)field.Accessor.GetValue(message)
				};
				keyValue.items.Add(item);
			}
		}
		else if (field.FieldType == FieldType.Float)
		{
			if (field.IsRepeated)
			{
				var temp = (RepeatedField<float>)field.Accessor.GetValue(message);
				for (int i = 0; i < temp.Count; i++)
				{
					KeyObjectList.item item = new KeyObjectList.item()
					{
						name = prefix + "/" + field.Name + $"_{i}",
						val = temp[i]
					};
					keyValue.items.Add(item);
				}
			}
			else
			{
				KeyObjectList.item item = new KeyObjectList.item()
				{
					name = prefix + "/" + field.Name,
					val = (float)field.Accessor.GetValue(message)
				};
				keyValue.items.Add(item);
			}
		}
		else if (field.FieldType == FieldType.Fixed32
		         || field.FieldType == FieldType.Fixed64
		         || field.FieldType == FieldType.SFixed32
		         || field.FieldType == FieldType.SFixed64
		         || field.FieldType == FieldType.SInt32
		         || field.FieldType == FieldType.SInt64
		         || field.FieldType == FieldType.UInt32
		         || field.FieldType == FieldType.UInt64)
		{
			// These integer kinds are read only when singular, going through ToString and
			// double.Parse; repeated ones are skipped with a warning.
			if (field.IsRepeated)
			{
				AlertAbout.Warning("517-344", $"Can't read repeated {field.FieldType} data from {prefix}.{field.Name}");
			}
			else
			{
				KeyObjectList.item item = new KeyObjectList.item()
				{
					name = prefix + "/" + field.Name,
					val = double.Parse(field.Accessor.GetValue(message).ToString())
				};
				keyValue.items.Add(item);
			}
		}
		else if (field.FieldType == FieldType.Int32)
		{
			// Unlike the group above, repeated Int32 and Int64 fields are expanded per element.
			if (field.IsRepeated)
			{
				var temp = (RepeatedField<int>)field.Accessor.GetValue(message);
				for (int i = 0; i < temp.Count; i++)
				{
					KeyObjectList.item item = new KeyObjectList.item()
					{
						name = prefix + "/" + field.Name + $"_{i}",
						val = temp[i]
					};
					keyValue.items.Add(item);
				}
			}
			else
			{
				KeyObjectList.item item = new KeyObjectList.item()
				{
					name = prefix + "/" + field.Name,
					val = double.Parse(field.Accessor.GetValue(message).ToString())
				};
				keyValue.items.Add(item);
			}
		}
		else if (field.FieldType == FieldType.Int64)
		{
			if (field.IsRepeated)
			{
				var temp = (RepeatedField<long>)field.Accessor.GetValue(message);
				for (int i = 0; i < temp.Count; i++)
				{
					KeyObjectList.item item = new KeyObjectList.item()
					{
						name = prefix + "/" + field.Name + $"_{i}",
						val = temp[i]
					};
					keyValue.items.Add(item);
				}
			}
			else
			{
				KeyObjectList.item item = new KeyObjectList.item()
				{
					name = prefix + "/" + field.Name,
					val = double.Parse(field.Accessor.GetValue(message).ToString())
				};
				keyValue.items.Add(item);
			}
		}
		else
		{
			// Any other type, such as bytes, produces no item, only an info alert.
			AlertAbout.Info("517-347", $"Can't read {field.FieldType} data from {prefix}.{field.Name}");
		}
	}

	return keyValue;
}

	/// <summary>
	/// Builds a grey image by copying each source byte into all three channels. Source is either
	/// the stream data or row 0 of imageRaw.
	/// </summary>
	public static ImagePackage FillImageStream(ImageStream imageStream, byte[,] imageRaw = null)
	{
		var data = new byte[imageStream.Width, imageStream.Height, 3];
		if (imageRaw == null)
		{
			// Stops at whichever is smaller, the data or width*height; pixels past the data stay
			// 0.
			int end = Math.Min(imageStream.Data.Values.Length, imageStream.Height * imageStream.Width);
			// Starting at -1 lets i=0 set x=0,y=0. Each i that is a multiple of Width starts a new
			// row, e.g. width 3 puts i=3 at (0,1).
			int x = -1;
			int y = -1;
			for (int i = 0; i < end; i++)
			{
				x++;
				if (i % imageStream.Width == 0)
				{
					x = 0;
					y++;
				}
				for (int c = 0; c < 3; c++)
				{
					data[x, y, c] = imageStream.Data.Values[i];
				}
			}
		}
		else
		{
			// This path reads exactly width*height entries from imageRaw's first row.
			int end = imageStream.Height * imageStream.Width;
			int x = -1;
			int y = -1;
			for (int i = 0; i < end; i++)
			{
				x++;
				if (i % imageStream.Width == 0)
				{
					x = 0;
					y++;
				}
				for (int c = 0; c < 3; c++)
				{
					data[x, y, c] = imageRaw[0,i];
				}
			}
		}

		return new ImagePackage(imageStream.Header.FrameId, data);
	}

	/// <summary>
	/// Places one point per bin on a 90° fan with zero mount and pose. Each bin's byte is used both
	/// as range, scaled by 1000, and as intensity.
	/// </summary>
	public MultibeamScan FillMultibeam(SonarData sd)
	{
		MultibeamScan ret = new MultibeamScan
		{
			rel_time = (int)(sd.Header.Timestamp / 1000000),
			unix_time_millis = (ulong)sd.Header.Timestamp / 1000000,
			mnt_x = 0,
			mnt_y = 0,
			mnt_z = 0,
			mnt_roll = 0,
			mnt_pitch = 0,
			mnt_heading = 0,
			northing = 0,
			easting = 0,
			z = 0,
			heading = 0,
			roll = 0,
			pitch = 0
		};
		// Points are limited to the smaller of NumBins and the data length. For 0, step becomes
		// infinite but the loop never runs.
		var numPoints = (uint) Math.Max(0, Math.Min(sd.NumBins, sd.Data.Values.Length));
		ret.number_of_points = numPoints;
		var ptsx = new int[numPoints];
		var ptsy = new int[numPoints];
		var ptsz = new int[numPoints];
		var intensityandQuality = new ushort[numPoints];

		// Angles run from -45° in steps of 90°/n and stop one step short of +45°. For n=4 they are
		// -45, -22.5, 0, 22.5, so a value 10 at i=2 gives x=10000, y=0.
		double arc = Math.PI / 2;
		double step = arc / numPoints;
		double phi0 = arc / 2;
		for (int i = 0; i < numPoints; i++)
		{
			var data = sd.Data.Values[i];
			ptsx[i] = (int)(Math.Cos(-phi0 + step * i) * data * 1000);
			ptsy[i] = (int)(Math.Sin(-phi0 + step * i) * data * 1000);
			ptsz[i] = 0;
			intensityandQuality[i] = data;
		}

		ret.ptsx = ptsx;
		ret.ptsy = ptsy;
		ret.ptsz = ptsz;
		ret.intensity_and_quality = intensityandQuality;
		// Navigation is copied only when the stored easting is non-zero, so an easting of exactly
		// 0 leaves the pose at 0.
		if (navigationTemp[0] != 0)
		{
			ret.easting = navigationTemp[0];
			ret.northing = navigationTemp[1];
			ret.z = (float) navigationTemp[2];
			ret.roll = (float) navigationTemp[3];
			ret.pitch = (float) navigationTemp[4];
			ret.heading = (float) navigationTemp[5];
		}

		return ret;
	}

	/// <summary>
	/// Position X is northing and Y is easting. Orientation X, Y, Z go to roll, pitch, heading
	/// unchanged, with no unit conversion, and are stored in navigationTemp for later packets.
	/// </summary>
	public Navigation FillNavigation(RigidBodyState rbs)
	{
		Navigation nav = new Navigation()
		{
			unix_time_millis = (ulong) rbs.Header.Timestamp / 1000000,
			easting_m = rbs.Pose.Position.Y,
			northing_m = rbs.Pose.Position.X,
			z_pos_m = rbs.Pose.Position.Z,
			heading_deg = rbs.Pose.Orientation.Z,
			roll_deg = rbs.Pose.Orientation.X,
			pitch_deg = rbs.Pose.Orientation.Y,
		};
		navigationTemp[0] = nav.easting_m;
		navigationTemp[1] = nav.northing_m;
		navigationTemp[2] = nav.z_pos_m;
		navigationTemp[3] = nav.roll_deg;
		navigationTemp[4] = nav.pitch_deg;
		navigationTemp[5] = nav.heading_deg;
		return nav;
	}

	/// <summary>
	/// Here the sensor number is used as an int, without the byte cast FillAcousticImage applies.
	/// </summary>
	public ObstaclesPackage FillObstacle(Obstacles os, string id)
	{
		var pkgObs = new ObstaclesPackage(GetSensorSeq(id));

		foreach (var obstacle in os.Obstacles_)
		{
			pkgObs.obstacles.Add(GetObstacle(obstacle));
		}

		return pkgObs;
	}

	public ObstaclesPackage FillObstacle(ObstaclesStamped os, string id)
	{
		var pkgObs = new ObstaclesPackage(GetSensorSeq(id));

		foreach (var obstacle in os.Obstacles)
		{
			pkgObs.obstacles.Add(GetObstacle(obstacle.Obstacle));
		}

		return pkgObs;
	}

	/// <summary>
	/// Volume X*Y*Z, or area X*Y when Z is 0, e.g. 2,3,0 gives 6 and 2,3,4 gives 24. Forward
	/// distance comes from Position.Y and side distance from Position.X.
	/// </summary>
	private static Obstacle GetObstacle(Vellevan.Perception.Msgs.Obstacle obstacle)
	{
		double size = obstacle.Dimension.X * obstacle.Dimension.Y;
		if (obstacle.Dimension.Z != 0)
		{
			size *= obstacle.Dimension.Z;
		}

		var pkg = new Obstacle()
		{
			forward_m = obstacle.Position.Y,
			side_m = obstacle.Position.X,
			size = size
		};

		return pkg;
	}

	/// <summary>
	/// Ids are numbered in first-seen order from 0 and never removed; after Add, the second IndexOf
	/// returns Count-1.
	/// </summary>
	public int GetSensorSeq(string id)
	{
		int ret = sequenceList.IndexOf(id);
		if (ret == -1)
		{
			sequenceList.Add(id);
			ret = sequenceList.IndexOf(id);
		}
		return ret;
	}
	private List<string> sequenceList = new List<string>();
	/// <summary>
	/// Per-sensor bearing-to-ping map for single-beam sonar; FillAcousticImage replaces the whole
	/// dictionary when ping length or range changes.
	/// </summary>
	private Dictionary<byte, SortedDictionary<float, byte[]>> SensorDict = new Dictionary<byte, SortedDictionary<float, byte[]>>();

	/// <summary>
	/// Latest pose as easting, northing, z, roll, pitch, heading; all zero until a navigation
	/// message is filled.
	/// </summary>
	private double[] navigationTemp = new double[6];
	/// <summary>
	/// The reference-point fields come from navigationTemp at call time, so a wedge carries the
	/// pose filled most recently before it.
	/// </summary>
	private WedgeInstrumentData GetWedgePacket(byte sensorSeq, int lines, int beams, float radius_of_first_line_m, float radius_of_last_line_m, float mnt_x = 0, float mnt_y = 0, float mnt_z = 0, float mnt_roll = 0, float mnt_pitch = 0, float mnt_heading = 0)
	{
		var commonPacket = new CommonInstrumentData()
		{
			sensorSeq = sensorSeq,
			crp_easting = navigationTemp[0],
			crp_northing = navigationTemp[1],
			crp_depth = (float) navigationTemp[2],
			crp_roll = (float) navigationTemp[3],
			crp_pitch = (float) navigationTemp[4],
			crp_gyro = (float) navigationTemp[5],
			mnt_x = mnt_x,
			mnt_y = mnt_y,
			mnt_z = mnt_z,
			mnt_roll = mnt_roll,
			mnt_pitch = mnt_pitch,
			mnt_heading = mnt_heading,
		};
		var wedgePacket = new WedgeInstrumentData()
		{
			instrument = commonPacket,
			number_of_lines = (uint) lines,
			number_of_beams = (uint) beams,
			radius_of_first_line_m = radius_of_first_line_m,
			radius_of_last_line_m = radius_of_last_line_m
		};

		return wedgePacket;
	}
}
}
