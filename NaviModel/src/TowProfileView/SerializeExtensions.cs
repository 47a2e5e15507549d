/*
 * Writes or reads a list of object references through an ESerializer. The count is stored under
 * name + "COUNT", and each reference under name plus its 1-based index. On load, the list is
 * replaced by a freshly built list of that length.
 */
using Alvetro.Common.ESerializer;
using System.Collections.Generic;

namespace NaviModel.TowProfileView {
	public static class SerializeExtensions {

		
		public static void SerializeReferenceList<T>(this ESerializer ser, ref List<NMReference<T>> objects, string name) where T : ENMSelectable{
			int count = ser.IsSaving() ? objects.Count : 0;
			ser.SerializeInt(ref count, name + "COUNT");
			if (ser.IsSaving()) {
				for (int i = 0; i < count; i++) {
					ser.SerializeReference<T>(objects[i], name + (i + 1).ToString());
				}
			}
			else {
				objects = new List<NMReference<T>>(count);
				for (int i = 0; i < count; i++) {
					var o = new NMReference<T>();
					ser.SerializeReference<T>(o, name + (i + 1).ToString());
					objects.Add(o);
				}
			}
		}
	}
}
