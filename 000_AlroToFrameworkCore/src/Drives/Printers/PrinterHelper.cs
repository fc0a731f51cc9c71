using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace AlroTo.Framework.Core.Drives.Printers
{
	/// <summary>
	/// Sends text to a printer by a serial port, as a raw spooler document, or through the printer's
	/// own driver. Text goes out with each char as one byte of the same value (Latin-1).
	/// </summary>
	public static class PrinterHelper
	{
		/// <summary>
		/// The failure of the last SendStringToPort that returned false.
		/// </summary>
		public static Exception LastPortException;

		private static byte[] Bytes(string text)
		{
			return Encoding.GetEncoding(28591).GetBytes(text);
		}

		/// <summary>
		/// A timeout of -1 waits without limit (SerialPort.InfiniteTimeout).
		/// </summary>
		public static bool SendStringToPort(string port, string text, int baud, int timeout)
		{
			try
			{
				using (SerialPort serial = new SerialPort(port, baud))
				{
					serial.WriteTimeout = timeout;
					serial.Open();
					byte[] bytes = Bytes(text);
					serial.Write(bytes, 0, bytes.Length);
				}
				return true;
			}
			catch (Exception e)
			{
				LastPortException = e;
				return false;
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class DOCINFOA
		{
			public string pDocName;
			public string pOutputFile;
			public string pDataType;
		}

		[DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
		private static extern bool OpenPrinter(string szPrinter, out IntPtr hPrinter, IntPtr pd);

		[DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true)]
		private static extern bool ClosePrinter(IntPtr hPrinter);

		[DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi)]
		private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFOA di);

		[DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
		private static extern bool EndDocPrinter(IntPtr hPrinter);

		[DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
		private static extern bool StartPagePrinter(IntPtr hPrinter);

		[DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
		private static extern bool EndPagePrinter(IntPtr hPrinter);

		[DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true)]
		private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

		private static void Verificar(bool ok, string printer)
		{
			if (!ok)
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Não foi possível enviar o documento para a impressora <" + printer + ">");
		}

		/// <summary>
		/// Sends the text as one raw document of the given data type through the Windows spooler.
		/// </summary>
		public static void SendStringToPrinter(string printer, string text, string dataType)
		{
			IntPtr hPrinter;
			Verificar(OpenPrinter(printer, out hPrinter, IntPtr.Zero), printer);
			try
			{
				Verificar(StartDocPrinter(hPrinter, 1, new DOCINFOA { pDocName = "MonitorDeImpressao", pDataType = dataType }), printer);
				try
				{
					Verificar(StartPagePrinter(hPrinter), printer);
					byte[] bytes = Bytes(text);
					int escritos;
					Verificar(WritePrinter(hPrinter, bytes, bytes.Length, out escritos), printer);
					Verificar(EndPagePrinter(hPrinter), printer);
				}
				finally
				{
					EndDocPrinter(hPrinter);
				}
			}
			finally
			{
				ClosePrinter(hPrinter);
			}
		}

		/// <summary>
		/// Prints the text line by line through the printer's own driver, in a fixed-width font.
		/// </summary>
		public static void Print(string printer, string text)
		{
			string[] linhas = text.Split('\n');
			int proxima = 0;
			// Mono fails with a NullReferenceException when PrinterName names no installed printer.
			if (!PrinterSettings.InstalledPrinters.Cast<string>().Contains(printer))
				throw new ArgumentException("Impressora <" + printer + "> não encontrada");
			using (Font fonte = new Font(FontFamily.GenericMonospace, 8.25f))
			using (PrintDocument documento = new PrintDocument())
			{
				documento.PrinterSettings.PrinterName = printer;
				documento.PrintPage += (sender, e) =>
				{
					float y = e.MarginBounds.Top;
					float altura = fonte.GetHeight(e.Graphics);
					while (proxima < linhas.Length && y + altura <= e.MarginBounds.Bottom)
					{
						e.Graphics.DrawString(linhas[proxima++].TrimEnd('\r'), fonte, Brushes.Black, e.MarginBounds.Left, y);
						y += altura;
					}
					e.HasMorePages = proxima < linhas.Length;
				};
				documento.Print();
			}
		}
	}
}
