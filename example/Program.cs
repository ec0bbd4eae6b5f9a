using System;
using System.IO;
using CDIntf;
using CDIntfNet;

/// <summary>
/// Prints a PDF file to the PDF printer, with its output in a folder, writing a line for each
/// print-job event and setting a bookmark at each page.
/// </summary>
class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: Example <file.pdf> <output folder>");
			return 2;
		}
		const string printer = "PDF Printer";
		var doc = new PDFDocumentControl();
		using (var driver = new CDIntfControl())
		{
			// DocOpen gives the page count.
			IntPtr h = IntPtr.Zero;
			int pages = CDintfDll.DocOpen(ref h, args[0], "");
			if (pages < 0 || !driver.PDFDriverInit(printer) || !doc.Open(args[0], ""))
			{
				Console.Error.WriteLine(driver.GetLastErrorMsg());
				return 1;
			}
			CDintfDll.DocClose(h);
			driver.DefaultDirectory = args[1];
			driver.DefaultFileName = Path.GetFileName(args[0]);
			int page = 0;
			driver.StartDocPre += () => Console.WriteLine("StartDocPre");
			driver.StartDocPost += (job, hDC) => Console.WriteLine("StartDocPost, job " + job);
			driver.StartPage += (job, hDC) => Console.WriteLine("StartPage, job " + job + ", bookmark " + driver.SetBookmark(hDC, 0, "Page " + ++page));
			driver.EndPage += (job, hDC) => Console.WriteLine("EndPage, job " + job);
			driver.EndDocPre += (job, hDC) => Console.WriteLine("EndDocPre, job " + job);
			driver.EndDocPost += (job, hDC) => Console.WriteLine("EndDocPost, job " + job);
			driver.CaptureEvents(true);
			bool printed = doc.Print(printer, 1, pages, 1);
			Console.WriteLine(printed ? "Printed to " + Path.Combine(args[1], driver.DefaultFileName) : driver.GetLastErrorMsg());
			doc.Close();
			return printed ? 0 : 1;
		}
	}
}
