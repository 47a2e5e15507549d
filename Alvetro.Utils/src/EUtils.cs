namespace Alvetro.Utils {
	using System;
	using System.Windows.Forms;
	using Alvetro.Common.MGeometry;
	using System.Collections.Generic;
	using System.Linq;

	public interface IValueAndUnit {
		string getUnit();
		double getValue();
	}

	public delegate void CommandEventHandler(Command cmd, object ob);

	public delegate void simpleCommand(object param, progressCallback progress);

	public delegate void voidDelegate();

	public delegate void ZipEndEventHandler(object sender, ZipEndEventArgs e);

	public delegate void ZipEventHandler(object sender, ZipEventArgs e);

	/// <summary>
	/// Interface describing an object that is to be serialized to a file of a particular extension
	/// </summary>
	public interface Importable {
		void LoadFromTemplate(EImportTemplate it, string sFile); // each importable object defines, how it is to be imported from an external file format (typically a document)
		string GetFolderTypeName();
	}

	/// <summary>
	/// Describes a class that is to be ticked regularly, in synch with other Tickable objects
	/// </summary>
	public interface ITickable {
		/// <summary>
		/// Matches the EventHandler signature, so it can be attached directly to a timer's Tick
		/// event.
		/// </summary>
		void onTick(Object sender, EventArgs e);
	}

	public interface ISettingsObject {
		void ListSettings(ESettingsFile sf);
	}

	public interface ISomeUnitFormater {
		/// <summary>
		/// The kp_km name implies the input is in kilometres; numDecimals sets the places shown.
		/// </summary>
		string FormatWithKPUnit(double kp_km, int numDecimals, bool includePreFixAnnotation);
	}

	public interface IGuiControlFactory {
		Button newButton();
	}

	/// <summary>
	/// Median, Average, Max and Min describe the values added since the last Clear or
	/// InitializeBuffer.
	/// </summary>
	public interface IMovingFilter {
		double Median {
			get;
		}
		double Average {
			get;
		}
		double Max {
			get;
		}
		double Min {
			get;
		}
		void Add(double val);
		void Clear();
		void InitializeBuffer(double val);
	}

	public interface ILineCollection {
		/// <summary>
		/// Each index yields one line as a list of 3D points; RemoveAt shifts later indexes down,
		/// so Count changes after it.
		/// </summary>
		System.Collections.Generic.IList<EVector3D> this[int i] {
			get;
		}
		int Count {
			get;
		}
		void RemoveAt(int i);
	}

	public enum MessageIcon {
		auto,
		information,
		question,
		warning,
		error,
		check,
		locked,
		delete,
		// the names the program's callers use for the same icons
		Information = information, Info = information, info = information, INFORMATION = information,
		Question = question, Query_subtle = question,
		Warning = warning, WARNING = warning, Exclamation = warning,
		Error = error, ERROR = error, Stop = error, Hand = error, StopSign_14x14 = error,
		Success = check
	}

	public enum NodeType {
		NODE_BORDER,//0
		NODE_CORE,//1
		Noise,//2: too few neighbours to be core (the OpenCL engine does not tell border points apart)
		Core = NODE_CORE,
	}

	public enum ErrorKind {
		Crash,
		Assert,
		Exit
	}

	/// <summary>
	/// Groups an outcome flag with the message and title to show for it.
	/// </summary>
	public struct ReturnResult {
		public string Message;
		public bool Success;
		public string Title;
	}
}
