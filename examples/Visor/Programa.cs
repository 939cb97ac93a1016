using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ProcesamientoImagenes;

// Shows what ProcesarImagenes blanks in a window. Arguments: window width and height, image
// width and height, zoom, image shift x and y, overlay flag. Example: 400 300 200 150 1 0 0 1.
static class Programa {
	static unsafe sbyte* Texto(string s)
	{
		return (sbyte*)Marshal.StringToHGlobalAnsi(s);
	}

	static unsafe void Main(string[] args)
	{
		int width = int.Parse(args[0]), height = int.Parse(args[1]);
		int width_imagen = int.Parse(args[2]), height_imagen = int.Parse(args[3]);
		Form form = new Form();
		form.Text = "Visor";
		form.ClientSize = new Size(width, height);
		ProcesarImagenes proc = new ProcesarImagenes();
		proc.SetHandleVentana((int*)form.Handle);
		proc.SetWidthVentana(width);
		proc.SetHeightVentana(height);
		proc.SetFactorZoom(float.Parse(args[4], CultureInfo.InvariantCulture));
		proc.SetCorrimientoImagenX(int.Parse(args[5]));
		proc.SetCorrimientoImagenY(int.Parse(args[6]));
		proc.SetDatosBasicosDicom(Texto("Resonador 1.5T"), Texto("EST-0042"), Texto("3"), Texto("Instituto de Diagnostico"),
			Texto("PEREZ^JUAN"), Texto("20261213"), Texto(width_imagen + "x" + height_imagen), Texto("T1 axial"), Texto("101530"));
		proc.SetDatosResonadorDicom(Texto("4"), Texto("500"), Texto("15"), Texto("HEAD"), Texto("5.0"));
		proc.SetModalidadDicom(1);
		proc.SetFlagOverlay(byte.Parse(args[7]));
		// Blanks the margins once the form is on screen and has painted.
		Timer espera = new Timer();
		espera.Interval = 500;
		espera.Tick += delegate {
			espera.Stop();
			proc.MostrarImagenITXNegra(width, height, width_imagen, height_imagen);
		};
		form.Shown += delegate { espera.Start(); };
		form.FormClosed += delegate { proc.Dispose(); };
		Application.Run(form);
	}
}
