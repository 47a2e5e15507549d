/*
 * Builds a point cloud from a TruePix sonar file. It indexes the file's pings, reads each ping's
 * beams, and places them in world coordinates using the track's position and attitude at the ping
 * time. The result is registered as a new in-memory point cloud named after the file.
 */
using System.Collections.Generic;
using System.IO;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud.Memory;
using NaviModel.Watercolumn.R2Sonic;

namespace NaviModel.Watercolumn
{
	class PointCloudFromTruePix
	{


		internal void load(string fn, ETrack track)
		{
			List<TruepixIndex.PingInfo> pings = new TruepixIndex(fn).pings;


			List<EVector3D> pointsC = new List<EVector3D>();
			List<double> radius_m = new List<double>(); 



			using (BinaryReader br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read)))
			{
				for (int i = 0; i < pings.Count; i++)
				{
					List<D1.Beam> beams_m = pings[i].readBeams(br);


					// Pings whose time has no track record are skipped, so their beams never reach
					// the cloud.
					TrackRecord rec = track.GetPositionForTime(pings[i].t, false);
					if (rec!=null)
					{
						ECoordSystem3D cooC = new ECoordSystem3D(rec, rec.m_roll, rec.m_pitch, rec.m_heading);

						for (int j = 0; j < beams_m.Count; j++)
						{
							EVector3D pp = cooC.TransformC2P(beams_m[j].r);
							pointsC.Add(pp);
							// The beam intensity fills radius_m, one value per point, so both
							// lists always stay the same length.
							radius_m.Add(beams_m[j].i);
						}
					}


				}
			}

			MemoryPointCloud.addNewPointCloud(pointsC, Path.GetFileNameWithoutExtension(fn), radius_m, true);


		}



	}







}
