// Stand-in for the CAD engine CadSysLib.dll, which is not to be had here: it keeps each engine's
// variables as key=value pairs so that the shell's code runs; there is no view and nothing to draw.
#include <atomic>
#include <codecvt>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <locale>
#include <map>
#include <sstream>
#include <string>

typedef void (*ReCall)(const char *aKey, const char *aValue);
typedef std::map<std::string, std::string> Vars;
struct Engine { Vars vars, saved; ReCall reCall; };
static const int MaxEngines = 1024;
static Engine engines[MaxEngines];
static std::atomic<bool> used[MaxEngines];

static void apply(Engine &e, const std::string &aText, bool aReport)
{
    std::istringstream in(aText);
    for (std::string line; std::getline(in, line);) {
        if (!line.empty() && line.back() == '\r') line.pop_back();
        size_t eq = line.find('=');
        if (eq == std::string::npos) continue;
        std::string key = line.substr(0, eq), value = line.substr(eq + 1);
        auto it = e.vars.find(key);
        if (it != e.vars.end() && it->second == value) continue;
        e.vars[key] = value;
        if (aReport && e.reCall) e.reCall(key.c_str(), value.c_str());
    }
}

extern "C" {
int CreateCadSys(int aKind)
{
    for (int i = 1; i < MaxEngines; i++) {
        bool free = false;
        if (used[i].compare_exchange_strong(free, true)) return i;
    }
    return 0;
}
void CloseCadSys(int aHD) { engines[aHD] = Engine(); used[aHD] = false; }
void CadSysSetVars(int aHD, const char *aVars, int aDoRepaint) { apply(engines[aHD], aVars ? aVars : "", true); }
void CadSysShowOn(int aHD, void *aParent, const char *aParams) { CadSysSetVars(aHD, aParams, 0); }
void CadSysReAlignView(int aHD) {}
void CadSysLoadFile(int aHD, const char *aFileName)
{
    std::ifstream file(aFileName);
    std::stringstream text;
    text << file.rdbuf();
    engines[aHD].vars.clear();
    apply(engines[aHD], text.str(), false);
}
int CadSysGetVars(int aHD, void *aKeyValues, int aIsOnlyDefaultValues)
{
    if (engines[aHD].vars.empty()) return 0;
    std::string text;
    for (auto &kv : engines[aHD].vars) text += kv.first + "=" + kv.second + "\r\n";
    std::u16string wide = std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t>().from_bytes(text);
    unsigned int bytes = wide.size() * 2;
    char *bstr = (char *)malloc(4 + bytes + 2);
    memcpy(bstr, &bytes, 4);
    memcpy(bstr + 4, wide.c_str(), bytes + 2);
    memset(aKeyValues, 0, 8);
    *(unsigned short *)aKeyValues = 8; // VT_BSTR
    *(char **)((char *)aKeyValues + 8) = bstr + 4;
    return 1;
}
void CadSysFirstEdit(int aHD) { engines[aHD].saved = engines[aHD].vars; }
void CadSysCancelEdit(int aHD) { engines[aHD].vars = engines[aHD].saved; }
void CadSysEndEdit(int aHD) {}
void CadSysSetValueChangedReCall(int aHD, ReCall aReCall) { engines[aHD].reCall = aReCall; }
}
