// Stand-in for the native Fast DDS wrapper library (the C side the FastDDS module's DllImports
// name): participants, topics, writers and readers of one process. A written sample is serialized
// through its type and handed to every matched reader of the same topic name on the same domain;
// readers are matched only when their QoS is compatible, otherwise both sides get an
// incompatible-QoS status. Wait sets, guard and status conditions and the writer listener behave
// as the managed wrappers expect.
#include "obj.h"
#include <algorithm>
#include <chrono>
#include <condition_variable>
#include <deque>
#include <mutex>

enum { RET_OK = 0, RET_ERROR = 1, RET_PRECONDITION_NOT_MET = 4, RET_TIMEOUT = 10, RET_NO_DATA = 11 };
enum : uint32_t {
  ST_OFFERED_INCOMPATIBLE_QOS = 1u << 5, ST_REQUESTED_INCOMPATIBLE_QOS = 1u << 6,
  ST_SAMPLE_LOST = 1u << 7, ST_SAMPLE_REJECTED = 1u << 8, ST_DATA_AVAILABLE = 1u << 10,
  ST_LIVELINESS_CHANGED = 1u << 12, ST_PUBLICATION_MATCHED = 1u << 13,
  ST_SUBSCRIPTION_MATCHED = 1u << 14, ST_REQUESTED_DEADLINE_MISSED = 1u << 2,
};
enum { RELIABILITY_POLICY_ID = 11, DURABILITY_POLICY_ID = 2, OWNERSHIP_POLICY_ID = 6 };

static std::recursive_mutex mtx;
static std::condition_variable_any changed;

struct Mask { uint32_t bits; };
struct Entity;
struct Condition { Entity* entity = nullptr; bool value = false; };   // entity == nullptr: guard
struct Entity {
  uint32_t changes = 0;
  Condition cond;
  uint8_t guid[16] = {0};
  Entity() { cond.entity = this; }
  virtual ~Entity() {}
  void raise(uint32_t bits) { changes |= bits; changed.notify_all(); }
};


typedef void (*Cb2)(void*, void*);
typedef void (*Cb4)(void*, int, void*, void*);
struct WriterListener { Cb2 cb[5] = {0}; };
struct ParticipantListener { void* cb[8] = {0}; };

struct Participant;
struct Topic : Entity { std::string name, type; Participant* part; };
struct Writer;
struct Reader;
struct Publisher : Entity { Participant* part; std::vector<Writer*> writers; };
struct Subscriber : Entity { Participant* part; std::vector<Reader*> readers; };
struct Endpoint : Entity {
  Topic* topic; Obj qos; Obj matched, incompatible;
  std::vector<Endpoint*> peers;
  int kind(const char* policy, int dflt) { int k = qos.kid(policy)->get<int>("kind") & 0xff; return k ? k : dflt; }
};
struct Writer : Endpoint { Publisher* pub; WriterListener* listener = nullptr; uint32_t mask = 0; std::deque<std::string> history; };
struct Reader : Endpoint { Subscriber* sub; std::deque<std::string> queue; };
struct Participant : Entity {
  uint32_t domain; std::string name;
  std::map<std::string, TopicType*> types;
  std::vector<Topic*> topics; std::vector<Publisher*> pubs; std::vector<Subscriber*> subs;
  ParticipantListener* listener = nullptr;
};

static std::vector<Participant*> participants;
static uint32_t next_id = 1;
static void make_guid(Entity* e, Participant* p) {
  uint32_t id = next_id++;
  if (p) memcpy(e->guid, p->guid, 12); else { e->guid[0] = 1; e->guid[1] = 0x0f; memcpy(e->guid + 4, &id, 4); }
  memcpy(e->guid + 12, &id, 4);
}

// ---- type support ----
EXPORT void* CSharp_new_TypeSupport__SWIG_2(TopicType* t) { return t; }
EXPORT void* CSharp_TypeSupport_SWIGUpcast(void* p) { return p; }
EXPORT void CSharp_delete_TypeSupport(TopicType*) {}
EXPORT void CSharp_delete_TopicDataTypeShrPtr(TopicType*) {}
EXPORT char* CSharp_TypeSupport_get_type_name(TopicType* t) { return make_string(t->name.c_str()); }
EXPORT int CSharp_TypeSupport_register_type__SWIG_0(TopicType* t, Participant* p) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  auto it = p->types.find(t->name);
  if (it != p->types.end() && it->second != t) return RET_OK;
  p->types[t->name] = t;
  return RET_OK;
}

