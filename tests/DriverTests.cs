/*
 * Covers the driver control's handle. PDFDriverInit or DriverInit opens it for a named printer,
 * settings are written and read through it, and DriverEnd or Dispose releases it. Without a
 * handle, setters return false and getters return null or 0.
 */
using CDIntf;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DriverTests
{
	[Fact]
	public void DriverHandleIsOpenedAndReleased()
	{
		var ctl = new CDIntfControl();
		Assert.False(ctl.DriverInit(""));
		Assert.Contains("printer name", ctl.GetLastErrorMsg());
		Assert.True(ctl.PDFDriverInit("Handle Printer"));
		Assert.True(ctl.SetPrinterParamInt("Resolution", 300));
		Assert.True(ctl.DriverEnd());
		// After DriverEnd the handle is gone, but the value 300 survives and is read back once
		// DriverInit reopens the same printer.
		Assert.False(ctl.SetPrinterParamInt("Resolution", 300));
		Assert.True(ctl.DriverInit("Handle Printer"));
		Assert.Equal(300, ctl.GetPrinterParamInt("Resolution"));
		ctl.Dispose();
	}

	[Fact]
	public void SettingsAreWrittenAndReadBack()
	{
		using (var ctl = new CDIntfControl())
		{
			Assert.True(ctl.DriverInit("Settings Printer"));
			Assert.Equal("", ctl.DefaultFileName);
			ctl.DefaultDirectory = "/tmp/out";
			ctl.DefaultFileName = "doc.pdf";
			ctl.FileNameOptions = 3;
			ctl.ImageOptions = 5;
			ctl.PrinterLanguage = 7;
			// DefaultDirectory is stored as the File Location parameter and FileNameOptions as
			// options.
			Assert.Equal("/tmp/out", ctl.GetPrinterParamString("File Location"));
			Assert.Equal("doc.pdf", ctl.DefaultFileName);
			Assert.Equal(3, ctl.GetPrinterParamInt("options"));
			Assert.Equal(5, ctl.ImageOptions);
			Assert.Equal(7, ctl.PrinterLanguage);
			ctl.SetPrinterParamString("Long", new string('x', 600));
			// String parameters are cut short: 600 characters come back as 511.
			Assert.Equal(511, ctl.GetPrinterParamString("Long").Length);
		}
	}

	[Fact]
	public void DefaultPrinterIsSwitchedAndRestored()
	{
		using (var ctl = new CDIntfControl())
		{
			ctl.DriverInit("Default Printer");
			// RestoreDefaultPrinter fails until SetDefaultPrinter has switched, and each switch
			// allows only one restore.
			Assert.False(ctl.RestoreDefaultPrinter());
			Assert.Contains("restore", ctl.GetLastErrorMsg());
			Assert.True(ctl.SetDefaultPrinter());
			Assert.True(ctl.RestoreDefaultPrinter());
			Assert.False(ctl.RestoreDefaultPrinter());
		}
	}

	[Fact]
	public void EnablePrinterIsRefused()
	{
		using (var ctl = new CDIntfControl())
		{
			ctl.DriverInit("Licence Printer");
			Assert.False(ctl.EnablePrinter("Company", "CODE-1234"));
			Assert.Contains("licence", ctl.GetLastErrorMsg());
		}
	}

	[Fact]
	public void WithoutDriverHandleNothingIsDone()
	{
		using (var ctl = new CDIntfControl())
		{
			Assert.False(ctl.SetPrinterParamString("File Name", "a.pdf"));
			// Without a handle, DefaultFileName is null rather than the empty string seen after
			// DriverInit.
			Assert.Null(ctl.DefaultFileName);
			Assert.Equal(0, ctl.FileNameOptions);
			Assert.False(ctl.SetDefaultPrinter());
			Assert.False(ctl.EnablePrinter("Company", "Code"));
			Assert.False(ctl.CaptureEvents(true));
			Assert.Equal(0, ctl.ImageOptions);
		}
	}
}
