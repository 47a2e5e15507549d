// Stand-in for the native Fast DDS wrapper libraries: element access of the IDL module's arrays and
// sequences of scalars (kept as the Obj's items, one raw value each).
#include "obj.h"

template <class T> static void setitem(Obj* o, int i, T v) {
  if (o->items.size() <= (size_t)i) o->items.resize(i + 1, std::string(sizeof(T), '\0'));
  o->items[i] = std::string((const char*)&v, sizeof v);
}
template <class T> static T getitem(Obj* o, int i) {
  T v{};
  if ((size_t)i < o->items.size()) memcpy(&v, o->items[i].data(), sizeof v);
  return v;
}

EXPORT void CSharp_double_16_array_setitem(Obj* o, int i, double v) { setitem(o, i, v); }
EXPORT void CSharp_double_9_array_setitem(Obj* o, int i, double v) { setitem(o, i, v); }
EXPORT uint32_t CSharp_uint8_t_vector_size(Obj* o) { return (uint32_t)o->items.size(); }
EXPORT uint8_t CSharp_uint8_t_vector_getitem(Obj* o, int i) { return getitem<uint8_t>(o, i); }
EXPORT uint32_t CSharp_double_vector_size(Obj* o) { return (uint32_t)o->items.size(); }
EXPORT double CSharp_double_vector_getitem(Obj* o, int i) { return getitem<double>(o, i); }
EXPORT uint32_t CSharp_float_vector_size(Obj* o) { return (uint32_t)o->items.size(); }
EXPORT float CSharp_float_vector_getitem(Obj* o, int i) { return getitem<float>(o, i); }
EXPORT double CSharp_double_16_array_getitem(Obj* o, int i) { return getitem<double>(o, i); }
EXPORT double CSharp_double_9_array_getitem(Obj* o, int i) { return getitem<double>(o, i); }
// A sequence of structures (a point cloud's fields) keeps its elements as the Obj's objs; an element
// handed out stays owned by the sequence.
EXPORT uint32_t CSharp_PointField_t_vector_size(Obj* o) { return (uint32_t)o->objs.size(); }
EXPORT Obj* CSharp_PointField_t_vector_getitem(Obj* o, int i) { return (size_t)i < o->objs.size() ? o->objs[i] : nullptr; }

// A fixed-length text made from a string; its text is the Obj's "value", as for text fields.
EXPORT Obj* CSharp_new_fixed_string_255__SWIG_1(const char* s) { Obj* o = new Obj(); o->sets("value", s); return o; }
// The VSLAM LiveData value union: setting the text or the number also sets the discriminator
// (_d: 1 text, 2 number).
EXPORT void CSharp_ALVETRO_VSLAM_LiveDataUnion_text__SWIG_0(Obj* o, Obj* v) { *o->kid("text") = *v; o->set<int32_t>("_d", 1); }
EXPORT void CSharp_ALVETRO_VSLAM_LiveDataUnion_number__SWIG_0(Obj* o, double v) { o->set<double>("number", v); o->set<int32_t>("_d", 2); }