// ---- factory and participant ----
static int factory;
EXPORT void* CSharp_DomainParticipantFactory_get_instance() { return &factory; }
EXPORT void CSharp_delete_DomainParticipantFactory(void*) {}
static Obj participant_qos_default, topic_qos_default, publisher_qos_default, subscriber_qos_default, writer_qos_default, reader_qos_default;
EXPORT void* CSharp_PARTICIPANT_QOS_DEFAULT_get() { return &participant_qos_default; }
EXPORT void* CSharp_TOPIC_QOS_DEFAULT_get() { return &topic_qos_default; }
EXPORT void* CSharp_PUBLISHER_QOS_DEFAULT_get() { return &publisher_qos_default; }
EXPORT void* CSharp_SUBSCRIBER_QOS_DEFAULT_get() { return &subscriber_qos_default; }
EXPORT void* CSharp_DATAWRITER_QOS_DEFAULT_get() { return &writer_qos_default; }
EXPORT void* CSharp_DATAREADER_QOS_DEFAULT_get() { return &reader_qos_default; }
EXPORT char* CSharp_DomainParticipantQos_name__SWIG_0(Obj* q) { return make_string(q->gets("name").c_str()); }
EXPORT void CSharp_DomainParticipantQos_name__SWIG_1(Obj* q, const char* n) { q->sets("name", n); }

static void announce(Participant* to, Participant* about);
static Participant* create_participant(uint32_t domain, Obj* qos, ParticipantListener* l) {
  std::lock_guard<std::recursive_mutex> lk(mtx);
  Participant* p = new Participant();
  p->domain = domain; p->name = qos ? qos->gets("name") : ""; p->listener = l;
  make_guid(p, nullptr);
  participants.push_back(p);
  for (auto* o : participants) if (o != p && o->domain == domain) { announce(o, p); announce(p, o); }
  return p;
}
EXPORT void* CSharp_DomainParticipantFactory_create_participant__SWIG_0(void*, uint32_t d, Obj* q, ParticipantListener* l, Mask*) { return create_participant(d, q, l); }
EXPORT void* CSharp_DomainParticipantFactory_create_participant__SWIG_1(void*, uint32_t d, Obj* q, ParticipantListener* l) { return create_participant(d, q, l); }
EXPORT void* CSharp_DomainParticipantFactory_create_participant__SWIG_2(void*, uint32_t d, Obj* q) { return create_participant(d, q, nullptr); }

static void unmatch(Endpoint* e) {
  for (auto* o : e->peers) o->peers.erase(std::remove(o->peers.begin(), o->peers.end(), e), o->peers.end());
}
static int delete_writer(Writer* w) { unmatch(w); delete w; return RET_OK; }
static int delete_reader(Reader* r) { unmatch(r); delete r; return RET_OK; }
EXPORT int CSharp_Publisher_delete_contained_entities(Publisher* p) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  for (auto* w : p->writers) delete_writer(w);
  p->writers.clear();
  return RET_OK;
}
EXPORT int CSharp_Subscriber_delete_contained_entities(Subscriber* s) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  for (auto* r : s->readers) delete_reader(r);
  s->readers.clear();
  return RET_OK;
}
EXPORT int CSharp_DataReader_delete_contained_entities(Reader*) { return RET_OK; }
EXPORT int CSharp_DomainParticipant_delete_publisher(Participant* p, Publisher* pub) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  auto it = std::find(p->pubs.begin(), p->pubs.end(), pub);
  if (it == p->pubs.end()) return RET_PRECONDITION_NOT_MET;
  if (!pub->writers.empty()) return RET_PRECONDITION_NOT_MET;
  p->pubs.erase(it); delete pub;
  return RET_OK;
}
EXPORT int CSharp_DomainParticipant_delete_subscriber(Participant* p, Subscriber* sub) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  auto it = std::find(p->subs.begin(), p->subs.end(), sub);
  if (it == p->subs.end()) return RET_PRECONDITION_NOT_MET;
  if (!sub->readers.empty()) return RET_PRECONDITION_NOT_MET;
  p->subs.erase(it); delete sub;
  return RET_OK;
}
EXPORT int CSharp_DomainParticipant_delete_contained_entities(Participant* p) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  for (auto* pub : p->pubs) { CSharp_Publisher_delete_contained_entities(pub); delete pub; }
  for (auto* sub : p->subs) { CSharp_Subscriber_delete_contained_entities(sub); delete sub; }
  for (auto* t : p->topics) delete t;
  p->pubs.clear(); p->subs.clear(); p->topics.clear();
  return RET_OK;
}
EXPORT int CSharp_DomainParticipantFactory_delete_participant(void*, Participant* p) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  if (!p->pubs.empty() || !p->subs.empty() || !p->topics.empty()) return RET_PRECONDITION_NOT_MET;
  participants.erase(std::remove(participants.begin(), participants.end(), p), participants.end());
  delete p;
  return RET_OK;
}
EXPORT void CSharp_delete_DomainParticipant(Participant*) {}
EXPORT void CSharp_delete_Publisher(Publisher*) {}
EXPORT void CSharp_delete_Subscriber(Subscriber*) {}
EXPORT void CSharp_delete_DataWriter(Writer*) {}
EXPORT void CSharp_delete_DataReader(Reader*) {}
EXPORT void CSharp_delete_Topic(Topic*) {}

