// Stand-in for the native imaging-parameter library that ImagePPNative and ImagePPNative_Win
// bind. It reads the shipped level files under <ShippedRoot>/ImagePP/, ShippedRoot being taken
// from the Settings.pp beside this library, with the precedence of ResourceMsgImp, and serves
// the typed reads that those classes call.
#include <dlfcn.h>
#include <cctype>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <locale>
#include <map>
#include <sstream>
#include <string>
#include <vector>

namespace {

typedef std::map<std::string, std::string> Section;
typedef std::map<std::string, Section> Sections;

const char* const Blanks = " \t";

/// One parameter reader: the merged parameters of the loaded levels.
struct ImagePPMsg {
    Sections cache;
};

std::string Trim(const std::string& text, const char* chars = Blanks) {
    size_t start = text.find_first_not_of(chars);
    if (start == std::string::npos)
        return std::string();
    return text.substr(start, text.find_last_not_of(chars) - start + 1);
}

std::string TrimEnd(const std::string& text, const char* chars) {
    size_t end = text.find_last_not_of(chars);
    return end == std::string::npos ? std::string() : text.substr(0, end + 1);
}

/// Reads a .pp file as ImagePPLoader does: '#' comments, "<Section>" headers and "name <value>"
/// lines, parameters before any header in GlobalParameters; a repeated section replaces the
/// earlier one and a repeated name the earlier value.
bool ReadFile(const std::string& path, Sections& sections) {
    std::ifstream file(path.c_str());
    if (!file)
        return false;
    Section* current = 0;
    std::string line;
    while (std::getline(file, line)) {
        line = Trim(TrimEnd(line, "\r"));
        if (line.empty() || line[0] == '#')
            continue;
        size_t comment = line.find('#');
        if (comment != std::string::npos)
            line = TrimEnd(line.substr(0, comment), Blanks);

        if (line[0] == '<') {
            current = &sections[Trim(Trim(line, "<>"))];
            current->clear();
            continue;
        }
        if (current == 0) {
            current = &sections["GlobalParameters"];
            current->clear();
        }
        std::vector<std::string> parts;
        for (size_t pos = 0; pos < line.size();) {
            size_t next = line.find('<', pos);
            if (next == std::string::npos)
                next = line.size();
            if (next > pos)
                parts.push_back(line.substr(pos, next - pos));
            pos = next + 1;
        }
        if (parts.size() >= 2)
            (*current)[Trim(parts[0])] = Trim(TrimEnd(parts[1], ">"));
    }
    return true;
}

/// The folder of this library, where the program's Settings.pp lies.
std::string LibraryFolder() {
    Dl_info info;
    if (dladdr(reinterpret_cast<void*>(&LibraryFolder), &info) != 0 && info.dli_fname != 0) {
        std::string path = info.dli_fname;
        size_t slash = path.rfind('/');
        if (slash != std::string::npos)
            return path.substr(0, slash);
    }
    return ".";
}

std::string ShippedRoot() {
    Sections settings;
    ReadFile(LibraryFolder() + "/Settings.pp", settings);
    return settings["Path"]["ShippedRoot"];
}

bool Find(void* pThis, const char* section, const char* tag, std::string& output) {
    if (pThis == 0 || section == 0 || tag == 0)
        return false;
    Sections& cache = static_cast<ImagePPMsg*>(pThis)->cache;
    Sections::const_iterator found = cache.find(Trim(section));
    if (found == cache.end())
        return false;
    Section::const_iterator value = found->second.find(Trim(tag));
    if (value == found->second.end())
        return false;
    output = value->second;
    return true;
}

std::vector<std::string> Split(const std::string& text) {
    std::vector<std::string> items;
    for (size_t pos = text.find_first_not_of(Blanks); pos != std::string::npos;
         pos = text.find_first_not_of(Blanks, pos)) {
        size_t end = text.find_first_of(Blanks, pos);
        if (end == std::string::npos)
            end = text.size();
        items.push_back(text.substr(pos, end - pos));
        pos = end;
    }
    return items;
}

/// A number in the invariant form; the whole text must parse.
template <typename T>
bool ParseNumber(const std::string& text, T& output) {
    std::istringstream stream(text);
    stream.imbue(std::locale::classic());
    T value;
    if (!(stream >> value))
        return false;
    stream >> std::ws;
    if (!stream.eof())
        return false;
    output = value;
    return true;
}

/// 0 and 1, or true and false in any case; a C# bool crosses as a 4-byte int.
bool ParseBool(const std::string& text, int& output) {
    std::string lower = text;
    for (size_t i = 0; i < lower.size(); i++)
        lower[i] = static_cast<char>(std::tolower(static_cast<unsigned char>(lower[i])));
    if (lower == "1" || lower == "true")
        output = 1;
    else if (lower == "0" || lower == "false")
        output = 0;
    else
        return false;
    return true;
}

template <typename T>
int GetScalar(void* pThis, const char* section, const char* tag, T def, T* output,
              bool (*parse)(const std::string&, T&)) {
    std::string text;
    T value;
    bool found = Find(pThis, section, tag, text) && parse(text, value);
    *output = found ? value : def;
    return found;
}

template <typename T>
T GetInArray(void* pThis, const char* section, const char* tag, int pos, T def,
             bool (*parse)(const std::string&, T&)) {
    std::string text;
    T value;
    if (!Find(pThis, section, tag, text))
        return def;
    std::vector<std::string> items = Split(text);
    if (pos < 0 || pos >= static_cast<int>(items.size()) || !parse(items[pos], value))
        return def;
    return value;
}

template <typename T>
int GetColl(void* pThis, const char* section, const char* tag, T** output, int* count,
            bool (*parse)(const std::string&, T&)) {
    *output = 0;
    *count = 0;
    std::string text;
    if (!Find(pThis, section, tag, text))
        return 0;
    std::vector<std::string> items = Split(text);
    T* values = static_cast<T*>(std::malloc(sizeof(T) * (items.size() + 1)));
    for (size_t i = 0; i < items.size(); i++) {
        if (!parse(items[i], values[i])) {
            std::free(values);
            return 0;
        }
    }
    *output = values;
    *count = static_cast<int>(items.size());
    return 1;
}

char* Copy(const std::string& text) {
    char* copy = static_cast<char*>(std::malloc(text.size() + 1));
    std::memcpy(copy, text.c_str(), text.size() + 1);
    return copy;
}

bool IsEmpty(const char* name) {
    return name == 0 || *name == '\0';
}

}  // namespace

