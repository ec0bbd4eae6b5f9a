// Stand-in for the native PDF printer driver library cdintf210.dll, which can't be had here:
// a virtual printer kept in memory for the process. Functions and types as CDIntfCS.cs marshals
// them: strings as UTF-8, a StringBuilder as a buffer of the given length, bool as a 4-byte int.
// Documents are read and written with libqpdf. It also stands in for the user32.dll calls of
// EventMonitor (reached as libuser32.so), and hands driver events to the window's WndProc through
// Mono's embedding API, whose symbols come from the running mono executable. Exports read the
// document with poppler-cpp and write JPEG files with libjpeg.
#include <cstdio>
#include <jpeglib.h>
#include <poppler-document.h>
#include <poppler-page-renderer.h>
#include <poppler-page.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/object.h>
#include <qpdf/QPDF.hh>
#include <qpdf/QPDFPageDocumentHelper.hh>
#include <qpdf/QPDFWriter.hh>
#include <algorithm>
#include <cstring>
#include <filesystem>
#include <fstream>
#include <functional>
#include <memory>
#include <sstream>
#include <vector>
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
	std::string window;
};
struct Bookmark {
	int parent;
	std::string title;
	size_t page;
};
struct Job {
	int id;
	QPDF pdf;
	std::vector<Bookmark> bookmarks;
};

struct Doc {
	QPDF pdf;
	int encryption = 0, permissions = 0, optimize = 0;
	std::string owner, user;
	bool linearize = false;
};

static std::string lastError, defaultPrinter;
static std::map<std::string, Printer> printers;
static std::map<intptr_t, Printer *> handles;
static std::map<intptr_t, Doc *> docs;
static intptr_t nextHandle = 1;
static std::map<std::string, unsigned> messages;
static std::map<std::string, void *> windows;
static Job *running;
static int jobCount;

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
static Doc *doc(void *h)
{
	auto it = docs.find((intptr_t) h);
	if (it != docs.end()) return it->second;
	fail("no open document");
	return nullptr;
}
static std::vector<QPDFObjectHandle> pages(Doc *d) { return d->pdf.getAllPages(); }
static bool bit(int permissions, int b) { return (permissions & b) != 0; }

extern "C" unsigned RegisterWindowMessage(const char *name)
{
	auto it = messages.find(name);
	if (it != messages.end()) return it->second;
	unsigned id = 0xC000 + messages.size();
	return messages[name] = id;
}

/// Calls the WndProc of the window that the printer sends to, as SendMessage would.
static void send(Printer &p, int event, Job &job)
{
	auto w = windows.find(p.window);
	if (!(p.num["Options"] & 0x20) || w == windows.end()) return;
	MonoImage *forms = mono_image_loaded("System.Windows.Forms");
	MonoClass *native = mono_class_from_name(forms, "System.Windows.Forms", "NativeWindow");
	void *hwnd = w->second, *hdc = &job;
	void *find[] = {&hwnd};
	MonoObject *exception = nullptr, *window = mono_runtime_invoke(mono_class_get_method_from_name(native, "FromHandle", 1), nullptr, find, &exception);
	if (!window) return;
	int msg = RegisterWindowMessage("PDF Driver Event");
	intptr_t wparam = event | (job.id << 16);
	void *create[] = {&hwnd, &msg, &wparam, &hdc};
	MonoClass *message = mono_class_from_name(forms, "System.Windows.Forms", "Message");
	MonoObject *m = mono_runtime_invoke(mono_class_get_method_from_name(message, "Create", 4), nullptr, create, &exception);
	void *args[] = {mono_object_unbox(m)};
	mono_runtime_invoke(mono_object_get_virtual_method(window, mono_class_get_method_from_name(native, "WndProc", 1)), window, args, &exception);
}

