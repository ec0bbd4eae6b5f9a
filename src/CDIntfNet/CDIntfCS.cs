/*
 * Declares the entry points of one native library as static P/Invoke methods, along with the
 * delegates and option enums that the component wrappers use. Handles are passed as IntPtr, and
 * strings use the default ANSI marshaling. Text results come back through caller-sized
 * StringBuilder buffers. Most functions return an int status, which the wrappers test against zero
 * or against a negative value.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CDIntfNet
{
    /// <summary>
    /// Summary description for CDintfDll.
    /// </summary>
    public class CDintfDll
    {
        /// <summary>
        /// Callers treat a zero returned handle as failure and store a non-zero one for all later
        /// driver calls.
        /// </summary>
        [DllImport("cdintf210.dll")]
        public static extern IntPtr DriverInit(string szPrinter);
        [DllImport("cdintf210.dll")]
        public static extern void DriverEnd(IntPtr hIntf);
        [DllImport("cdintf210.dll")]
        public static extern IntPtr PDFDriverInit(string szPrinter);
        [DllImport("cdintf210.dll")]
        public static extern void PDFDriverEnd(IntPtr hIntf);
        [DllImport("cdintf210.dll")]
        public static extern int SetPrinterParamStr(IntPtr hPrinter, string szParam, string szValue);
        /// <summary>
        /// nLen is the buffer capacity; [Out] makes the marshaler copy the native text back into
        /// szValue.
        /// </summary>
        [DllImport("cdintf210.dll")]
        public static extern int GetPrinterParamStr(IntPtr hPrinter, string szParam, [Out] StringBuilder szValue, int nLen); 
        [DllImport("cdintf210.dll")]
        public static extern int SetPrinterParamInt(IntPtr hPrinter, string szParam, int nValue);
        [DllImport("cdintf210.dll")]
        public static extern int GetPrinterParamInt(IntPtr hPrinter, string szParam);
        [DllImport("cdintf210.dll")]
        public static extern int SetDefaultPrinter(IntPtr hPrinter);
        [DllImport("cdintf210.dll")]
        public static extern int GetImageOptions(IntPtr hPrinter);
        [DllImport("cdintf210.dll")]
        public static extern void SetImageOptions(IntPtr hPrinter, int nValue);
        [DllImport("cdintf210.dll")]
        public static extern int GetPrinterLanguage(IntPtr hPrinter);
        [DllImport("cdintf210.dll")]
        public static extern void SetPrinterLanguage(IntPtr hPrinter, int nValue);
        [DllImport("cdintf210.dll")]
        public static extern int RestoreDefaultPrinter(IntPtr hPrinter);
        [DllImport("cdintf210.dll")]
        public static extern int CaptureEvents(IntPtr hPrinter, bool bCapture);
        /// <summary>
        /// Takes a window class name; CaptureEvents passes an empty string here to stop messages.
        /// </summary>
        [DllImport("cdintf210.dll")]
        public static extern int SendMessagesTo(IntPtr hPrinter, String szWndClass);
        /// <summary>
        /// Takes no handle, so the wrappers can call it whether or not a driver is open.
        /// </summary>
        [DllImport("cdintf210.dll")]
        public static extern void GetLastErrorMsg(StringBuilder Msg, int MaxMsg);
        [DllImport("cdintf210.dll")]
        public static extern int SetBookmark(IntPtr hDC, int Parent, string Title);
        [DllImport("cdintf210.dll")]
        public static extern int EnablePrinter(IntPtr hPrinter, String Company, String Code);
        /// <summary>
        /// phDoc is passed by ref so that the native side can write the new document handle; a
        /// negative return means failure to the wrappers.
        /// </summary>
        [DllImport("cdintf210.dll")]
        public static extern int DocOpen(ref IntPtr phDoc, String Filename, String password);
        [DllImport("cdintf210.dll")]
        public static extern int DocClose (IntPtr hDoc);
        [DllImport("cdintf210.dll")]
        public static extern int DocAppend(IntPtr hDoc, IntPtr hDocSrc);
        /// <summary>
        /// Both bool parameters marshal as 4-byte Win32 BOOL values by default.
        /// </summary>
        [DllImport("cdintf210.dll")]
        public static extern int DocMerge(IntPtr hDoc, IntPtr hDocSrc, bool Repeat , bool Above );
        [DllImport("cdintf210.dll")]
        public static extern int DocEncrypt(IntPtr hDoc, String OwnerPassword, String UserPassword, int Permissions);
        [DllImport("cdintf210.dll")]
        public static extern int DocEncrypt128(IntPtr hDoc, String OwnerPassword, String UserPassword, int Permissions);
        [DllImport("cdintf210.dll")]
        public static extern int DocLinearize(IntPtr hDoc);
        [DllImport("cdintf210.dll")]
        public static extern int DocSave(IntPtr hDoc, String Filename);
        [DllImport("cdintf210.dll")] 
        public static extern int DocOptimize(IntPtr hDoc, int Level);
        [DllImport("cdintf210.dll")]
        public static extern int DocConvertToHTML(IntPtr hDoc, String FileName, uint Options);
        [DllImport("cdintf210.dll")]
        public static extern int DocConvertToRTF(IntPtr hDoc, String FileName, uint Options, bool UseTab);
        /// <summary>
        /// Resolution and Level are the two halves unpacked from an acJpegExportOptions value by
        /// ExportToJPEG.
        /// </summary>
        [DllImport("cdintf210.dll")]
        public static extern int DocConvertToJPEG(IntPtr hDoc, String FileName, uint Resolution, uint Level);
        [DllImport("cdintf210.dll")]
        public static extern int DocConvertToEXCEL(IntPtr hDoc, String FileName, uint Options);
        [DllImport("cdintf210.dll")]
        public static extern int DocPrint(IntPtr hDoc, String PrinterName, int lStartPage, int lEndPage, int lCopies);
        /// <summary>
        /// The bool return is likewise read as a 4-byte BOOL.
        /// </summary>
        [DllImport("cdintf210.dll")]
        public static extern bool SetLicenseKey(String Company, String Code);
    }
}


namespace CDIntf
{
    /// <summary>
    /// Handler shapes for the CDIntfControl events. EnabledPre and StartDocPre carry nothing; the
    /// rest receive the job id and device context decoded from the driver message.
    /// </summary>
    public delegate void eveEnabledPre();
    public delegate void eveStartPage(int nJobId, IntPtr hDC);
    public delegate void eveEndPage(int nJobId, IntPtr hDC);
    public delegate void eveStartDocPre();
    public delegate void eveStartDocPost(int nJobId, IntPtr hDC);
    public delegate void eveEndDocPre(int nJobId, IntPtr hDC);
    public delegate void eveEndDocPost(int nJobId, IntPtr hDC);

    /// <summary>
    /// Values are cast to uint and passed unchanged as the Options argument of DocConvertToEXCEL.
    /// </summary>
    public enum acExcelExportOptions {
        acExcelExportOptionsSingleSheet = 0,
        acExcelExportOptionsMultipleSheets = 1,
    };

    public enum acHtmlExportOptions {
        acHtmlExportOptionsLayers = 1,
        acHtmlExportOptionsSinglePage = 2,
        acHtmlExportOptionsMultiplePages = 3,
    };

	/// <summary>
	/// Each non-default value packs a quality level in the low 16 bits and a resolution in the high
	/// 16 bits, which ExportToJPEG splits apart. Example: High is 9 + (600 &lt;&lt; 16), giving
	/// level 9 and resolution 600.
	/// </summary>
	public enum acJpegExportOptions {
		acJpegExportOptionsDefault = 0,
		acJpegExportOptionsLow = (3 + (150<<16)),
		acJpegExportOptionsMedium = ( 7 + (300 <<16)),
		acJpegExportOptionsHigh = (9 + (600 << 16))
	};

	/// <summary>
	/// Cast to uint for DocConvertToRTF; the choice of tabs is passed as a separate argument.
	/// </summary>
	public enum acRtfExportOptions {
		acRtfExportOptionsAdvancedRTF	= 0,
		acRtfExportOptionsFullRTF		= 1,
		acRtfExportOptionsRTFText		= 2,
		acRtfExportOptionsText			= 3
	};
}
