/*
 * The tests paint a grey form, point a processor at its handle, call a drawing method and copy the
 * client area back. PixelErroneo checks that the image rectangle stayed grey and everything
 * outside it went black. Claros counts bright pixels in a corner to tell whether overlay text was
 * drawn there.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ProcesamientoImagenes;
using Xunit;

// Each test draws into a real form under X and reads its window back from the screen.
public class ProcesarImagenesTests {
	const int W = 400, H = 300;
	/// <summary>
	/// Grey 128 has brightness 0.5, which is below the 0.6 used by Claros, so the background is
	/// never counted as text, and it can still be told apart from black.
	/// </summary>
	static readonly Color Fondo = Color.FromArgb(128, 128, 128);

	static Form Ventana()
	{
		Form form = new Form();
		form.BackColor = Fondo;
		form.ClientSize = new Size(W, H);
		// The form must be shown so that its window exists on screen before anything is drawn into
		// it or copied from it.
		form.Show();
		return form;
	}

	// Repaints the form in its own colour and lets it reach the screen.
	static void Pintar(Form form)
	{
		form.Refresh();
		// Ten rounds of DoEvents and a 20 ms sleep give about 200 ms for the repaint to reach the
		// screen before the next step.
		for (int i = 0; i < 10; i++) {
			Application.DoEvents();
			Thread.Sleep(20);
		}
	}

	static Bitmap Leer(Form form)
	{
		Bitmap b = new Bitmap(W, H);
		using (Graphics g = Graphics.FromImage(b))
			g.CopyFromScreen(form.PointToScreen(Point.Empty), Point.Empty, b.Size);
		return b;
	}

	static unsafe ProcesarImagenes Procesador(Form form)
	{
		ProcesarImagenes proc = new ProcesarImagenes();
		proc.SetHandleVentana((int*)form.Handle);
		proc.SetWidthVentana(W);
		proc.SetHeightVentana(H);
		proc.SetFactorZoom(1);
		return proc;
	}

	static unsafe sbyte* Texto(string s)
	{
		return (sbyte*)Marshal.StringToHGlobalAnsi(s);
	}

	// The first pixel that is not the form's colour inside imagen, or not black outside it.
	static string PixelErroneo(Bitmap b, Rectangle imagen)
	{
		for (int y = 0; y < H; y++)
			for (int x = 0; x < W; x++) {
				// Contains treats Right and Bottom as outside. For (50, 40, 200, 150), x 50..249
				// and y 40..189 must stay grey. With Rectangle.Empty every pixel must be black.
				Color esperado = imagen.Contains(x, y) ? Fondo : Color.Black;
				if (b.GetPixel(x, y).ToArgb() != esperado.ToArgb())
					return "(" + x + ", " + y + ") is " + b.GetPixel(x, y) + " instead of " + esperado;
			}
		return null;
	}

	static int Claros(Bitmap b, Rectangle zona)
	{
		int n = 0;
		for (int y = zona.Top; y < zona.Bottom; y++)
			for (int x = zona.Left; x < zona.Right; x++)
				if (b.GetPixel(x, y).GetBrightness() > 0.6f)
					n++;
		return n;
	}

	[Fact]
	public void MostrarImagenITXNegra_BlanksTheMarginsAndLeavesTheImage()
	{
		// X and Y are the image shift in window pixels. (-20, -10, 500, 400) reaches x 480 and y
		// 390, so there is no margin. (50, 50, 500, 250) has its bottom at 300, which equals H.
		Rectangle[] imagenes = {
			new Rectangle(0, 0, 200, 150),      // margins right and bottom
			new Rectangle(50, -20, 300, 200),   // margins left, right and bottom
			new Rectangle(-20, -10, 500, 400),  // the image covers the window
			new Rectangle(50, 40, 200, 150),    // a margin on every side
			new Rectangle(50, 50, 500, 250),    // reaching exactly to the bottom edge
		};
		using (Form form = Ventana())
		using (ProcesarImagenes proc = Procesador(form))
			foreach (Rectangle imagen in imagenes) {
				// Repainting grey before each case keeps black left by the previous case from
				// hiding a margin that was not blanked.
				Pintar(form);
				proc.SetCorrimientoImagenX(imagen.X);
				proc.SetCorrimientoImagenY(imagen.Y);
				Assert.Equal(1, proc.MostrarImagenITXNegra(W, H, imagen.Width, imagen.Height));
				using (Bitmap b = Leer(form))
					Assert.Null(PixelErroneo(b, imagen));
			}
	}

	[Fact]
	public void MostrarImagenITXNegraTotal_WithoutOverlayBlanksTheWholeWindow()
	{
		using (Form form = Ventana())
		using (ProcesarImagenes proc = Procesador(form)) {
			Pintar(form);
			Assert.Equal(1, proc.MostrarImagenITXNegraTotal(W, H));
			using (Bitmap b = Leer(form))
				Assert.Null(PixelErroneo(b, Rectangle.Empty));
		}
	}

	[Fact]
	public unsafe void MostrarInfoOverlay_WritesTheStudyOverTheBlack_ScannerLinesOnlyForAScanner()
	{
		// The zoom and filter lines go to the bottom-left, so the 100 by 40 bottom-right box can
		// only hold the scanner lines.
		Rectangle arriba_izquierda = new Rectangle(0, 0, 100, 40), abajo_derecha = new Rectangle(W - 100, H - 40, 100, 40);
		using (Form form = Ventana())
		using (ProcesarImagenes proc = Procesador(form)) {
			proc.SetDatosBasicosDicom(Texto("Modelo"), Texto("EST-1"), Texto("3"), Texto("Instituto"), Texto("PEREZ^JUAN"),
				Texto("20261213"), Texto("512x512"), Texto("T1"), Texto("101530"));
			proc.SetDatosResonadorDicom(Texto("4"), Texto("500"), Texto("15"), Texto("HEAD"), Texto("5.0"));
			proc.SetFlagOverlay(1);
			Pintar(form);
			// Before SetModalidadDicom(1), the bottom-right box must stay dark, so the processor's
			// starting modality must leave the scanner lines out.
			proc.MostrarImagenITXNegraTotal(W, H);
			using (Bitmap b = Leer(form)) {
				Assert.True(Claros(b, arriba_izquierda) > 0);
				Assert.Equal(0, Claros(b, abajo_derecha));
			}
			proc.SetModalidadDicom(1);
			Pintar(form);
			proc.MostrarImagenITXNegraTotal(W, H);
			using (Bitmap b = Leer(form))
				Assert.True(Claros(b, abajo_derecha) > 0);
		}
	}
}