/// Writes the job's bookmarks as the outline of its file, all entries open.
static void outline(Job &job)
{
	if (job.bookmarks.empty()) return;
	auto pages = job.pdf.getAllPages();
	std::vector<QPDFObjectHandle> items{job.pdf.makeIndirectObject(QPDFObjectHandle::parse("<< /Type /Outlines >>"))};
	std::vector<int> counts(job.bookmarks.size() + 1);
	for (auto &b : job.bookmarks) {
		auto item = job.pdf.makeIndirectObject(QPDFObjectHandle::newDictionary());
		item.replaceKey("/Title", QPDFObjectHandle::newUnicodeString(b.title));
		item.replaceKey("/Dest", QPDFObjectHandle::parse("[null /Fit]"));
		item.getKey("/Dest").setArrayItem(0, pages[b.page]);
		auto parent = items[b.parent];
		item.replaceKey("/Parent", parent);
		if (parent.hasKey("/Last")) {
			parent.getKey("/Last").replaceKey("/Next", item);
			item.replaceKey("/Prev", parent.getKey("/Last"));
		} else
			parent.replaceKey("/First", item);
		parent.replaceKey("/Last", item);
		items.push_back(item);
		for (int up = b.parent; up >= 0; up = up ? job.bookmarks[up - 1].parent : -1)
			items[up].replaceKey("/Count", QPDFObjectHandle::newInteger(++counts[up]));
	}
	job.pdf.getRoot().replaceKey("/Outlines", items[0]);
}

typedef std::vector<std::unique_ptr<poppler::page>> Pages;

