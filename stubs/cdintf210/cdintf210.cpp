// Stand-in for the native PDF printer driver library cdintf210.dll, which can't be had here:
// a virtual printer kept in memory for the process. Functions and types as CDIntfCS.cs marshals
// them: strings as UTF-8, a StringBuilder as a buffer of the given length, bool as a 4-byte int.
#include <cstring>
#include <map>
#include <string>
#include <strings.h>

typedef int BOOL;
struct NoCase {
	bool operator()(const std::string &a, const std::string &b) const { return strcasecmp(a.c_str(), b.c_str()) < 0; }
};
struct Printer {
	std::string name, prevDefault;
	bool saved = false;
	std::map<std::string, std::string, NoCase> str;
	std::map<std::string, int, NoCase> num;
	int image = 0, language = 0;
};

static std::string lastError, defaultPrinter;
static std::map<std::string, Printer> printers;
static std::map<intptr_t, Printer *> handles;
static intptr_t nextHandle = 1;

static int fail(const std::string &msg) { lastError = msg; return -1; }
static void put(char *buf, int len, const std::string &s)
{
	if (len <= 0) return;
	size_t n = std::min(s.size(), (size_t) len - 1);
	memcpy(buf, s.data(), n);
	buf[n] = 0;
}
static Printer *printer(void *h)
{
	auto it = handles.find((intptr_t) h);
	if (it != handles.end()) return it->second;
	fail("invalid printer handle");
	return nullptr;
}

extern "C" {
void *DriverInit(const char *name)
{
	if (!name || !*name) { fail("no printer name given"); return nullptr; }
	Printer &p = printers[name];
	p.name = name;
	handles[nextHandle] = &p;
	return (void *) nextHandle++;
}
void *PDFDriverInit(const char *name) { return DriverInit(name); }
void DriverEnd(void *h) { handles.erase((intptr_t) h); }

int SetPrinterParamStr(void *h, const char *param, const char *value)
{
	Printer *p = printer(h);
	if (p) p->str[param] = value ? value : "";
	return p != nullptr;
}
int GetPrinterParamStr(void *h, const char *param, char *value, int len)
{
	Printer *p = printer(h);
	if (p) put(value, len, p->str[param]);
	return p != nullptr;
}
int SetPrinterParamInt(void *h, const char *param, int value)
{
	Printer *p = printer(h);
	if (p) p->num[param] = value;
	return p != nullptr;
}
int GetPrinterParamInt(void *h, const char *param)
{
	Printer *p = printer(h);
	return p ? p->num[param] : 0;
}
int GetImageOptions(void *h) { Printer *p = printer(h); return p ? p->image : 0; }
void SetImageOptions(void *h, int v) { if (Printer *p = printer(h)) p->image = v; }
int GetPrinterLanguage(void *h) { Printer *p = printer(h); return p ? p->language : 0; }
void SetPrinterLanguage(void *h, int v) { if (Printer *p = printer(h)) p->language = v; }

int SetDefaultPrinter(void *h)
{
	Printer *p = printer(h);
	if (!p) return 0;
	p->prevDefault = defaultPrinter;
	p->saved = true;
	defaultPrinter = p->name;
	return 1;
}
int RestoreDefaultPrinter(void *h)
{
	Printer *p = printer(h);
	if (!p) return 0;
	if (!p->saved) return fail("no default printer to restore"), 0;
	defaultPrinter = p->prevDefault;
	p->saved = false;
	return 1;
}
int EnablePrinter(void *, const char *, const char *)
{
	return fail("EnablePrinter: the licence is refused; this stand-in enables no printer"), 0;
}
void GetLastErrorMsg(char *msg, int max) { put(msg, max, lastError); }
}
