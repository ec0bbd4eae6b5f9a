using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

/// <summary>
/// Makes the small PDFs that the tests read, and runs poppler-utils on the files they write.
/// </summary>
static class Pdf
{
	/// <summary>
	/// Writes a PDF with a page a text, each text at height y, and gives its path.
	/// </summary>
	public static string Make(string name, int y, params string[] texts)
	{
		var objects = new List<string> { "<</Type/Catalog/Pages 2 0 R>>", "", "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>" };
		var kids = new StringBuilder();
		foreach (string text in texts)
		{
			string content = "BT /F1 24 Tf 72 " + y + " Td (" + text + ") Tj ET";
			objects.Add("<</Length " + content.Length + ">>stream\n" + content + "\nendstream");
			objects.Add("<</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]/Resources<</Font<</F1 3 0 R>>>>/Contents " + objects.Count + " 0 R>>");
			kids.Append(objects.Count + " 0 R ");
		}
		objects[1] = "<</Type/Pages/Count " + texts.Length + "/Kids[" + kids + "]>>";
		var pdf = new StringBuilder("%PDF-1.4\n");
		var xref = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
		for (int i = 0; i < objects.Count; i++)
		{
			xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
			pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
		}
		pdf.Append(xref + "trailer\n<</Size " + (objects.Count + 1) + "/Root 1 0 R>>\nstartxref\n" + pdf.Length + "\n%%EOF\n");
		return Write(name, pdf.ToString());
	}

	public static string Temp(string name) { return Path.Combine(Path.GetTempPath(), name); }

	public static string Write(string name, string text)
	{
		File.WriteAllText(Temp(name), text);
		return Temp(name);
	}

	public static string Run(string tool, string args)
	{
		var info = new ProcessStartInfo(tool, args) { UseShellExecute = false, RedirectStandardOutput = true };
		using (var p = Process.Start(info))
		{
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}
	}
}
