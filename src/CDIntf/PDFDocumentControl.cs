/*
 * Wraps a native PDF document handle. Open fills hDoc through a ref argument, and each later
 * operation passes it to the library, turning a negative native result into false. Append and
 * Merge open a second file, combine it into hDoc, and then close it again whether the combining
 * succeeds or fails.
 */
using System;
using CDIntfNet;

namespace CDIntf
{
	public class PDFDocumentControl : System.ComponentModel.Component
	{
		private IntPtr hDoc;


		public PDFDocumentControl(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			hDoc = IntPtr.Zero;
		}

		public PDFDocumentControl()
		{
			hDoc = IntPtr.Zero;
		}

		public bool Open(String Filename, String Password)
		{
			// hDoc stays zero until this call sets it; the other methods pass on whatever it
			// holds.
			if (CDintfDll.DocOpen(ref hDoc, Filename, Password) < 0) return false;
			return true;
		}

		public bool Close()
		{
			if (CDintfDll.DocClose(hDoc) < 0) return false;
			return true;
		}

		public bool Save(String Filename)
		{
			if (CDintfDll.DocSave(hDoc, Filename) < 0) return false;
			return true;
		}
		public bool Append(String Filename, String Password)
		{
			IntPtr hDocSrc = IntPtr.Zero;

			if (CDintfDll.DocOpen(ref hDocSrc, Filename, Password) < 0) return false;
			if (CDintfDll.DocAppend(hDoc, hDocSrc) < 0) 
			{
				CDintfDll.DocClose(hDocSrc);
				return false;
			}
			CDintfDll.DocClose(hDocSrc);

			return true;
		}
		public bool Merge(String Filename, String Password, int Options)
		{
			IntPtr hDocSrc = IntPtr.Zero;

			if (CDintfDll.DocOpen(ref hDocSrc, Filename, Password) < 0) return false;
			// Bit 1 of Options becomes the Repeat flag and bit 2 the Above flag; other bits are
			// ignored. Example: 3 sets both, and 2 sets only Above.
			if (CDintfDll.DocMerge(hDoc, hDocSrc, ((Options & 1) == 1), ((Options & 2) == 2)) < 0)
			{
				CDintfDll.DocClose(hDocSrc);
				return false;
			}
			CDintfDll.DocClose(hDocSrc);

			return true;
		}
		public bool Encrypt(String OwnerPassword, String UserPassword, int Permissions)
		{
			if (CDintfDll.DocEncrypt(hDoc, OwnerPassword, UserPassword, Permissions) < 0) return false;
			return true;
		}
		public bool Encrypt128(String OwnerPassword, String UserPassword, int Permissions)
		{
			if (CDintfDll.DocEncrypt128(hDoc, OwnerPassword, UserPassword, Permissions) < 0) return false;
			return true;
		}
		public bool Linearize()
		{
			if (CDintfDll.DocLinearize(hDoc) < 0) return false;
			return true;
		}
		/// <summary>
		/// The native result is discarded, so no failure is reported.
		/// </summary>
		public void Optimize(int Level)
		{
			CDintfDll.DocOptimize(hDoc, Level);
		}
		public bool SetLicenseKey(String Company, String Code)
		{
			// Independent of hDoc; the native bool is returned as is.
			return CDintfDll.SetLicenseKey(Company, Code);
		}
		public bool Print(String PrinterName, int StartPage, int EndPage, int Copies)
		{
			if (CDintfDll.DocPrint(hDoc, PrinterName, StartPage, EndPage, Copies) < 0) return false;
			return true;
		}
		public bool ExportToRTF(String FileName, acRtfExportOptions RtfOptions, bool UseTabs)
		{
			if (CDintfDll.DocConvertToRTF(hDoc, FileName, (uint) RtfOptions, UseTabs) < 0) return false;
			return true;
		}
		public bool ExportToHTML(String FileName, acHtmlExportOptions HtmlOptions)
		{
            if (CDintfDll.DocConvertToHTML(hDoc, FileName, (uint) HtmlOptions) < 0) return false;
			return true;
		}
		public bool ExportToJPEG(String FileName, acJpegExportOptions JpegOptions)
		{
			uint Res, Qu;
			// Default (0) carries no packed values, so it is replaced by Medium before splitting.
			if (JpegOptions == acJpegExportOptions.acJpegExportOptionsDefault)
				JpegOptions = acJpegExportOptions.acJpegExportOptionsMedium;

			// The low 16 bits are the quality level and the high bits the resolution. Example:
			// Medium is 7 + (300 << 16), giving Qu 7 and Res 300.
			Qu = (uint) JpegOptions & 0xffff;
			Res = (uint) JpegOptions >> 16;

			if (CDintfDll.DocConvertToJPEG(hDoc, FileName, Res, Qu) < 0) return false;

			return true;
		}
		public bool ExportToEXCEL(String FileName, acExcelExportOptions ExcelOptions)
		{
			if (CDintfDll.DocConvertToEXCEL(hDoc, FileName, (uint) ExcelOptions) < 0) return false;
			return true;
		}
	}
}
