/*
 * Opens small menu PDFs through Menu, exports them to text, RTF, HTML, JPEG and SpreadsheetML, and
 * checks the written files. Jpeg reads image size and quality back from the JPEG headers. Exports
 * that write one file per page put the page number before the extension.
 */
using System.IO;
using CDIntf;
using Xunit;

public class ExportTests
{
	static PDFDocumentControl Menu(params string[] pages)
	{
		var doc = new PDFDocumentControl();
		doc.Open(Pdf.Make("menu.pdf", 700, pages), "");
		return doc;
	}

	[Fact]
	public void ExportsToRtfAndText()
	{
		var doc = Menu("Fish {&} Chips      4.50", "Tea      1.20");
		Assert.True(doc.ExportToRTF(Pdf.Temp("menu.txt"), acRtfExportOptions.acRtfExportOptionsText, true));
		// Text export turns the run of spaces into a tab and puts a form feed between pages, but
		// not after the last page.
		Assert.Equal("Fish {&} Chips\t4.50\n\fTea\t1.20\n", File.ReadAllText(Pdf.Temp("menu.txt")));
		Assert.True(doc.ExportToRTF(Pdf.Temp("menu.rtf"), acRtfExportOptions.acRtfExportOptionsAdvancedRTF, false));
		string rtf = File.ReadAllText(Pdf.Temp("menu.rtf"));
		Assert.StartsWith("{\\rtf1", rtf);
		// Advanced RTF escapes the braces, shortens the six spaces to three, and separates pages
		// with \page.
		Assert.EndsWith("\nFish \\{&\\} Chips   4.50\\par\n\\page\nTea   1.20\\par\n}\n", rtf);
	}

	[Fact]
	public void ExportsToHtml()
	{
		var doc = Menu("Fish & Chips", "Tea <hot>");
		Assert.True(doc.ExportToHTML(Pdf.Temp("menu.html"), acHtmlExportOptions.acHtmlExportOptionsSinglePage));
		Assert.Contains("<pre>\nFish &amp; Chips\n</pre>\n<pre>\nTea &lt;hot&gt;\n</pre>", File.ReadAllText(Pdf.Temp("menu.html")));
		Assert.True(doc.ExportToHTML(Pdf.Temp("pages.html"), acHtmlExportOptions.acHtmlExportOptionsMultiplePages));
		Assert.Contains("Fish &amp; Chips", File.ReadAllText(Pdf.Temp("pages1.html")));
		Assert.DoesNotContain("Tea", File.ReadAllText(Pdf.Temp("pages1.html")));
		Assert.Contains("Tea &lt;hot&gt;", File.ReadAllText(Pdf.Temp("pages2.html")));
		Assert.True(doc.ExportToHTML(Pdf.Temp("layers.html"), acHtmlExportOptions.acHtmlExportOptionsLayers));
		// Left 72pt matches the text's x offset. Top comes from baseline 700 on the 792pt-high
		// page and is measured down from the top edge.
		Assert.Contains("<span style=\"position:absolute;left:72.000000pt;top:74.768000pt\">Fish</span>", File.ReadAllText(Pdf.Temp("layers.html")));
	}

	/// <summary>
	/// The JPEG's width, height and first luminance quantizer, which follows its quality.
	/// </summary>
	static int[] Jpeg(string file)
	{
		byte[] b = File.ReadAllBytes(file);
		// Scanning starts after the two-byte start marker. Each step skips a segment's two marker
		// bytes plus its big-endian length, until it reaches the baseline frame header 0xC0.
		int i = 2, quantizer = 0;
		for (; b[i + 1] != 0xC0; i += 2 + (b[i + 2] << 8 | b[i + 3]))
			if (b[i + 1] == 0xDB && quantizer == 0) quantizer = b[i + 5];
		// In the frame header, height sits at i+5 and width at i+7, so the array holds width,
		// height, quantizer.
		return new[] { b[i + 7] << 8 | b[i + 8], b[i + 5] << 8 | b[i + 6], quantizer };
	}

	[Fact]
	public void ExportsToJpegAtTheResolutionAndQuality()
	{
		Assert.True(Menu("Fish").ExportToJPEG(Pdf.Temp("one.jpg"), acJpegExportOptions.acJpegExportOptionsLow));
		// The page is 612×792pt, which is 8.5×11in. Low gives 1275×1650 pixels (150 dpi) and
		// Default gives 2550×3300 (300 dpi), with a smaller quantizer for the higher quality.
		Assert.Equal(new[] { 1275, 1650, 27 }, Jpeg(Pdf.Temp("one.jpg")));
		Assert.True(Menu("Fish", "Tea").ExportToJPEG(Pdf.Temp("page.jpg"), acJpegExportOptions.acJpegExportOptionsDefault));
		Assert.Equal(new[] { 2550, 3300, 10 }, Jpeg(Pdf.Temp("page2.jpg")));
	}

	[Fact]
	public void ExportsToExcel()
	{
		var doc = Menu("Fish & Chips      4.50", "Tea      1.20");
		Assert.True(doc.ExportToEXCEL(Pdf.Temp("one.xml"), acExcelExportOptions.acExcelExportOptionsSingleSheet));
		Assert.Contains("<Table>\n<Row><Cell><Data ss:Type=\"String\">Fish &amp; Chips</Data></Cell><Cell><Data ss:Type=\"String\">4.50</Data></Cell></Row>\n"
			+ "<Row><Cell><Data ss:Type=\"String\">Tea</Data></Cell><Cell><Data ss:Type=\"String\">1.20</Data></Cell></Row>\n</Table>", File.ReadAllText(Pdf.Temp("one.xml")));
		Assert.True(doc.ExportToEXCEL(Pdf.Temp("two.xml"), acExcelExportOptions.acExcelExportOptionsMultipleSheets));
		// Multiple sheets closes the first page's Worksheet and opens one named Sheet2 for the
		// second page.
		Assert.Contains("</Row>\n</Table></Worksheet>\n<Worksheet ss:Name=\"Sheet2\"><Table>\n<Row>", File.ReadAllText(Pdf.Temp("two.xml")));
	}

	[Fact]
	public void ExportsFailWithoutDocumentOrWritableFile()
	{
		Assert.False(new PDFDocumentControl().ExportToHTML(Pdf.Temp("none.html"), acHtmlExportOptions.acHtmlExportOptionsSinglePage));
		Assert.False(Menu("Fish").ExportToEXCEL("/nonexistent/menu.xml", acExcelExportOptions.acExcelExportOptionsSingleSheet));
		// The failing path is read back from a fresh driver control.
		Assert.Contains("/nonexistent/menu.xml", new CDIntfControl().GetLastErrorMsg());
	}
}
