using System;
using System.Drawing;

namespace ProcesamientoImagenes {
	public partial class ProcesarImagenes {
		/// <summary>
		/// Writes the study text over the corners of the window: institute, patient, study and
		/// date top-left; equipment, series and resolution top-right; zoom and filter bottom-left;
		/// and, for a scanner study (modalidad_dicom not 0), its echo, repetition, coil and slice
		/// values bottom-right. The corners are those of width_ventana by height_ventana.
		/// </summary>
		private unsafe void MostrarInfoOverlay()
		{
			using (Graphics g = Graphics.FromHwnd((IntPtr)handle_ventana))
			using (Font fuente = new Font(FontFamily.GenericSansSerif, 8))
			using (StringFormat formato = new StringFormat())
			{
				RectangleF marco = new RectangleF(2, 2, width_ventana - 4, height_ventana - 4);
				g.DrawString(new string(nombre_del_instituto) + "\n" + new string(nombre_paciente) + "\n" +
					new string(id_estudio) + "\n" + new string(fecha_estudio) + " " + new string(image_time),
					fuente, Brushes.White, marco, formato);
				formato.LineAlignment = StringAlignment.Far;
				g.DrawString("Zoom: " + factor_zoom + "\nFiltro: " + factor_filtro,
					fuente, Brushes.White, marco, formato);
				formato.Alignment = StringAlignment.Far;
				if (modalidad_dicom != 0)
					g.DrawString("ET: " + new string(echo_train) + "\nTR: " + new string(repetition_time) + "\nTE: " +
						new string(echo_time) + "\nBobina: " + new string(receive_coil_name) + "\nEspesor: " +
						new string(slice_thickness), fuente, Brushes.White, marco, formato);
				formato.LineAlignment = StringAlignment.Near;
				g.DrawString(new string(modelo_equipo) + "\n" + new string(num_serie) + "\n" +
					new string(description_serie) + "\n" + new string(resolucion_imagen),
					fuente, Brushes.White, marco, formato);
			}
		}
	}
}
