/*
 * Prints a three-page test PDF to PDF printers created per test and reads the output file, which
 * Printer places in the temp folder under the printer's name. The driver's handlers fire only
 * while CaptureEvents(true) is on, so capture must be enabled before PDFDocumentControl.Print.
 */
using System.Collections.Generic;
using System.IO;
using CDIntf;
using Xunit;

public class PrintTests
{
	static CDIntfControl Printer(string name)
	{
		var driver = new CDIntfControl();
		Assert.True(driver.PDFDriverInit(name));
		driver.DefaultDirectory = Path.GetTempPath();
		driver.DefaultFileName = name + ".pdf";
		return driver;
	}

	static PDFDocumentControl Document()
	{
		var doc = new PDFDocumentControl();
		doc.Open(Pdf.Make("print.pdf", 700, "Page1", "Page2", "Page3"), "");
		return doc;
	}

	[Fact]
	public void PrintsThePageRangeWithCopies()
	{
		using (var driver = Printer("Range Printer"))
		{
			var doc = Document();
			Assert.True(doc.Print("Range Printer", 2, 3, 2));
			// Pages 2 to 3 with 2 copies gives the range twice, collated. Path.GetTempPath ends in
			// a separator, so plain concatenation forms the file path.
			Assert.Equal("Page2\n\fPage3\n\fPage2\n\fPage3\n\f", Pdf.Run("pdftotext", "-raw \"" + driver.DefaultDirectory + "Range Printer.pdf\" -"));
			// Page 4 lies past the three-page document, so Print fails with a range error.
			Assert.False(doc.Print("Range Printer", 3, 4, 1));
			Assert.Contains("range", driver.GetLastErrorMsg());
		}
	}

	[Fact]
	public void PrintToAnUnknownPrinterFails()
	{
		Assert.False(Document().Print("No Such Printer", 1, 1, 1));
		Assert.Contains("No Such Printer", new CDIntfControl().GetLastErrorMsg());
	}

	[Fact]
	public void CapturedEventsComeInOrderWithTheirJobId()
	{
		var events = new List<string>();
		using (var driver = Printer("Event Printer"))
		{
			driver.FileNameOptions = 1;
			driver.StartDocPre += () => events.Add("StartDocPre");
			driver.StartDocPost += (job, hDC) => events.Add("StartDocPost " + job);
			driver.StartPage += (job, hDC) => events.Add("StartPage " + job);
			driver.EndPage += (job, hDC) => events.Add("EndPage " + job);
			driver.EndDocPre += (job, hDC) => events.Add("EndDocPre " + job);
			driver.EndDocPost += (job, hDC) => events.Add("EndDocPost " + job);
			var doc = Document();
			Assert.True(doc.Print("Event Printer", 1, 1, 1));
			// The first print ran before capture was on and added no events.
			Assert.True(driver.CaptureEvents(true));
			// Capture sets 0x20 in FileNameOptions, so 1 becomes 0x21. Turning capture off clears
			// it back to 1, and the last print adds nothing.
			Assert.Equal(0x21, driver.FileNameOptions);
			doc.Print("Event Printer", 1, 2, 1);
			doc.Print("Event Printer", 1, 1, 1);
			Assert.True(driver.CaptureEvents(false));
			Assert.Equal(1, driver.FileNameOptions);
			doc.Print("Event Printer", 1, 1, 1);
		}
		// events[1] is the first StartDocPost, and the next job's id is one higher. The two-page
		// print gives two StartPage/EndPage pairs and the one-page print gives one.
		int first = int.Parse(events[1].Split(' ')[1]);
		Assert.Equal(string.Format("StartDocPre,StartDocPost {0},StartPage {0},EndPage {0},StartPage {0},EndPage {0},EndDocPre {0},"
			+ "EndDocPost {0},StartDocPre,StartDocPost {1},StartPage {1},EndPage {1},EndDocPre {1},EndDocPost {1}", first, first + 1).Split(','), events);
	}

	[Fact]
	public void BookmarksLandInThePrintedFilesOutline()
	{
		using (var driver = Printer("Bookmark Printer"))
		{
			int page = 0, chapter = 0;
			driver.StartPage += (job, hDC) =>
			{
				page++;
				// Page 2 keeps the previous chapter id, so Section 2 nests under Chapter 1. Parent
				// 0 makes a top-level entry, and each new id is larger than its parent's.
				if (page != 2) chapter = driver.SetBookmark(hDC, 0, "Chapter " + page);
				Assert.True(driver.SetBookmark(hDC, chapter, "Section " + page) > chapter);
			};
			driver.CaptureEvents(true);
			Assert.True(Document().Print("Bookmark Printer", 1, 3, 1));
			// Outside a print job, SetBookmark returns a negative value.
			Assert.True(driver.SetBookmark(new System.IntPtr(1), 0, "Outside") < 0);
		}
		string xml = Pdf.Run("pdftohtml", "-xml -i -stdout \"" + Path.GetTempPath() + "Bookmark Printer.pdf\"");
		Assert.Contains("<outline>\n<item page=\"1\">Chapter 1</item>\n<outline>\n<item page=\"1\">Section 1</item>\n"
			+ "<item page=\"2\">Section 2</item>\n</outline>\n<item page=\"3\">Chapter 3</item>\n<outline>\n"
			+ "<item page=\"3\">Section 3</item>\n</outline>\n</outline>", xml);
	}
}
