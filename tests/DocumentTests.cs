/*
 * Builds small PDFs with the Pdf helper, edits them through PDFDocumentControl, saves them, and
 * checks the output with poppler-utils or the raw file text. The editing calls and Save act on the
 * document from the last successful Open until Close.
 */
using System.IO;
using CDIntf;
using Xunit;

public class DocumentTests
{
	[Fact]
	public void AppendAddsTheSourcePagesAfterTheLast()
	{
		var doc = new PDFDocumentControl();
		Assert.True(doc.Open(Pdf.Make("base.pdf", 700, "Alpha", "Beta"), null));
		Assert.True(doc.Append(Pdf.Make("more.pdf", 700, "Gamma"), ""));
		Assert.True(doc.Save(Pdf.Temp("appended.pdf")));
		Assert.True(doc.Close());
		Assert.Contains("Pages:           3", Pdf.Run("pdfinfo", Pdf.Temp("appended.pdf")));
		// pdftotext ends every page with a form feed, so the three feeds show that Gamma was added
		// as a third page after Alpha and Beta.
		Assert.Equal("Alpha\n\fBeta\n\fGamma\n\f", Pdf.Run("pdftotext", "-raw " + Pdf.Temp("appended.pdf") + " -"));
	}

	[Theory]
	[InlineData(1, "Over1\nBase1\n\fOver2\nBase2\n\fOver1\nBase3\n\f")]
	[InlineData(2, "Base1\nOver1\n\fBase2\nOver2\n\fBase3\n\f")]
	public void MergeLaysTheSourcePagesUnderOrOver(int options, string text)
	{
		var doc = new PDFDocumentControl();
		doc.Open(Pdf.Make("base3.pdf", 700, "Base1", "Base2", "Base3"), "");
		Assert.True(doc.Merge(Pdf.Make("over.pdf", 400, "Over1", "Over2"), "", options));
		doc.Save(Pdf.Temp("merged.pdf"));
		doc.Close();
		Assert.Equal(text, Pdf.Run("pdftotext", "-raw " + Pdf.Temp("merged.pdf") + " -"));
	}

	[Theory]
	[InlineData(false, "/R 2")]
	[InlineData(true, "/R 3")]
	public void EncryptedSaveOpensWithEitherPassword(bool bits128, string revision)
	{
		var doc = new PDFDocumentControl();
		doc.Open(Pdf.Make("plain.pdf", 700, "Secret"), "");
		Assert.True(bits128 ? doc.Encrypt128("owner", "user", 4 | 16) : doc.Encrypt("owner", "user", 4 | 16));
		Assert.True(doc.Save(Pdf.Temp("encrypted.pdf")));
		doc.Close();
		// Encrypt writes revision 2 of the standard security handler and Encrypt128 writes
		// revision 3. Either way, an empty password is refused and the user or owner password
		// opens the file.
		Assert.Contains(revision, File.ReadAllText(Pdf.Temp("encrypted.pdf")));
		Assert.False(doc.Open(Pdf.Temp("encrypted.pdf"), ""));
		Assert.True(doc.Open(Pdf.Temp("encrypted.pdf"), "user"));
		Assert.True(doc.Open(Pdf.Temp("encrypted.pdf"), "owner"));
		Assert.Contains("print:yes copy:yes change:no addNotes:no", Pdf.Run("pdfinfo", "-upw user " + Pdf.Temp("encrypted.pdf")));
	}

	[Fact]
	public void LinearizedAndOptimizedSaves()
	{
		var doc = new PDFDocumentControl();
		doc.Open(Pdf.Make("small.pdf", 700, "One", "Two"), "");
		doc.Optimize(0);
		doc.Save(Pdf.Temp("plain.pdf"));
		doc.Optimize(2);
		doc.Save(Pdf.Temp("optimized.pdf"));
		// Optimize(2) adds object streams but does not linearize, and pdfinfo reports Optimized
		// yes only after Linearize. The one open document is saved three times.
		Assert.True(doc.Linearize());
		doc.Save(Pdf.Temp("linearized.pdf"));
		Assert.DoesNotContain("/ObjStm", File.ReadAllText(Pdf.Temp("plain.pdf")));
		Assert.Contains("/ObjStm", File.ReadAllText(Pdf.Temp("optimized.pdf")));
		Assert.Contains("Optimized:       no", Pdf.Run("pdfinfo", Pdf.Temp("optimized.pdf")));
		Assert.Contains("Optimized:       yes", Pdf.Run("pdfinfo", Pdf.Temp("linearized.pdf")));
	}

	[Fact]
	public void OpenAndCloseErrorPaths()
	{
		var doc = new PDFDocumentControl();
		var driver = new CDIntfControl();
		Assert.False(doc.Close());
		Assert.False(doc.Open(Pdf.Temp("missing.pdf"), ""));
		// The error is read from another CDIntfControl, so the last error message is shared rather
		// than kept per control.
		Assert.Contains("missing.pdf", driver.GetLastErrorMsg());
		Assert.False(doc.Open(Pdf.Write("text.pdf", "not a PDF at all"), ""));
		Assert.False(doc.Append(Pdf.Temp("missing.pdf"), ""));
		Assert.True(doc.Open(Pdf.Make("ok.pdf", 700, "Ok"), ""));
		Assert.True(doc.Close());
		Assert.False(doc.Close());
		Assert.False(doc.Save(Pdf.Temp("closed.pdf")));
	}

	[Fact]
	public void SetLicenseKeyIsRefused()
	{
		Assert.False(new PDFDocumentControl().SetLicenseKey("Company", "CODE-1234"));
		Assert.Contains("licence", new CDIntfControl().GetLastErrorMsg());
	}
}