extern "C" {

void* IMGPP_Create() {
    return new ImagePPMsg();
}

void IMGPP_Delete(void* pThis) {
    delete static_cast<ImagePPMsg*>(pThis);
}

/// Loads the levels from lowest to highest, each over the ones before: base, probe family, probe,
/// probe application, clinical base, clinical application; a level whose name is empty is
/// skipped. True when the base file was read.
int IMGPP_Initial(void* pThis, const char* family, const char* probe, const char* app) {
    std::string root = ShippedRoot() + "/ImagePP/";
    std::vector<std::string> files;
    files.push_back(root + "ImgResBase.pp");
    if (!IsEmpty(family)) {
        std::string folder = root + family + "/";
        files.push_back(folder + "ImgResGrp.pp");
        if (!IsEmpty(probe)) {
            folder += std::string(probe) + "/";
            files.push_back(folder + "ImgResXdr.pp");
            if (!IsEmpty(app))
                files.push_back(folder + app + "/ImgResCln.pp");
        }
    }
    files.push_back(root + "Clns/ImgResClnBase.pp");
    if (!IsEmpty(app))
        files.push_back(root + "Clns/" + app + "/ImgResCln.pp");

    Sections& cache = static_cast<ImagePPMsg*>(pThis)->cache;
    cache.clear();
    bool baseRead = false;
    for (size_t i = 0; i < files.size(); i++) {
        Sections level;
        bool read = ReadFile(files[i], level);
        if (i == 0)
            baseRead = read;
        for (Sections::const_iterator section = level.begin(); section != level.end(); ++section)
            for (Section::const_iterator value = section->second.begin(); value != section->second.end(); ++value)
                cache[section->first][value->first] = value->second;
    }
    return baseRead;
}

int IMGPP_GetDoubleParam(void* pThis, const char* section, const char* tag, double def, double* output) {
    return GetScalar(pThis, section, tag, def, output, ParseNumber<double>);
}

int IMGPP_GetIntParam(void* pThis, const char* section, const char* tag, int def, int* output) {
    return GetScalar(pThis, section, tag, def, output, ParseNumber<int>);
}

int IMGPP_GetBoolParam(void* pThis, const char* section, const char* tag, int def, int* output) {
    return GetScalar(pThis, section, tag, def, output, ParseBool);
}

/// On success output holds a malloc'd copy of the value, released through IMGPP_Free.
int IMGPP_GetStrParam(void* pThis, const char* section, const char* tag, const char* def, char** output) {
    std::string text;
    if (!Find(pThis, section, tag, text))
        return 0;
    *output = Copy(text);
    return 1;
}

int IMGPP_GetIntParamInArray(void* pThis, const char* section, const char* tag, int pos, int def) {
    return GetInArray(pThis, section, tag, pos, def, ParseNumber<int>);
}

double IMGPP_GetDoubleParamInArray(void* pThis, const char* section, const char* tag, int pos, double def) {
    return GetInArray(pThis, section, tag, pos, def, ParseNumber<double>);
}

int IMGPP_GetBoolParamInArray(void* pThis, const char* section, const char* tag, int pos, int def) {
    return GetInArray(pThis, section, tag, pos, def, ParseBool);
}

int IMGPP_GetIntColl(void* pThis, const char* section, const char* tag, int** output, int* count) {
    return GetColl(pThis, section, tag, output, count, ParseNumber<int>);
}

int IMGPP_GetDoubleColl(void* pThis, const char* section, const char* tag, double** output, int* count) {
    return GetColl(pThis, section, tag, output, count, ParseNumber<double>);
}

/// The elements joined with '#', malloc'd, and their count.
int IMGPP_GetStrColl(void* pThis, const char* section, const char* tag, char** output, int* count) {
    *output = 0;
    *count = 0;
    std::string text;
    if (!Find(pThis, section, tag, text))
        return 0;
    std::vector<std::string> items = Split(text);
    std::string joined;
    for (size_t i = 0; i < items.size(); i++)
        joined += (i == 0 ? "" : "#") + items[i];
    *output = Copy(joined);
    *count = static_cast<int>(items.size());
    return 1;
}

int IMGPP_Free(void* ptr) {
    std::free(ptr);
    return 1;
}

}  // extern "C"