// ---- topics ----
EXPORT void* CSharp_DomainParticipant_create_topic__SWIG_2(Participant* p, const char* name, const char* type, Obj*) {
  if (refuse_null(name, "topic_name") || refuse_null(type, "type_name")) return nullptr;
  std::lock_guard<std::recursive_mutex> l(mtx);
  if (!p->types.count(type)) return nullptr;
  for (auto* t : p->topics) if (t->name == name) return nullptr;
  Topic* t = new Topic(); t->name = name; t->type = type; t->part = p;
  p->topics.push_back(t);
  return t;
}
EXPORT void* CSharp_DomainParticipant_find_topic(Participant* p, const char* name, void*) {
  if (refuse_null(name, "topic_name")) return nullptr;
  std::lock_guard<std::recursive_mutex> l(mtx);
  for (auto* t : p->topics) if (t->name == name) return t;
  return nullptr;
}

// ---- publishers and subscribers ----
EXPORT void* CSharp_DomainParticipant_create_publisher__SWIG_0(Participant* p, Obj*, void*, Mask*) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  Publisher* pub = new Publisher(); pub->part = p; p->pubs.push_back(pub); return pub;
}
EXPORT void* CSharp_DomainParticipant_create_subscriber__SWIG_0(Participant* p, Obj*, void*, Mask*) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  Subscriber* s = new Subscriber(); s->part = p; p->subs.push_back(s); return s;
}

// ---- matching ----
enum { BEST_EFFORT = 1, RELIABLE = 2 };
static void fill_matched(Endpoint* e, int delta) {
  Obj& m = e->matched;
  m.set<int>("total_count", m.get<int>("total_count") + (delta > 0));
  m.set<int>("total_count_change", m.get<int>("total_count_change") + (delta > 0));
  m.set<int>("current_count", m.get<int>("current_count") + delta);
  m.set<int>("current_count_change", m.get<int>("current_count_change") + delta);
}
static void incompatible(Endpoint* e, int policy) {
  Obj& s = e->incompatible;
  s.set<uint32_t>("total_count", s.get<uint32_t>("total_count") + 1);
  s.set<uint32_t>("total_count_change", s.get<uint32_t>("total_count_change") + 1);
  s.set<int>("last_policy_id", policy);
}
static void notify_writer(Writer* w, int which, Obj* status, uint32_t bit) {
  w->raise(bit);
  if (w->listener && (w->mask & bit) && w->listener->cb[which]) w->listener->cb[which](w, status);
}
static void match(Writer* w, Reader* r) {
  if (w->topic->part->domain != r->topic->part->domain || w->topic->name != r->topic->name) return;
  int policy = 0;
  if (w->kind("reliability", RELIABLE) < r->kind("reliability", BEST_EFFORT)) policy = RELIABILITY_POLICY_ID;
  else if (w->kind("durability", 0) < r->kind("durability", 0)) policy = DURABILITY_POLICY_ID;
  else if (w->kind("ownership", 0) != r->kind("ownership", 0)) policy = OWNERSHIP_POLICY_ID;
  if (policy) {
    incompatible(r, policy); r->raise(ST_REQUESTED_INCOMPATIBLE_QOS);
    incompatible(w, policy); notify_writer(w, 2, &w->incompatible, ST_OFFERED_INCOMPATIBLE_QOS);
    return;
  }
  w->peers.push_back(r); r->peers.push_back(w);
  fill_matched(r, 1); r->raise(ST_SUBSCRIPTION_MATCHED);
  fill_matched(w, 1); notify_writer(w, 0, &w->matched, ST_PUBLICATION_MATCHED);
  // A transient-local reader also gets what the writer still keeps.
  if (r->kind("durability", 0) > 0 && !w->history.empty()) {
    for (auto& s : w->history) r->queue.push_back(s);
    r->raise(ST_DATA_AVAILABLE);
  }
}
template <class F> static void each_reader(F f) {
  for (auto* p : participants) for (auto* s : p->subs) for (auto* r : s->readers) f(r);
}
template <class F> static void each_writer(F f) {
  for (auto* p : participants) for (auto* pub : p->pubs) for (auto* w : pub->writers) f(w);
}

