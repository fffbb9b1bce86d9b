// Stands in for the yyal audio engine (the native library the IDE's audio plugin, 057, and the resource model's
// audio backends call through DllImport "yyal.dll"): a device layer that plays nothing. It keeps the state of each
// stream (a file's length, gain), sound instance (playing/paused, position advancing with the clock, gain, loop),
// group, emitter, bus and effect, and queues an end-of-playback event when an instance stops or reaches its end.
// A stream's length is read from the file's header (WAV) or its last page (Ogg Vorbis).
#include <chrono>
#include <cmath>
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <deque>
#include <map>
#include <mutex>
#include <string>
#include <vector>

namespace {

enum ErrorCode { None = 0, Crit, Init, Ptr, Op, Idx, Inst, Val, Done };

struct Vec3 { float x, y, z; };
struct Position { Vec3 vec; float falloffRef, falloffMax, falloffFac; };

// The plugin's PlaybackConfiguration (sequential layout).
struct PlaybackConfiguration {
    int type;
    int assetHandle;
    double priority;
    uint32_t loop;
    double gain;
    double offset;
    double pitch;
    int listenerMask;
    Position position;
    int emitterHandle;
};

struct EndOfPlaybackEvent { int instHandle; int assetHandle; uint32_t wasStopped; };

using Clock = std::chrono::steady_clock;

struct Stream {
    std::string path;
    float duration = 0;
    float gain = 1;
    bool freeing = false;
};

struct Instance {
    int asset;
    bool loop;
    bool paused = false;
    float gain;
    double pitch;
    double position;           // seconds, as of 'since'
    Clock::time_point since;
    int emitter;
};

struct Emitter { double x = 0, y = 0, z = 0, falloffRef = 0, falloffMax = 0, falloffFac = 0, gain = 1, pitch = 1; int bus = -1; };
struct Bus { std::map<int, double> parameters; std::map<int, int> effects; };
struct Effect { int type; std::map<int, double> parameters; };

std::recursive_mutex lock;
bool initialised = false;
std::string lastError;
int nextHandle = 1;
int falloffModel = 0;
std::map<int, Stream> streams;
std::map<int, Instance> instances;
std::map<int, std::string> groups;
std::map<int, Emitter> emitters;
std::map<int, Bus> buses;
std::map<int, Effect> effects;
std::deque<EndOfPlaybackEvent> events;

ErrorCode fail(ErrorCode code, const std::string& message) {
    lastError = message;
    return code;
}

uint32_t le32(const unsigned char* p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
uint64_t le64(const unsigned char* p) { return le32(p) | (uint64_t)le32(p + 4) << 32; }

std::vector<unsigned char> readFile(const std::string& path) {
    std::vector<unsigned char> bytes;
    if (FILE* f = std::fopen(path.c_str(), "rb")) {
        unsigned char buffer[65536];
        size_t n;
        while ((n = std::fread(buffer, 1, sizeof buffer, f)) > 0)
            bytes.insert(bytes.end(), buffer, buffer + n);
        std::fclose(f);
    }
    return bytes;
}

// WAV: the data chunk's size over the format's byte rate.
float wavDuration(const std::vector<unsigned char>& b) {
    if (b.size() < 12 || std::memcmp(b.data(), "RIFF", 4) || std::memcmp(b.data() + 8, "WAVE", 4))
        return -1;
    uint32_t byteRate = 0;
    for (size_t at = 12; at + 8 <= b.size();) {
        uint32_t size = le32(&b[at + 4]);
        if (!std::memcmp(&b[at], "fmt ", 4) && at + 20 <= b.size())
            byteRate = le32(&b[at + 16]);
        if (!std::memcmp(&b[at], "data", 4))
            return byteRate ? (float)size / byteRate : -1;
        at += 8 + size + (size & 1);
    }
    return -1;
}

// Ogg Vorbis: the last page's granule position (samples) over the identification header's sample rate.
float oggDuration(const std::vector<unsigned char>& b) {
    const unsigned char id[] = { 1, 'v', 'o', 'r', 'b', 'i', 's' };
    uint32_t rate = 0;
    for (size_t i = 0; i + 16 <= b.size() && !rate; i++)
        if (!std::memcmp(&b[i], id, sizeof id))
            rate = le32(&b[i + 12]);
    for (size_t i = b.size() >= 14 ? b.size() - 14 : 0; rate && i-- > 0;)
        if (!std::memcmp(&b[i], "OggS", 4))
            return (float)le64(&b[i + 6]) / rate;
    return -1;
}

double elapsed(const Instance& inst) {
    if (inst.paused)
        return inst.position;
    return inst.position + std::chrono::duration<double>(Clock::now() - inst.since).count() * inst.pitch;
}

void endInstance(std::map<int, Instance>::iterator it, bool stopped) {
    events.push_back({ it->first, it->second.asset, stopped });
    instances.erase(it);
}

// Moves every instance on to now: a looping one wraps, another that has reached its stream's end ends; a stream
// being freed goes once nothing plays it.
void advance() {
    for (auto it = instances.begin(); it != instances.end();) {
        auto next = std::next(it);
        auto& inst = it->second;
        float duration = streams.count(inst.asset) ? streams[inst.asset].duration : 0;
        double position = elapsed(inst);
        if (duration > 0 && position >= duration) {
            if (inst.loop) {
                inst.position = std::fmod(position, (double)duration);
                inst.since = Clock::now();
            }
            else
                endInstance(it, false);
        }
        it = next;
    }
    for (auto it = streams.begin(); it != streams.end();) {
        bool used = false;
        for (auto& [handle, inst] : instances)
            used |= inst.asset == it->first;
        it = it->second.freeing && !used ? streams.erase(it) : std::next(it);
    }
}

Instance* findInstance(int handle) {
    auto it = instances.find(handle);
    return it == instances.end() ? nullptr : &it->second;
}

}  // namespace

#define GUARD std::lock_guard<std::recursive_mutex> guard(lock); if (!initialised) return fail(Init, "yyal is not initialised")
#define EXPORT extern "C" __attribute__((visibility("default")))

EXPORT int YYAL_SetAllocatorFunctions(void*) { return None; }
EXPORT int YYAL_SetFilesystemFunctions(void*) { return None; }
EXPORT int YYAL_SetLogFunctions(void*) { return None; }
EXPORT int YYAL_SetMutexFunctions(void*) { return None; }
EXPORT int YYAL_SetThreadFunctions(void*) { return None; }

EXPORT int YYAL_Init() {
    std::lock_guard<std::recursive_mutex> guard(lock);
    if (initialised)
        return fail(Op, "yyal is already initialised");
    initialised = true;
    return None;
}

EXPORT int YYAL_Quit() {
    GUARD;
    streams.clear(); instances.clear(); groups.clear(); emitters.clear(); buses.clear(); effects.clear(); events.clear();
    initialised = false;
    return None;
}

EXPORT int YYAL_Tick() { GUARD; advance(); return None; }

EXPORT const char* YYAL_GetErrorMsg() { return lastError.c_str(); }

EXPORT int YYAL_EngineSetFalloffModel(int model) { GUARD; falloffModel = model; return None; }

EXPORT int YYAL_StreamCreate(const char* path, int codec, int* handle) {
    GUARD;
    if (!path || !handle)
        return fail(Ptr, "no path or handle");
    auto bytes = readFile(path);
    if (bytes.empty())
        return fail(Val, std::string("cannot read ") + path);
    float duration = codec == 0 ? wavDuration(bytes) : oggDuration(bytes);
    if (duration < 0)
        return fail(Val, std::string("not a ") + (codec == 0 ? "WAV" : "Ogg Vorbis") + " file: " + path);
    *handle = nextHandle++;
    streams[*handle] = Stream{ path, duration };
    return None;
}

EXPORT int YYAL_StreamFree(int handle, int awaitRelease) {
    GUARD;
    auto it = streams.find(handle);
    if (it == streams.end())
        return fail(Idx, "no stream " + std::to_string(handle));
    if (!awaitRelease)
        for (auto inst = instances.begin(); inst != instances.end();)
            inst = inst->second.asset == handle ? (events.push_back({ inst->first, handle, 1 }), instances.erase(inst)) : std::next(inst);
    it->second.freeing = true;
    advance();
    return None;
}

EXPORT int YYAL_AudioExists(int handle, uint32_t* exists) {
    GUARD;
    advance();
    *exists = streams.count(handle) || instances.count(handle);
    return None;
}

EXPORT int YYAL_AudioGetDuration(int handle, float* duration) {
    GUARD;
    if (auto* inst = findInstance(handle))
        handle = inst->asset;
    if (!streams.count(handle))
        return fail(Idx, "no sound " + std::to_string(handle));
    *duration = streams[handle].duration;
    return None;
}

EXPORT int YYAL_AudioGetGain(int handle, float* gain) {
    GUARD;
    if (auto* inst = findInstance(handle)) { *gain = inst->gain; return None; }
    if (!streams.count(handle))
        return fail(Idx, "no sound " + std::to_string(handle));
    *gain = streams[handle].gain;
    return None;
}

EXPORT int YYAL_AudioSetGain(int handle, float gain, int /*rampTimeMs: the gain is set at once*/) {
    GUARD;
    if (auto* inst = findInstance(handle)) { inst->gain = gain; return None; }
    if (!streams.count(handle))
        return fail(Idx, "no sound " + std::to_string(handle));
    streams[handle].gain = gain;
    return None;
}

EXPORT int YYAL_AudioGetPlaybackPosition(int handle, float* timeSecs) {
    GUARD;
    advance();
    auto* inst = findInstance(handle);
    if (!inst)
        return fail(Inst, "no instance " + std::to_string(handle));
    *timeSecs = (float)elapsed(*inst);
    return None;
}

EXPORT int YYAL_AudioSetPlaybackPosition(int handle, float timeSecs) {
    GUARD;
    auto* inst = findInstance(handle);
    if (!inst)
        return fail(Inst, "no instance " + std::to_string(handle));
    inst->position = timeSecs;
    inst->since = Clock::now();
    return None;
}

EXPORT int YYAL_AudioPlay(const PlaybackConfiguration* config, int* handle) {
    GUARD;
    if (!config || !handle)
        return fail(Ptr, "no configuration or handle");
    if (!streams.count(config->assetHandle) || streams[config->assetHandle].freeing)
        return fail(Idx, "no sound " + std::to_string(config->assetHandle));
    if (config->emitterHandle != -1 && !emitters.count(config->emitterHandle))
        return fail(Idx, "no emitter " + std::to_string(config->emitterHandle));
    *handle = nextHandle++;
    instances[*handle] = Instance{ config->assetHandle, config->loop != 0, false, (float)config->gain,
        config->pitch > 0 ? config->pitch : 1.0, config->offset, Clock::now(), config->emitterHandle };
    return None;
}

EXPORT int YYAL_AudioPause(int handle) {
    GUARD;
    advance();
    auto* inst = findInstance(handle);
    if (!inst)
        return fail(Inst, "no instance " + std::to_string(handle));
    inst->position = elapsed(*inst);
    inst->paused = true;
    return None;
}

EXPORT int YYAL_AudioResume(int handle) {
    GUARD;
    auto* inst = findInstance(handle);
    if (!inst)
        return fail(Inst, "no instance " + std::to_string(handle));
    if (inst->paused) {
        inst->paused = false;
        inst->since = Clock::now();
    }
    return None;
}

EXPORT int YYAL_AudioStop(int handle) {
    GUARD;
    auto it = instances.find(handle);
    if (it == instances.end())
        return fail(Inst, "no instance " + std::to_string(handle));
    endInstance(it, true);
    advance();
    return None;
}

EXPORT int YYAL_AudioIsPlaying(int handle, uint32_t* playing) {
    GUARD;
    advance();
    auto* inst = findInstance(handle);
    *playing = inst && !inst->paused;
    return None;
}

EXPORT int YYAL_AudioIsPaused(int handle, uint32_t* paused) {
    GUARD;
    advance();
    auto* inst = findInstance(handle);
    *paused = inst && inst->paused;
    return None;
}

EXPORT int YYAL_LoopGetState(int handle, uint32_t* state) {
    GUARD;
    auto* inst = findInstance(handle);
    if (!inst)
        return fail(Inst, "no instance " + std::to_string(handle));
    *state = inst->loop;
    return None;
}

EXPORT int YYAL_LoopSetState(int handle, uint32_t state) {
    GUARD;
    auto* inst = findInstance(handle);
    if (!inst)
        return fail(Inst, "no instance " + std::to_string(handle));
    inst->loop = state != 0;
    return None;
}

EXPORT int YYAL_GroupCreate(const char* name, const char* /*path*/, int* id) {
    GUARD;
    *id = nextHandle++;
    groups[*id] = name ? name : "";
    return None;
}

EXPORT int YYAL_GroupDestroy(int handle) {
    GUARD;
    return groups.erase(handle) ? None : fail(Idx, "no group " + std::to_string(handle));
}

EXPORT int YYAL_ListenerSetOrientation(int, double, double, double, double, double, double) { GUARD; return None; }

EXPORT int YYAL_EmitterCreate(int* handle) { GUARD; *handle = nextHandle++; emitters[*handle] = Emitter{}; return None; }

EXPORT int YYAL_EmitterFree(int handle) {
    GUARD;
    return emitters.erase(handle) ? None : fail(Idx, "no emitter " + std::to_string(handle));
}

#define EMITTER(h) auto e = emitters.find(h); if (e == emitters.end()) return fail(Idx, "no emitter " + std::to_string(h))

EXPORT int YYAL_EmitterSetPosition(int h, double x, double y, double z) { GUARD; EMITTER(h); e->second.x = x; e->second.y = y; e->second.z = z; return None; }
EXPORT int YYAL_EmitterSetFalloff(int h, double r, double m, double f) { GUARD; EMITTER(h); e->second.falloffRef = r; e->second.falloffMax = m; e->second.falloffFac = f; return None; }
EXPORT int YYAL_EmitterSetGain(int h, double gain, int) { GUARD; EMITTER(h); e->second.gain = gain; return None; }
EXPORT int YYAL_EmitterSetPitch(int h, double pitch) { GUARD; EMITTER(h); e->second.pitch = pitch; return None; }
EXPORT int YYAL_EmitterSetBus(int h, int bus) {
    GUARD; EMITTER(h);
    if (bus != -1 && !buses.count(bus))
        return fail(Idx, "no bus " + std::to_string(bus));
    e->second.bus = bus;
    return None;
}

EXPORT int YYAL_BusCreate(int* handle) { GUARD; *handle = nextHandle++; buses[*handle] = Bus{}; return None; }
EXPORT int YYAL_BusFree(int h) { GUARD; return buses.erase(h) ? None : fail(Idx, "no bus " + std::to_string(h)); }

#define BUS(h) auto b = buses.find(h); if (b == buses.end()) return fail(Idx, "no bus " + std::to_string(h))

EXPORT int YYAL_BusGetParameter(int h, int parameter, double* value) { GUARD; BUS(h); *value = b->second.parameters[parameter]; return None; }
EXPORT int YYAL_BusSetParameter(int h, int parameter, double value) { GUARD; BUS(h); b->second.parameters[parameter] = value; return None; }
EXPORT int YYAL_BusGetEffect(int h, int slot, int* effect) {
    GUARD; BUS(h);
    auto s = b->second.effects.find(slot);
    *effect = s == b->second.effects.end() ? -1 : s->second;
    return None;
}
EXPORT int YYAL_BusSetEffect(int h, int slot, int effect) {
    GUARD; BUS(h);
    if (!effects.count(effect))
        return fail(Idx, "no effect " + std::to_string(effect));
    b->second.effects[slot] = effect;
    return None;
}
EXPORT int YYAL_BusClearEffect(int h, int slot) { GUARD; BUS(h); b->second.effects.erase(slot); return None; }

EXPORT int YYAL_EffectCreate(int type, const double* /*parameters: their count depends on the type*/, int* handle) {
    GUARD;
    *handle = nextHandle++;
    effects[*handle] = Effect{ type };
    return None;
}
EXPORT int YYAL_EffectFree(int h) { GUARD; return effects.erase(h) ? None : fail(Idx, "no effect " + std::to_string(h)); }
EXPORT int YYAL_EffectSetParam(int h, int parameter, double value) {
    GUARD;
    auto f = effects.find(h);
    if (f == effects.end())
        return fail(Idx, "no effect " + std::to_string(h));
    f->second.parameters[parameter] = value;
    return None;
}

EXPORT int YYAL_PopEndOfPlaybackEvent(EndOfPlaybackEvent* event) {
    GUARD;
    if (events.empty())
        return Done;
    *event = events.front();
    events.pop_front();
    return None;
}
