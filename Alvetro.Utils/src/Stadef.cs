using System;
using System.Linq;
using System.IO;
using System.Threading;

namespace Alvetro.Utils
{
	public class Stadef
	{

		public const long TicksSince1970 = 621355968000000000;
		public const double QUATERPI = Math.PI / 4;
		public const double THIRDPI = Math.PI / 3;
		public const double HALFPI = Math.PI / 2;
		public const double PI = Math.PI;
		public const double THREEHALFPI = Math.PI * 1.5;
		public const double TWOPI = Math.PI * 2.0;
		public const double THREEPI = Math.PI * 3.0;
		public const double FOURPI = Math.PI * 4.0;
		/// <summary>
		/// radians per degree
		/// </summary>
		public const double DEG2RAD = Math.PI / 180;
		/// <summary>
		/// degrees per radian
		/// </summary>
		public const double RAD2DEG = 180 / Math.PI;

		public static double Range(double x1, double y1, double x2, double y2)
		{
			double dx = x2 - x1;
			double dy = y2 - y1;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// Calculate bearing of the translation x1,y1 -> x2,y2,
		/// from 0 to 360 degrees with north direction as 0
		/// </summary>
		public static double BearingDEG(double x1, double y1, double x2, double y2)
		{
			double dx = x2 - x1;
			double dy = y2 - y1;
			// Atan2 takes dx first, so north (+y) is 0 and east (+x) is 90.
			return ClampTo360(Math.Atan2(dx, dy) * RAD2DEG); ;
		}

		/// <summary>
		/// Calculate bearing of the translation x1,y1 -> x2,y2,
		/// from 0 to 2PI with north direction as 0
		/// </summary>
		public static double BearingRAD(double x1, double y1, double x2, double y2)
		{
			double dx = x2 - x1;
			double dy = y2 - y1;
			return ClampToTWOPI(Math.Atan2(dx, dy));
		}


		/// <summary>
		/// Clamps a value to a range of [0, 360), to always point to one
		/// and only one direction (e.g if angle = -180 or 180, angle 
		/// will be 180 after clamp). If the angle is greater than 360, it is
		/// brought back to 0-360 region (e.g. 370 will become 10)
		/// </summary>
		public static double ClampTo360(double angleDEG)
		{
			// The int cast truncates toward zero, so after subtracting whole turns the angle lies
			// in (-360, 360), and one final step brings it into [0, 360). E.g. -370 becomes -10,
			// then 350.
			double fOrder = angleDEG / 360;
			if (Math.Abs(fOrder) >= 1)
			{
				int order = (int)fOrder;
				angleDEG -= order * 360.0;
			}
			
			if (angleDEG < 0)
			{
				angleDEG += 360;
			}
			else if (angleDEG >= 360)
			{
				angleDEG -= 360;
			}
			return angleDEG;
		}


		/// <summary>
		/// Clamps a value to a range of [0, 2PI), to always point to one
		/// and only one direction (e.g if angle = -PI/2, angle 
		/// will become 1.5PI after clamp). If the angle is greater than 2PI, it is
		/// brought back to 0-2PI region (e.g. 2.01 PI will become PI/100)
		/// </summary>
		public static double ClampToTWOPI(double angleRAD)
		{
			// Same two-step reduction as ClampTo360, using 2PI instead of 360.
			double fOrder = angleRAD / Stadef.TWOPI;
			if (Math.Abs(fOrder) >= 1)
			{
				int order = (int)fOrder;
				angleRAD -= order * Stadef.TWOPI;
			}

			if (angleRAD < 0)
			{
				angleRAD += Stadef.TWOPI;
			}
			else if (angleRAD >= Stadef.TWOPI)
			{
				angleRAD -= Stadef.TWOPI;
			}
			return angleRAD;
		}

		public static double AngleToBearing(double angleRAD)
		{
			// Maps a math angle (counterclockwise from +x) to a bearing (clockwise from north);
			// the formula is its own inverse. E.g. angle 0 gives bearing PI/2.
			return ClampToTWOPI(Stadef.HALFPI - angleRAD);
		}

		public static double BearingToAngle(double bearingRAD)
		{
			return ClampToTWOPI(Stadef.HALFPI - bearingRAD);
		}

		public static double DeltaAnglesRAD(double angle1RAD, double angle2RAD)
		{
			while (angle1RAD < 0) angle1RAD += TWOPI;
			while (angle1RAD >= TWOPI) angle1RAD -= TWOPI;
			while (angle2RAD < 0) angle2RAD += TWOPI;
			while (angle2RAD >= TWOPI) angle2RAD -= TWOPI;
			// Picks the shorter way round, so the result is a signed difference in [-PI, PI]. E.g.
			// 350 to 10 degrees gives +20, not -340.
			if (Math.Abs(angle1RAD - angle2RAD) > PI)
			{
				if (angle2RAD < angle1RAD)
				{
					angle2RAD += TWOPI;
				}
				else {
					angle1RAD += TWOPI;
				}
			}
			return angle2RAD - angle1RAD;
		}

		public static double DeltaAnglesDEG(double angle1DEG, double angle2DEG)
		{
			return DeltaAnglesRAD(angle1DEG * DEG2RAD, angle2DEG * DEG2RAD)*RAD2DEG;
			
		}

		public static long GetUTCTimeMS()
		{
			return (DateTime.UtcNow.Ticks - TicksSince1970) / 10000;
		}

		public static long GetLocalTimeMS()
		{
			return (DateTime.Now.Ticks - TicksSince1970) / 10000;
		}

		public static string FormatTimeStamp(long timeStampMS)
		{
			// Converts milliseconds since 1970 back to ticks, 10000 per millisecond; "s" gives a
			// sortable form like yyyy-MM-ddTHH:mm:ss.
			long ts = timeStampMS * 10000 + Stadef.TicksSince1970;
			DateTime dt = new DateTime(ts);
			System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
			string s = dt.ToString("s", ci);
			return s;
		}

		public static DirectoryInfo CreateTimeStampSubFolder(string rootFolder)
		{
			DirectoryInfo dir = null;
			string s = Stadef.FormatTimeStamp(Stadef.GetLocalTimeMS());
			// Colons are not allowed in Windows folder names, so they become dots.
			string newfolder = rootFolder.ToLower() + "\\" + s.Replace(":", ".");
			try
			{
				// Stamps have one-second resolution, so a second call in the same second gets a
				// random suffix.
				if (Directory.Exists(newfolder))
				{
					Thread.Sleep(1);
					Random r = new Random();
					newfolder = newfolder + "." + r.Next().ToString();
				}
				dir = Directory.CreateDirectory(newfolder);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("E5436 Couldn't create sub folder: " + newfolder + "\n" + ex.Message);
				dir = null;
			}
			// Errors are logged and then turned into an IOException, so callers never get a null
			// result.
			if (dir == null || !Directory.Exists(newfolder))
			{
				throw new IOException("Couldn't create sub folder: " + newfolder);
			}
			return dir;
		}


	}
}