static void announce_endpoint(Participant* to, Endpoint* e, bool writer);
static Writer* create_writer(Publisher* pub, Topic* t, Obj* qos, WriterListener* l, Mask* m) {
  std::lock_guard<std::recursive_mutex> lk(mtx);
  Writer* w = new Writer(); w->pub = pub; w->topic = t; if (qos) w->qos = *qos; w->listener = l; w->mask = m ? m->bits : 0;
  make_guid(w, pub->part);
  pub->writers.push_back(w);
  each_reader([&](Reader* r) { match(w, r); });
  for (auto* p : participants) if (p != pub->part) announce_endpoint(p, w, true);
  return w;
}
static Reader* create_reader(Subscriber* sub, Topic* t, Obj* qos) {
  std::lock_guard<std::recursive_mutex> lk(mtx);
  Reader* r = new Reader(); r->sub = sub; r->topic = t; if (qos) r->qos = *qos;
  make_guid(r, sub->part);
  sub->readers.push_back(r);
  each_writer([&](Writer* w) { match(w, r); });
  for (auto* p : participants) if (p != sub->part) announce_endpoint(p, r, false);
  return r;
}
EXPORT void* CSharp_Publisher_create_datawriter__SWIG_1(Publisher* p, Topic* t, Obj* q, WriterListener* l, Mask* m) { return create_writer(p, t, q, l, m); }
EXPORT void* CSharp_Publisher_create_datawriter__SWIG_2(Publisher* p, Topic* t, Obj* q, WriterListener* l) { return create_writer(p, t, q, l, nullptr); }
EXPORT void* CSharp_Publisher_create_datawriter__SWIG_3(Publisher* p, Topic* t, Obj* q) { return create_writer(p, t, q, nullptr, nullptr); }
EXPORT void* CSharp_Subscriber_create_datareader__SWIG_5(Subscriber* s, Topic* t, Obj* q, void*, Mask*) { return create_reader(s, t, q); }
EXPORT void* CSharp_Subscriber_create_datareader__SWIG_6(Subscriber* s, Topic* t, Obj* q, void*) { return create_reader(s, t, q); }
EXPORT void* CSharp_Subscriber_create_datareader__SWIG_7(Subscriber* s, Topic* t, Obj* q) { return create_reader(s, t, q); }
EXPORT void* CSharp_DataWriter_SWIGUpcast(void* p) { return p; }
EXPORT void* CSharp_DataReader_SWIGUpcast(void* p) { return p; }
EXPORT void* CSharp_Publisher_SWIGUpcast(void* p) { return p; }
EXPORT void* CSharp_Subscriber_SWIGUpcast(void* p) { return p; }
EXPORT void* CSharp_DomainParticipant_SWIGUpcast(void* p) { return p; }
EXPORT void* CSharp_DomainEntity_SWIGUpcast(void* p) { return p; }
EXPORT void* CSharp_Topic_SWIGUpcast(void* p) { return p; }
EXPORT void* CSharp_Topic_SWIGUpcast2(void* p) { return p; }

