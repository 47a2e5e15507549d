// Stand-in for the native Fast DDS wrapper libraries: the generic entry points of entries.inc.
// Setters store a field, getters read it back (zero when never set), child getters hand out the
// nested structure (made on first use) and struct setters copy the given structure in.
#include "obj.h"

#define NEW(N) EXPORT Obj* CSharp_##N() { return new Obj(); }
#define COPY(N) EXPORT Obj* CSharp_##N(Obj* o) { return new Obj(*o); }
#define DEL(N) EXPORT void CSharp_##N(Obj* o) { delete o; }
#define UPCAST(N) EXPORT void* CSharp_##N(void* p) { return p; }
#define SETV(N, F, T) EXPORT void CSharp_##N(Obj* o, T v) { o->set<T>(F, v); }
#define GETV(N, F, T) EXPORT T CSharp_##N(Obj* o) { return o->get<T>(F); }
#define SETS(N, F) EXPORT void CSharp_##N(Obj* o, const char* v) { o->kid(F)->sets("value", v); }
#define GETS(N, F) EXPORT char* CSharp_##N(Obj* o) { return make_string(o->kid(F)->gets("value").c_str()); }
#define KID(N, F) EXPORT Obj* CSharp_##N(Obj* o) { return o->kid(F); }
#define SETKID(N, F) EXPORT void CSharp_##N(Obj* o, Obj* v) { *o->kid(F) = *v; }
#define NEWTYPE(N, NAME) EXPORT TopicType* CSharp_##N() { return new TopicType{NAME}; }
#define DELTYPE(N) EXPORT void CSharp_##N(TopicType* t) { delete t; }

#include "entries.inc"
