/*
 * Wraps a native printer-driver handle as a component. DriverInit or PDFDriverInit stores the
 * handle in hintf, and each parameter, default-printer, image and language call passes it on;
 * while hintf is zero these give false, null or 0, or do nothing. CaptureEvents connects the
 * driver to a hidden EventMonitor window: the window's class name goes to the library, and a
 * broadcast bit is set in the "options" parameter. Registered window messages then reach WndProc,
 * which decodes them into the seven public events, gated by the shared fCapture flag.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using CDIntfNet;

namespace CDIntf
{
	/// <summary>
	/// Summary description for CDIntfControl.
	/// </summary>
	public class CDIntfControl : System.ComponentModel.Component
	{
		/// <summary>
		/// Bit that CaptureEvents sets and clears in the driver's "options" integer, leaving the
		/// other bits as they were.
		/// </summary>
		private const uint BroadcastMessages = 0x00000020;
		/// <summary>
		/// Driver handle; zero means no driver is open, and every handle-based member checks it
		/// first.
		/// </summary>
		private IntPtr hintf;

		private event CDIntf.eveEnabledPre eventEnabledPre;
		private event CDIntf.eveStartDocPre eventStartDocPre;
		private event CDIntf.eveStartDocPost eventStartDocPost;
		private event CDIntf.eveEndDocPre eventEndDocPre;
		private event CDIntf.eveEndDocPost eventEndDocPost;
		private event CDIntf.eveStartPage eventStartPage;
		private event CDIntf.eveEndPage eventEndPage;

		private bool fCapture = false;
		private EventMonitor eventMonitor;


		#region Constructor/Destructor

		public CDIntfControl(System.ComponentModel.IContainer container)
		{
			container.Add(this);
		}

		public CDIntfControl()
		{
			fCapture = false;
		}

		/// <summary>
		/// Capture is switched off before DriverEnd, because CaptureEvents does nothing once hintf
		/// is zero. DriverEnd itself does nothing on a zero handle, so an earlier explicit call
		/// does no harm.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (fCapture)
					CaptureEvents(false);
				DriverEnd();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region PDF Driver methods

		public bool DriverInit(String PrinterName)
		{
			hintf = CDintfDll.DriverInit(PrinterName);
			if (hintf != IntPtr.Zero) return true;
			else return false;
		}
		
		/// <summary>
		/// Always returns true. Zeroing hintf makes a second call a no-op and returns the other
		/// members to their no-driver results.
		/// </summary>
		public bool DriverEnd()
		{
			if (hintf != IntPtr.Zero)
			{
				CDintfDll.DriverEnd(hintf);
				hintf = IntPtr.Zero;			   
			}
			return true;
		}

		public bool PDFDriverInit(String PrinterName)
		{
			hintf = CDintfDll.PDFDriverInit(PrinterName);
			if (hintf != IntPtr.Zero) return true;
			else return false;
		}

		public int FileNameOptions
		{
			get {return GetPrinterParamInt("Options");}
			set {SetPrinterParamInt("Options", value);}
		}
		public string DefaultDirectory
		{
			get {return GetPrinterParamString("File Location");}
			set {SetPrinterParamString("File Location", value);}
		}
		public string DefaultFileName
		{
			get {return GetPrinterParamString("File Name");}
			set {SetPrinterParamString("File Name", value);}
		}

		public bool SetPrinterParamString(String Name, String Value)
		{
            // Short-circuit: the native call is skipped when no driver is open, and a zero native
            // result is reported as false.
            return (hintf != IntPtr.Zero && CDintfDll.SetPrinterParamStr(hintf, Name, Value) != 0);
		}

		public string GetPrinterParamString(String Name)
		{
			if (hintf != IntPtr.Zero)
			{
				// The value is read into a 512-character buffer whose capacity is passed as the
				// limit, so longer values come back cut to fit.
				StringBuilder Value  = new StringBuilder(512);
				CDintfDll.GetPrinterParamStr(hintf, Name, Value, Value.Capacity);
				return Value.ToString();
			}
			else
				return null;
		}

		public bool SetPrinterParamInt(String Name, int Value)
		{
			return (hintf != IntPtr.Zero && CDintfDll.SetPrinterParamInt(hintf, Name, Value) != 0);
		}

		public int GetPrinterParamInt(String Name)
		{
			// 0 stands for "no driver" here, so it cannot be told apart from a stored 0.
			if (hintf != IntPtr.Zero)
			return CDintfDll.GetPrinterParamInt(hintf, Name);
			else
				return 0;
		}

		public bool SetDefaultPrinter()
		{
			return (hintf != IntPtr.Zero && CDintfDll.SetDefaultPrinter(hintf) != 0);
		}

		public bool RestoreDefaultPrinter()
		{
			return (hintf != IntPtr.Zero && CDintfDll.RestoreDefaultPrinter(hintf) != 0);
		}
		
		/// <summary>
		/// Returns true whenever a driver is open, even when bCapture already matches the current
		/// state and nothing changes. Returns false only when there is no driver.
		/// </summary>
		public bool CaptureEvents(bool bCapture)
		{
			if (hintf != IntPtr.Zero)
			{
				// The current options are read first so that only BroadcastMessages is set or
				// cleared. Example: options 0x05 become 0x25 on enable and 0x05 again on disable.
				uint nOptions = (uint) GetPrinterParamInt("options");
				if (bCapture && (!fCapture))
				{
					// The window must exist before SendMessagesTo, because its class name is what
					// the library receives; the broadcast bit is set last.
					eventMonitor = new EventMonitor(this);
                    CDintfDll.SendMessagesTo(hintf, eventMonitor.ClassName);
					SetPrinterParamInt("options", (int) (nOptions | BroadcastMessages));
					fCapture = true;
				}
				else if (!bCapture && (fCapture))
				{
					// The flag is cleared first so that WndProc ignores any message still arriving
					// while the bit is removed and the window is torn down.
					fCapture = false;
					SetPrinterParamInt("options", (int) (nOptions & ~BroadcastMessages));
                    CDintfDll.SendMessagesTo(hintf, "");
					try
					{
						eventMonitor.DestroyHandle();
					}
					catch (InvalidCastException)
					{
						// Mono's X11 driver throws here for a window that no Control owns.
						eventMonitor.ReleaseHandle();
					}
					eventMonitor = null;
				}
				return true;
			}
			return false;
		}

		public int ImageOptions
		{
			get {
				if (hintf != IntPtr.Zero)
				return CDintfDll.GetImageOptions(hintf);
				else
					return 0;
			}
			set 
			{
				if (hintf != IntPtr.Zero)
				CDintfDll.SetImageOptions(hintf, value);
			}
		}

		public int PrinterLanguage
		{
			get {
				if (hintf != IntPtr.Zero)
					return CDintfDll.GetPrinterLanguage(hintf);
				else
					return 0;
			}
			set 
			{
				if (hintf != IntPtr.Zero)
					CDintfDll.SetPrinterLanguage(hintf, value);
			}
		}

		public string GetLastErrorMsg ()
		{
			StringBuilder Error  = new StringBuilder(1024);
			CDintfDll.GetLastErrorMsg(Error, Error.Capacity);
			return Error.ToString();
		}

		/// <summary>
		/// Works on a device context rather than on hintf, so it can be called with the hDC
		/// delivered to the page and document events.
		/// </summary>
		public int SetBookmark(IntPtr hDC, int Parent, string Title)
		{
			return CDintfDll.SetBookmark(hDC, Parent, Title);	
		}
		public bool EnablePrinter(String Company, String Code)
		{
			// Unlike the other setters, only a positive native result counts as success here.
			return (hintf != IntPtr.Zero && CDintfDll.EnablePrinter(hintf, Company, Code) > 0);
		}
		
		 
		#region Events

		/// <summary>
		/// Public add and remove forward to private events so that the nested EventMonitor can test
		/// and invoke them directly.
		/// </summary>
		public event CDIntf.eveEnabledPre EnabledPre
		{
			add { eventEnabledPre += value; }
			remove { eventEnabledPre -= value; }
		}
		public event CDIntf.eveStartDocPre StartDocPre
		{
			add { eventStartDocPre += value; }
			remove { eventStartDocPre -= value; }
		}
		public event CDIntf.eveStartDocPost StartDocPost
		{
			add { eventStartDocPost += value; }
			remove { eventStartDocPost -= value; }
		}
		public event CDIntf.eveEndDocPre EndDocPre
		{
			add { eventEndDocPre += value; }
			remove { eventEndDocPre -= value; }
		}
		public event CDIntf.eveEndDocPost EndDocPost
		{
			add { eventEndDocPost += value; }
			remove { eventEndDocPost -= value; }
		}	
		public event CDIntf.eveStartPage StartPage
		{
			add { eventStartPage += value; }
			remove { eventStartPage -= value; }
		}
		public event CDIntf.eveEndPage EndPage
		{
			add { eventEndPage += value; }
			remove { eventEndPage -= value; }
		}
		#endregion

		#endregion

		#region Event Handling
		internal class EventMonitor : NativeWindow
		{
			private const int DOCUMENTEVENT_STARTDOCPRE = 0x0005;
			private const int DOCUMENTEVENT_STARTDOCPOST = 0x000D;
			private const int DOCUMENTEVENT_STARTPAGE = 0x0006;
			private const int DOCUMENTEVENT_ENDPAGE = 0x0007;
			private const int DOCUMENTEVENT_ENDDOCPRE = 0x0008;
			private const int DOCUMENTEVENT_ENDDOCPOST = 0x000C;
			private const int DOCUMENTEVENT_ENABLEDPRE = 0x000E;
			

			[DllImport("user32.dll")]
			private static extern uint RegisterWindowMessage(string Message);

			[DllImport("user32.dll")]
			private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

			private CDIntfControl intfCtrl;
			/// <summary>
			/// Message id registered by name; every caller that registers the same string gets the
			/// same id, which is how driver messages are recognised.
			/// </summary>
			private uint nEvent = 0;
			
			public String ClassName;

			public EventMonitor(CDIntfControl CDintfCtrl) 
			{
				intfCtrl = CDintfCtrl;
				nEvent = RegisterWindowMessage("PDF Driver Event");
				// An empty CreateParams gives a parentless window; its system-assigned class name
				// is read back for SendMessagesTo.
				CreateParams cp = new CreateParams();
				cp.Caption = "";
				CreateHandle(cp);				
				StringBuilder buffer = new StringBuilder(256);
				GetClassName(Handle, buffer, buffer.Capacity);
				ClassName = buffer.ToString();
			}
				
			protected override void WndProc (ref Message aMessage)
			{
				base.WndProc(ref aMessage);
				if (aMessage.Msg == nEvent)
				{
					if (intfCtrl.fCapture)
					{
						// WParam packs the event type in its low 16 bits and the job id above
						// them. Example: 0x00030007 gives type 0x0007 (DOCUMENTEVENT_ENDPAGE) and
						// job 3.
						ushort nEventType = (ushort) (aMessage.WParam.ToInt32() & 0xffff);
						int nJobId = aMessage.WParam.ToInt32() >> 16;
						IntPtr hDC = aMessage.LParam;

						// Unknown types are ignored. StartDocPre and EnabledPre handlers take no
						// arguments, so the job id and hDC are dropped for them.
						switch (nEventType)
						{
							case DOCUMENTEVENT_STARTDOCPRE:
								if (intfCtrl.eventStartDocPre != null)
									intfCtrl.eventStartDocPre();
								break;
							case DOCUMENTEVENT_STARTDOCPOST:
								if (intfCtrl.eventStartDocPost != null)
									intfCtrl.eventStartDocPost(nJobId, hDC);
								break;
							case DOCUMENTEVENT_STARTPAGE:
								if (intfCtrl.eventStartPage != null)
									intfCtrl.eventStartPage(nJobId, hDC);
								break;
							case DOCUMENTEVENT_ENDPAGE:
								if (intfCtrl.eventEndPage != null)
									intfCtrl.eventEndPage(nJobId, hDC);
								break;
							case DOCUMENTEVENT_ENDDOCPRE:
								if (intfCtrl.eventEndDocPre != null)
									intfCtrl.eventEndDocPre(nJobId, hDC);
								break;
							case DOCUMENTEVENT_ENDDOCPOST:
								if (intfCtrl.eventEndDocPost != null)
									intfCtrl.eventEndDocPost(nJobId, hDC);
								break;
							case DOCUMENTEVENT_ENABLEDPRE:
								if (intfCtrl.eventEnabledPre != null)
									intfCtrl.eventEnabledPre();
								break;
						}
					}
				}
			}
		}	// eventMonitor

		#endregion
	}
}