// ---- writing and taking ----
EXPORT int CSharp_DataWriter_write__SWIG_0(Writer* w, Obj* data) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  std::string bytes;
  data->dump(bytes);
  if (w->kind("durability", 0) > 0) {
    w->history.push_back(bytes);
    Obj* h = w->qos.kid("history");
    int depth = h->get<int>("depth");
    if ((h->get<int>("kind") & 0xff) == 0 && (size_t)std::max(depth, 1) < w->history.size()) w->history.pop_front();
  }
  for (auto* e : w->peers) {
    Reader* r = static_cast<Reader*>(e);
    r->queue.push_back(bytes);
    r->raise(ST_DATA_AVAILABLE);
  }
  return RET_OK;
}
EXPORT int CSharp_DataReader_take_next_sample(Reader* r, Obj* data, Obj* info) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  if (r->queue.empty()) return RET_NO_DATA;
  data->load(r->queue.front().data());
  r->queue.pop_front();
  if (r->queue.empty()) r->changes &= ~ST_DATA_AVAILABLE;
  info->set<uint32_t>("valid_data", 1);
  info->set<int>("instance_state", 1);
  info->set<int>("sample_state", 2);
  info->set<int>("view_state", 1);
  return RET_OK;
}

// ---- statuses ----
static int read_status(Entity* e, Obj& src, Obj* dst, uint32_t bit, const char* a, const char* b) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  *dst = src;
  src.set<int>(a, 0);
  if (b) src.set<int>(b, 0);
  e->changes &= ~bit;
  return RET_OK;
}
static Obj empty;
EXPORT int CSharp_DataReader_get_subscription_matched_status(Reader* r, Obj* s) { return read_status(r, r->matched, s, ST_SUBSCRIPTION_MATCHED, "total_count_change", "current_count_change"); }
EXPORT int CSharp_DataReader_get_requested_incompatible_qos_status(Reader* r, Obj* s) { return read_status(r, r->incompatible, s, ST_REQUESTED_INCOMPATIBLE_QOS, "total_count_change", nullptr); }
EXPORT int CSharp_DataWriter_get_publication_matched_status(Writer* w, Obj* s) { return read_status(w, w->matched, s, ST_PUBLICATION_MATCHED, "total_count_change", "current_count_change"); }
EXPORT int CSharp_DataWriter_get_offered_incompatible_qos_status(Writer* w, Obj* s) { return read_status(w, w->incompatible, s, ST_OFFERED_INCOMPATIBLE_QOS, "total_count_change", nullptr); }
// Nothing in this process loses, rejects or misses samples, so these counts stay zero.
EXPORT int CSharp_DataReader_get_requested_deadline_missed_status(Reader* r, Obj* s) { return read_status(r, empty, s, ST_REQUESTED_DEADLINE_MISSED, "total_count_change", nullptr); }
EXPORT int CSharp_DataReader_get_liveliness_changed_status(Reader* r, Obj* s) { return read_status(r, empty, s, ST_LIVELINESS_CHANGED, "alive_count_change", nullptr); }
EXPORT int CSharp_DataReader_get_sample_lost_status(Reader* r, Obj* s) { return read_status(r, empty, s, ST_SAMPLE_LOST, "total_count_change", nullptr); }
EXPORT int CSharp_DataReader_get_sample_rejected_status(Reader* r, Obj* s) { return read_status(r, empty, s, ST_SAMPLE_REJECTED, "total_count_change", nullptr); }

// ---- masks, conditions and wait sets ----
EXPORT void* CSharp_StatusMask_none() { return new Mask{0}; }
EXPORT void* CSharp_StatusMask_all() { return new Mask{0xffffffffu}; }
EXPORT void* CSharp_StatusMask_data_available() { return new Mask{ST_DATA_AVAILABLE}; }
EXPORT void* CSharp_StatusMask_subscription_matched() { return new Mask{ST_SUBSCRIPTION_MATCHED}; }
EXPORT void* CSharp_StatusMask_requested_deadline_missed() { return new Mask{ST_REQUESTED_DEADLINE_MISSED}; }
EXPORT void* CSharp_StatusMask_liveliness_changed() { return new Mask{ST_LIVELINESS_CHANGED}; }
EXPORT void* CSharp_StatusMask_requested_incompatible_qos() { return new Mask{ST_REQUESTED_INCOMPATIBLE_QOS}; }
EXPORT void* CSharp_StatusMask_sample_lost() { return new Mask{ST_SAMPLE_LOST}; }
EXPORT void* CSharp_StatusMask_sample_rejected() { return new Mask{ST_SAMPLE_REJECTED}; }
EXPORT uint32_t CSharp_StatusMask_is_active(Mask* m, Mask* s) { return (m->bits & s->bits) == s->bits; }
EXPORT void CSharp_delete_StatusMask(Mask* m) { delete m; }
EXPORT void* CSharp_Entity_get_status_changes(Entity* e) { std::lock_guard<std::recursive_mutex> l(mtx); return new Mask{e->changes}; }
EXPORT void* CSharp_Entity_get_statuscondition(Entity* e) { return &e->cond; }
EXPORT void* CSharp_StatusCondition_SWIGUpcast(void* p) { return p; }
EXPORT void* CSharp_StatusCondition_get_entity(Condition* c) { return c->entity; }
EXPORT void* CSharp_Condition_to_status_condition(Condition* c) { return c->entity ? c : nullptr; }
EXPORT void CSharp_delete_Condition(Condition*) {}
EXPORT void CSharp_delete_StatusCondition(Condition*) {}
EXPORT void CSharp_delete_Entity(Entity*) {}
EXPORT void* CSharp_new_GuardCondition() { return new Condition(); }
EXPORT void* CSharp_GuardCondition_SWIGUpcast(void* p) { return p; }
EXPORT void CSharp_delete_GuardCondition(Condition* c) { delete c; }
EXPORT int CSharp_GuardCondition_set_trigger_value(Condition* c, uint32_t v) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  c->value = v != 0; changed.notify_all();
  return RET_OK;
}
static bool triggered(Condition* c) { return c->entity ? c->entity->changes != 0 : c->value; }

