/*
 * Holds one DlEdge value, which the ESerializer reads and writes under the key "DlEdge" with
 * PosMid as default, and supplies a comparer that counts triggers as equal when their edges match.
 */
using System;
using System.Collections.Generic;

using Alvetro.Common.ESerializer;

namespace NaviModel.DeepLearning
{
	public class DlTrigger : ESerializable
	{
		private DlEdge _edge;
		public DlEdge Edge { get { return this._edge; } set { this._edge = value; } }

		public DlTrigger() { }

		public DlTrigger(DlEdge e)
		{
			this.Edge = e;
		}

		public string GetTypeName()
		{
			return DlTrigger.s_GetTypeName();
		}
		public void Serialize(ESerializer ser)
		{
			ser.SerializeEnum<DlEdge>(ref this._edge, "DlEdge", DlEdge.PosMid);
		}
		public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }
		public static string s_GetTypeName()
		{
			return "DlEdges";
		}
	}

	public class DlTriggerEqualityComparer : IEqualityComparer<DlTrigger>
	{
		bool IEqualityComparer<DlTrigger>.Equals(DlTrigger x, DlTrigger y)
		{
			return x.Edge == y.Edge;
		}

		/// <summary>
		/// The enum's integer value is the hash, so triggers that compare equal by edge also hash
		/// alike.
		/// </summary>
		int IEqualityComparer<DlTrigger>.GetHashCode(DlTrigger obj)
		{
			return (int)obj.Edge;
		}
	}
}
