// Stand-in for the native Fast DDS wrapper libraries (the SWIG C side of the FastDDS and IDL
// modules): a plain in-process object model. Every wrapped native object the managed side only
// reads and writes field by field (QoS policies, statuses, sample infos, message samples) is an
// Obj: named scalar fields, named child objects and, for sequences, a list of elements.
#pragma once
#include <cstdint>
#include <cstring>
#include <map>
#include <string>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

struct Obj {
  std::map<std::string, std::string> f;     // scalars and strings, as raw bytes
  std::map<std::string, Obj*> kids;         // nested structures
  std::vector<std::string> items;           // elements of a sequence of scalars
  std::vector<Obj*> objs;                   // elements of a sequence of structures

  Obj() {}
  Obj(const Obj& o) { *this = o; }
  Obj& operator=(const Obj& o) {
    if (this == &o) return *this;
    clear();
    f = o.f; items = o.items;
    for (auto& k : o.kids) kids[k.first] = new Obj(*k.second);
    for (auto* e : o.objs) objs.push_back(new Obj(*e));
    return *this;
  }
  ~Obj() { clear(); }
  void clear() {
    for (auto& k : kids) delete k.second;
    for (auto* e : objs) delete e;
    kids.clear(); objs.clear(); f.clear(); items.clear();
  }
  template <class T> void set(const std::string& n, T v) { f[n] = std::string((const char*)&v, sizeof v); }
  template <class T> T get(const std::string& n) const {
    uint64_t raw = 0; T v;
    auto it = f.find(n);
    if (it != f.end()) memcpy(&raw, it->second.data(), it->second.size() < 8 ? it->second.size() : 8);
    memcpy(&v, &raw, sizeof v);
    return v;
  }
  void sets(const std::string& n, const char* s) { f[n] = s ? s : ""; }
  std::string gets(const std::string& n) const { auto it = f.find(n); return it == f.end() ? "" : it->second; }
  Obj* kid(const std::string& n) { Obj*& k = kids[n]; if (!k) k = new Obj(); return k; }

  // Flat byte form used as the serialized payload of a sample.
  void dump(std::string& out) const;
  const char* load(const char* p);
};

// The type support of one message type (made by the IDL module): its registered name. Samples of
// every type are Objs and travel in their flat byte form.
struct TopicType { std::string name; };

typedef char* (*StringCallback)(const char*);
char* make_string(const char* s);
typedef void (*ArgumentCallback)(const char* message, const char* param);
bool refuse_null(const char* s, const char* param);