struct WaitSet { std::vector<Condition*> conds; };
EXPORT void* CSharp_new_WaitSet() { return new WaitSet(); }
EXPORT void CSharp_delete_WaitSet(WaitSet* w) { delete w; }
EXPORT int CSharp_WaitSet_attach_condition(WaitSet* w, Condition* c) {
  std::lock_guard<std::recursive_mutex> l(mtx);
  w->conds.push_back(c);
  return RET_OK;
}
EXPORT void* CSharp_new_ConditionSeq() { return new std::vector<Condition*>(); }
EXPORT void CSharp_delete_ConditionSeq(std::vector<Condition*>* s) { delete s; }
EXPORT int CSharp_ConditionSeq_size(std::vector<Condition*>* s) { return (int)s->size(); }
EXPORT void* CSharp_ConditionSeq_getitem(std::vector<Condition*>* s, int i) { return (*s)[i]; }
EXPORT int CSharp_WaitSet_wait(WaitSet* w, std::vector<Condition*>* out, Obj* timeout) {
  std::unique_lock<std::recursive_mutex> l(mtx);
  int32_t sec = timeout->get<int32_t>("seconds");
  uint32_t nsec = timeout->get<uint32_t>("nanosec");
  bool infinite = sec == 0x7fffffff;
  auto until = std::chrono::steady_clock::now() + std::chrono::seconds(infinite ? 0 : sec) + std::chrono::nanoseconds(infinite ? 0 : nsec);
  for (;;) {
    out->clear();
    for (auto* c : w->conds) if (triggered(c)) out->push_back(c);
    if (!out->empty()) return RET_OK;
    if (infinite) changed.wait(l);
    else if (changed.wait_until(l, until) == std::cv_status::timeout) return RET_TIMEOUT;
  }
}
static Obj time_zero, time_infinite;
EXPORT void* CSharp_c_TimeZero_get() { return &time_zero; }
EXPORT void* CSharp_c_TimeInfinite_get() {
  time_infinite.set<int32_t>("seconds", 0x7fffffff);
  time_infinite.set<uint32_t>("nanosec", 0xffffffffu);
  return &time_infinite;
}
EXPORT int CSharp_RETCODE_OK_get() { return RET_OK; }
EXPORT int CSharp_RETCODE_NO_DATA_get() { return RET_NO_DATA; }
EXPORT int CSharp_RETCODE_TIMEOUT_get() { return RET_TIMEOUT; }

// ---- listeners ----
EXPORT void* CSharp_new_DataWriterListener() { return new WriterListener(); }
EXPORT void CSharp_delete_DataWriterListener(WriterListener* l) { delete l; }
EXPORT void CSharp_DataWriterListener_director_connect(WriterListener* l, Cb2 a, Cb2 b, Cb2 c, Cb2 d, Cb2 e) {
  l->cb[0] = a; l->cb[1] = b; l->cb[2] = c; l->cb[3] = d; l->cb[4] = e;
}
#define NOOP3(NAME) EXPORT void CSharp_##NAME(void*, void*, void*) {}
NOOP3(DataWriterListener_on_publication_matchedSwigExplicitDataWriterListener)
NOOP3(DataWriterListener_on_offered_deadline_missedSwigExplicitDataWriterListener)
NOOP3(DataWriterListener_on_offered_incompatible_qosSwigExplicitDataWriterListener)
NOOP3(DataWriterListener_on_liveliness_lostSwigExplicitDataWriterListener)
NOOP3(DataWriterListener_on_unacknowledged_sample_removedSwigExplicitDataWriterListener)

