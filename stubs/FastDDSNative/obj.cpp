// Stand-in for the native Fast DDS wrapper libraries: the object model and the SWIG registration
// entry points both modules call on start-up.
#include "obj.h"

static void put(std::string& out, const std::string& s) {
  uint32_t n = (uint32_t)s.size();
  out.append((const char*)&n, 4);
  out.append(s);
}
static const char* take(const char* p, std::string& s) {
  uint32_t n;
  memcpy(&n, p, 4);
  s.assign(p + 4, n);
  return p + 4 + n;
}
static uint32_t count(const char*& p) { uint32_t n; memcpy(&n, p, 4); p += 4; return n; }
static void putn(std::string& out, uint32_t n) { out.append((const char*)&n, 4); }

void Obj::dump(std::string& out) const {
  putn(out, f.size());
  for (auto& e : f) { put(out, e.first); put(out, e.second); }
  putn(out, kids.size());
  for (auto& k : kids) { put(out, k.first); k.second->dump(out); }
  putn(out, items.size());
  for (auto& s : items) put(out, s);
  putn(out, objs.size());
  for (auto* o : objs) o->dump(out);
}

const char* Obj::load(const char* p) {
  clear();
  std::string k, v;
  for (uint32_t i = 0, n = count(p); i < n; i++) { p = take(p, k); p = take(p, v); f[k] = v; }
  for (uint32_t i = 0, n = count(p); i < n; i++) { p = take(p, k); Obj* o = new Obj(); p = o->load(p); kids[k] = o; }
  for (uint32_t i = 0, n = count(p); i < n; i++) { p = take(p, v); items.push_back(v); }
  for (uint32_t i = 0, n = count(p); i < n; i++) { Obj* o = new Obj(); p = o->load(p); objs.push_back(o); }
  return p;
}

// The managed side builds the strings native code returns; without a registered callback a
// string cannot be handed back.
static StringCallback string_callback;
char* make_string(const char* s) { return string_callback ? string_callback(s) : nullptr; }

// As the SWIG layer of the wrapped library does, a null string argument is refused: the managed side's
// ArgumentNullException is set pending and the call returns nothing.
static ArgumentCallback argument_null_callback;
bool refuse_null(const char* s, const char* param) {
  if (s) return false;
  if (argument_null_callback) argument_null_callback("null string", param);
  return true;
}

#define REGISTER(MODULE) \
  EXPORT void SWIGRegisterExceptionCallbacks_##MODULE(void*, void*, void*, void*, void*, void*, void*, void*, void*, void*, void*, void*) {} \
  EXPORT void SWIGRegisterExceptionArgumentCallbacks_##MODULE(void*, ArgumentCallback null_cb, void*) { argument_null_callback = null_cb; } \
  EXPORT void SWIGRegisterStringCallback_##MODULE(StringCallback cb) { string_callback = cb; }
REGISTER(fastdds)
REGISTER(csharp_fastdds_idl)