/// Runs an export on the open document as poppler reads it from qpdf's output in memory.
static int exportDoc(void *h, const std::function<void(Pages &)> &write)
{
	Doc *d = doc(h);
	if (!d) return -1;
	try {
		QPDFWriter w(d->pdf);
		w.setOutputMemory();
		w.setPreserveEncryption(false);
		w.write();
		auto data = w.getBufferSharedPointer();
		std::unique_ptr<poppler::document> pdf(poppler::document::load_from_raw_data((const char *) data->getBuffer(), data->getSize()));
		if (!pdf) return fail("poppler can't read the document");
		Pages pages;
		for (int i = 0; i < pdf->pages(); i++) pages.emplace_back(pdf->create_page(i));
		write(pages);
	} catch (std::exception &e) {
		return fail(e.what());
	}
	return 0;
}
static void save(const std::string &name, const std::string &content)
{
	std::ofstream out(name, std::ios::binary);
	if (!out.write(content.data(), content.size())) throw std::runtime_error("can't write " + name);
}
/// out.html gives out1.html, out2.html, ... for the pages.
static std::string numbered(const std::string &name, size_t page)
{
	size_t dot = name.rfind('.');
	if (dot == std::string::npos || name.find('/', dot) != std::string::npos) dot = name.size();
	return name.substr(0, dot) + std::to_string(page) + name.substr(dot);
}
static std::string utf8(const poppler::ustring &s)
{
	auto bytes = s.to_utf8();
	return std::string(bytes.begin(), bytes.end());
}
/// The page's text in physical layout, a line each.
static std::vector<std::string> lines(poppler::page &page)
{
	std::string text = utf8(page.text(poppler::rectf(), poppler::page::physical_layout));
	text.erase(std::remove(text.begin(), text.end(), '\f'), text.end());
	std::istringstream in(text);
	std::vector<std::string> result;
	for (std::string line; std::getline(in, line, '\n');) result.push_back(line);
	return result;
}
/// The columns of a line, split at gaps of two or more spaces.
static std::vector<std::string> columns(const std::string &line)
{
	std::vector<std::string> result;
	for (size_t start = line.find_first_not_of(' '), gap; start != std::string::npos; start = line.find_first_not_of(' ', gap)) {
		gap = line.find("  ", start);
		result.push_back(line.substr(start, gap - start));
	}
	return result;
}
static std::string xml(const std::string &s)
{
	std::string out;
	for (char c : s) out += c == '&' ? "&amp;" : c == '<' ? "&lt;" : c == '>' ? "&gt;" : c == '"' ? "&quot;" : std::string(1, c);
	return out;
}
static std::string rtf(const std::string &s)
{
	std::string out;
	for (size_t i = 0; i < s.size();) {
		unsigned c = (unsigned char) s[i++];
		if (c >= 0x80) {
			int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : 1;
			for (c &= 0x3F >> more; more-- && i < s.size();) c = c << 6 | (s[i++] & 0x3F);
			out += c > 0xFFFF ? "?" : "\\u" + std::to_string((short) c) + "?";
		} else
			out += c == '\t' ? "\\tab " : strchr("\\{}", c) ? std::string{'\\', (char) c} : std::string(1, (char) c);
	}
	return out;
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

/// Returns the document's page count.
int DocOpen(void **ph, const char *file, const char *password)
{
	Doc *d = new Doc;
	int count;
	try {
		d->pdf.setSuppressWarnings(true);
		d->pdf.processFile(file ? file : "", password ? password : "");
		// Stream data is copied at once, so that a source closed after Append or Merge isn't read again.
		d->pdf.setImmediateCopyFrom(true);
		count = pages(d).size();
	} catch (std::exception &e) {
		delete d;
		return fail(e.what());
	}
	docs[nextHandle] = d;
	*ph = (void *) nextHandle++;
	return count;
}
int DocClose(void *h)
{
	Doc *d = doc(h);
	if (!d) return -1;
	docs.erase((intptr_t) h);
	delete d;
	return 0;
}
int DocSave(void *h, const char *file)
{
	Doc *d = doc(h);
	if (!d) return -1;
	try {
		QPDFWriter w(d->pdf, file);
		int p = d->permissions;
		if (d->encryption == 2)
			w.setR2EncryptionParametersInsecure(d->user.c_str(), d->owner.c_str(), bit(p, 4), bit(p, 8), bit(p, 16), bit(p, 32));
		else if (d->encryption == 3)
			w.setR3EncryptionParametersInsecure(d->user.c_str(), d->owner.c_str(), bit(p, 512), bit(p, 16), bit(p, 1024),
				bit(p, 32), bit(p, 256), bit(p, 8), !bit(p, 4) ? qpdf_r3p_none : bit(p, 2048) ? qpdf_r3p_full : qpdf_r3p_low);
		w.setLinearization(d->linearize);
		if (d->optimize > 0) w.setObjectStreamMode(qpdf_o_generate);
		w.write();
	} catch (std::exception &e) {
		return fail(e.what());
	}
	return 0;
}
int DocAppend(void *h, void *src)
{
	Doc *d = doc(h), *s = doc(src);
	if (!d || !s) return -1;
	QPDFPageDocumentHelper helper(d->pdf);
	for (auto &page : pages(s)) helper.addPage(page, false);
	return 0;
}
int DocMerge(void *h, void *src, BOOL repeat, BOOL above)
{
	Doc *d = doc(h), *s = doc(src);
	if (!d || !s) return -1;
	auto from = pages(s), to = pages(d);
	if (from.empty()) return fail("the source document has no pages");
	d->pdf.pushInheritedAttributesToPage();
	for (size_t i = 0; i < to.size() && (repeat || i < from.size()); i++) {
		QPDFPageObjectHelper page(to[i]);
		auto form = d->pdf.copyForeignObject(QPDFPageObjectHelper(from[i % from.size()]).getFormXObjectForPage());
		auto resources = page.getAttribute("/Resources", true);
		if (!resources.isDictionary()) to[i].replaceKey("/Resources", resources = QPDFObjectHandle::newDictionary());
		if (!resources.hasKey("/XObject")) resources.replaceKey("/XObject", QPDFObjectHandle::newDictionary());
		int suffix = 0;
		std::string name = resources.getUniqueResourceName("/Fx", suffix);
		resources.getKey("/XObject").replaceKey(name, form);
		std::string placed = page.placeFormXObject(form, name, page.getTrimBox().getArrayAsRectangle());
		if (above) page.addPageContents(QPDFObjectHandle::newStream(&d->pdf, "q\n"), true);
		page.addPageContents(QPDFObjectHandle::newStream(&d->pdf, above ? "\nQ\n" + placed : placed), !above);
	}
	return 0;
}
static int encrypt(void *h, int revision, const char *owner, const char *user, int permissions)
{
	Doc *d = doc(h);
	if (!d) return -1;
	d->encryption = revision;
	d->owner = owner ? owner : "";
	d->user = user ? user : "";
	d->permissions = permissions;
	return 0;
}
int DocEncrypt(void *h, const char *owner, const char *user, int permissions) { return encrypt(h, 2, owner, user, permissions); }
int DocEncrypt128(void *h, const char *owner, const char *user, int permissions) { return encrypt(h, 3, owner, user, permissions); }
int DocLinearize(void *h)
{
	Doc *d = doc(h);
	if (d) d->linearize = true;
	return d ? 0 : -1;
}
int DocOptimize(void *h, int level)
{
	Doc *d = doc(h);
	if (d) d->optimize = level;
	return d ? 0 : -1;
}
BOOL SetLicenseKey(const char *, const char *)
{
	return fail("SetLicenseKey: the licence is refused"), 0;
}
int DocPrint(void *h, const char *printerName, int start, int end, int copies)
{
	Doc *d = doc(h);
	if (!d) return -1;
	auto it = printers.find(printerName ? printerName : "");
	if (it == printers.end()) return fail(std::string("unknown printer: ") + (printerName ? printerName : ""));
	auto from = pages(d);
	if (start < 1 || end < start || end > (int) from.size()) return fail("the page range is outside the document");
	Printer &p = it->second;
	Job job;
	job.id = ++jobCount;
	running = &job;
	int result = 0;
	try {
		job.pdf.emptyPDF();
		QPDFPageDocumentHelper helper(job.pdf);
		send(p, 5, job);
		send(p, 13, job);
		for (int copy = 0; copy < copies; copy++)
			for (int i = start - 1; i < end; i++) {
				// Later copies repeat the pages that the first copy added.
				helper.addPage(copy ? QPDFPageObjectHelper(job.pdf.getAllPages()[i - start + 1]).shallowCopyPage() : QPDFPageObjectHelper(from[i]), false);
				send(p, 6, job);
				send(p, 7, job);
			}
		send(p, 8, job);
		outline(job);
		QPDFWriter(job.pdf, (std::filesystem::path(p.str["File Location"]) / p.str["File Name"]).c_str()).write();
		send(p, 12, job);
	} catch (std::exception &e) {
		result = fail(e.what());
	}
	running = nullptr;
	return result;
}
int SetBookmark(void *hDC, int parent, const char *title)
{
	if (!running || hDC != running) return fail("SetBookmark: no print job with this hDC");
	auto &marks = running->bookmarks;
	if (parent < 0 || parent > (int) marks.size()) return fail("SetBookmark: no such parent bookmark");
	marks.push_back({parent, title ? title : "", running->pdf.getAllPages().size() - 1});
	return marks.size();
}
int SendMessagesTo(void *h, const char *windowClass)
{
	Printer *p = printer(h);
	if (p) p->window = windowClass ? windowClass : "";
	return p != nullptr;
}
int GetClassName(void *hwnd, char *name, int len)
{
	std::string s = "PDFEventWindow" + std::to_string((intptr_t) hwnd);
	windows[s] = hwnd;
	put(name, len, s);
	return s.size();
}
int DocConvertToRTF(void *h, const char *file, unsigned options, BOOL useTabs)
{
	return exportDoc(h, [&](Pages &pages) {
		bool isRtf = options != 3;
		std::string out = isRtf ? "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fmodern Courier New;}}\n" : "";
		for (size_t i = 0; i < pages.size(); i++) {
			if (i) out += isRtf ? "\\page\n" : "\f";
			for (auto &line : lines(*pages[i])) {
				std::string text = line;
				if (useTabs) {
					text.clear();
					for (auto &column : columns(line)) text += (text.empty() ? "" : "\t") + column;
				}
				out += isRtf ? rtf(text) + "\\par\n" : text + "\n";
			}
		}
		save(file, isRtf ? out + "}\n" : out);
	});
}
int DocConvertToHTML(void *h, const char *file, unsigned options)
{
	return exportDoc(h, [&](Pages &pages) {
		std::string head = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n", out = head;
		for (size_t i = 0; i < pages.size(); i++) {
			if (options == 1) {
				auto box = pages[i]->page_rect();
				out += "<div style=\"position:relative;width:" + std::to_string(box.width()) + "pt;height:" + std::to_string(box.height()) + "pt\">\n";
				for (auto &t : pages[i]->text_list())
					out += "<span style=\"position:absolute;left:" + std::to_string(t.bbox().x()) + "pt;top:" + std::to_string(t.bbox().y()) + "pt\">" + xml(utf8(t.text())) + "</span>\n";
				out += "</div>\n";
			} else {
				out += "<pre>\n";
				for (auto &line : lines(*pages[i])) out += xml(line) + "\n";
				out += "</pre>\n";
			}
			if (options == 3) save(numbered(file, i + 1), out + "</body></html>\n"), out = head;
		}
		if (options != 3) save(file, out + "</body></html>\n");
	});
}
int DocConvertToJPEG(void *h, const char *file, unsigned resolution, unsigned level)
{
	return exportDoc(h, [&](Pages &pages) {
		poppler::page_renderer renderer;
		renderer.set_image_format(poppler::image::format_rgb24);
		for (size_t i = 0; i < pages.size(); i++) {
			poppler::image image = renderer.render_page(pages[i].get(), resolution, resolution);
			std::string name = pages.size() == 1 ? file : numbered(file, i + 1);
			FILE *out = image.is_valid() ? fopen(name.c_str(), "wb") : nullptr;
			if (!out) throw std::runtime_error("can't render or write " + name);
			jpeg_compress_struct c;
			jpeg_error_mgr errors;
			c.err = jpeg_std_error(&errors);
			jpeg_create_compress(&c);
			jpeg_stdio_dest(&c, out);
			c.image_width = image.width();
			c.image_height = image.height();
			c.input_components = 3;
			c.in_color_space = JCS_RGB;
			jpeg_set_defaults(&c);
			jpeg_set_quality(&c, level * 10, TRUE);
			jpeg_start_compress(&c, TRUE);
			for (JSAMPROW row; c.next_scanline < c.image_height; jpeg_write_scanlines(&c, &row, 1))
				row = (JSAMPROW) image.const_data() + c.next_scanline * image.bytes_per_row();
			jpeg_finish_compress(&c);
			jpeg_destroy_compress(&c);
			fclose(out);
		}
	});
}
int DocConvertToEXCEL(void *h, const char *file, unsigned options)
{
	return exportDoc(h, [&](Pages &pages) {
		std::string out = "<?xml version=\"1.0\"?>\n<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" "
			"xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n";
		for (size_t i = 0; i < pages.size(); i++) {
			if (i == 0 || options == 1)
				out += std::string(i ? "</Table></Worksheet>\n" : "") + "<Worksheet ss:Name=\"Sheet" + std::to_string(i + 1) + "\"><Table>\n";
			for (auto &line : lines(*pages[i])) {
				out += "<Row>";
				for (auto &cell : columns(line)) out += "<Cell><Data ss:Type=\"String\">" + xml(cell) + "</Data></Cell>";
				out += "</Row>\n";
			}
		}
		save(file, out + "</Table></Worksheet>\n</Workbook>\n");
	});
}
void GetLastErrorMsg(char *msg, int max) { put(msg, max, lastError); }
}