// ---- discovery ----
enum { DISCOVERED_PARTICIPANT = 0, DISCOVERED_READER = 0, DISCOVERED_WRITER = 0 };
EXPORT void* CSharp_DomainParticipantListener_SWIGUpcast(void* p) { return p; }
EXPORT void* CSharp_PublisherListener_SWIGUpcast(void* p) { return p; }
EXPORT void* CSharp_new_DomainParticipantListener() { return new ParticipantListener(); }
EXPORT void CSharp_delete_DomainParticipantListener(ParticipantListener* l) { delete l; }
EXPORT void CSharp_DomainParticipantListener_director_connect(ParticipantListener* l, void* a, void* b, void* c, void* d, void* e, void* f, void* g, void* h) {
  void* cb[8] = {a, b, c, d, e, f, g, h};
  memcpy(l->cb, cb, sizeof cb);
}
#define NOOP5(NAME) EXPORT void CSharp_##NAME(void*, void*, int, void*, void*) {}
NOOP5(DomainParticipantListener_on_participant_discoverySwigExplicitDomainParticipantListener)
NOOP5(DomainParticipantListener_on_data_reader_discoverySwigExplicitDomainParticipantListener)
NOOP5(DomainParticipantListener_on_data_writer_discoverySwigExplicitDomainParticipantListener)
static void put_guid(Obj* g, const uint8_t* b) {
  g->kid("guidPrefix")->f["value"] = std::string((const char*)b, 12);
  g->kid("entityId")->f["value"] = std::string((const char*)b + 12, 4);
}
static std::string dotted(Obj* o) {
  std::string s = o->gets("value"), out;
  char buf[4];
  for (size_t i = 0; i < s.size(); i++) { snprintf(buf, sizeof buf, "%x", (uint8_t)s[i]); if (i) out += "."; out += buf; }
  return out;
}
EXPORT char* CSharp_GuidPrefix_t_ToString(Obj* o) { return make_string(dotted(o).c_str()); }
EXPORT char* CSharp_EntityId_t_ToString(Obj* o) { return make_string(dotted(o).c_str()); }
EXPORT char* CSharp_fixed_string_255_to_string(Obj* o) { return make_string(o->gets("value").c_str()); }
// The slot of each discovery callback in director_connect order.
enum { CB_PARTICIPANT = 5, CB_READER = 6, CB_WRITER = 7 };
static void announce(Participant* to, Participant* about) {
  if (!to->listener || !to->listener->cb[CB_PARTICIPANT]) return;
  Obj info;
  put_guid(info.kid("guid"), about->guid);
  info.kid("participant_name")->sets("value", about->name.c_str());
  uint32_t ignore = 0;
  ((Cb4)to->listener->cb[CB_PARTICIPANT])(to, DISCOVERED_PARTICIPANT, &info, &ignore);
}
static void announce_endpoint(Participant* to, Endpoint* e, bool writer) {
  int slot = writer ? CB_WRITER : CB_READER;
  if (!to->listener || !to->listener->cb[slot] || to->domain != e->topic->part->domain) return;
  Obj info;
  put_guid(info.kid("guid"), e->guid);
  info.kid("topic_name")->sets("value", e->topic->name.c_str());
  info.kid("type_name")->sets("value", e->topic->type.c_str());
  uint32_t ignore = 0;
  ((Cb4)to->listener->cb[slot])(to, writer ? DISCOVERED_WRITER : DISCOVERED_READER, &info, &ignore);
}
EXPORT int CSharp_DomainParticipant_set_listener__SWIG_0(Participant* p, ParticipantListener* l) {
  std::lock_guard<std::recursive_mutex> lk(mtx);
  p->listener = l;
  for (auto* o : participants) {
    if (o == p || o->domain != p->domain) continue;
    announce(p, o);
    for (auto* pub : o->pubs) for (auto* w : pub->writers) announce_endpoint(p, w, true);
    for (auto* s : o->subs) for (auto* r : s->readers) announce_endpoint(p, r, false);
  }
  return RET_OK;
}
