/*
 * Paints black every part of a window area that a shifted, zoomed image does not cover. It also
 * keeps DICOM header text in fixed-size native buffers and maps pixel buffers through a 256-entry
 * lookup table. The setters load the window handle, zoom, image offset, LUT and flags into fields,
 * and MostrarImagenITXNegra reads them to choose which strips around the image to blacken. Each
 * drawing step builds an itx source over a zeroed host buffer, a window sink for one rectangle and
 * a connection between them, displays it once and deletes all three. Native memory comes from
 * Module1.malloc and calloc and goes back through Module1.free; LiberarMemoria releases the
 * long-lived buffers when Dispose runs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;

[assembly: AssemblyVersion ("1.0.*")]

namespace ProcesamientoImagenes {
	public partial class ProcesarImagenes : IDisposable {
		/// <summary>
		/// Handles of the itx source, sink and connection used by the current drawing step. Each
		/// step overwrites them and deletes those objects before the next step, so after a drawing
		/// method returns they refer to objects it has already deleted.
		/// </summary>
		unsafe sinkimg* m_hSrvsink;
		unsafe srcimg* m_hImgsrc;
		unsafe connimg* m_hSrvconn;
		unsafe imgsvr* m_hImgsrv;

		/// <summary>
		/// Window that every sink created by the drawing methods draws into. SetHandleVentana sets
		/// it from a raw pointer.
		/// </summary>
		unsafe HWND__* handle_ventana;
		/// <summary>
		/// SetWidthVentana and SetHeightVentana store these. The drawing methods take their area
		/// size from their own width and height parameters instead.
		/// </summary>
		int width_ventana;
		int height_ventana;
		/// <summary>
		/// Scale applied to the image size. MostrarImagenITXNegra multiplies the image width and
		/// height by it, so 512 at 1.5 covers 768 pixels. It stays 0 until SetFactorZoom is called.
		/// </summary>
		float factor_zoom;		
		int factor_filtro;
		/// <summary>
		/// Window position of the image's top-left corner. A positive value leaves a black gap
		/// before the image on that axis. Zero or a negative value means the image starts at or
		/// beyond the window edge.
		/// </summary>
		int pos_x;
		int pos_y;
		/// <summary>
		/// Lookup table indexed by a pixel byte, so it needs 256 entries. SetLUT supplies it and
		/// LiberarMemoria releases it, so the buffer passed in becomes owned by this object.
		/// </summary>
		unsafe byte* LUT;
		/// <summary>
		/// Reference image with one byte per pixel that the subtraction methods take away from each
		/// frame. LiberarMemoria releases it when it is not null.
		/// </summary>
		unsafe byte* buffer_sustraccion;
		unsafe byte* buffer_overlay_mediciones;

		/// <summary>
		/// Non-zero makes the drawing methods call MostrarInfoOverlay after displaying some of
		/// their black rectangles.
		/// </summary>
		byte flag_overlay;
		byte flag_overlay_mediciones;
		byte flag_sustraccion;
		byte modalidad_dicom;

		/// <summary>
		/// Header text buffers that SetDatosBasicosDicom fills with null-terminated copies. The
		/// constructor gives these first five 150 bytes and the next three 15 bytes.
		/// </summary>
		unsafe sbyte* modelo_equipo;
		unsafe sbyte* id_estudio;
		unsafe sbyte* num_serie;
		unsafe sbyte* nombre_del_instituto;
		unsafe sbyte* nombre_paciente;
		unsafe sbyte* fecha_estudio;
		unsafe sbyte* frames_del_total;
		unsafe sbyte* resolucion_imagen;

		/// <summary>
		/// Four more 15-byte text buffers that the constructor allocates and LiberarMemoria
		/// releases.
		/// </summary>
		unsafe sbyte* zoom_actual;
		unsafe sbyte* level_window;
		unsafe sbyte* width_window;
		unsafe sbyte* factor_del_filtro;

		/// <summary>
		/// image_time, echo_train, repetition_time and echo_time get 10 bytes; receive_coil_name
		/// and slice_thickness get 25. The two SetDatos methods fill them.
		/// </summary>
		unsafe sbyte* image_time;
		unsafe sbyte* echo_train;
		unsafe sbyte* repetition_time;
		unsafe sbyte* echo_time;
		unsafe sbyte* receive_coil_name;
		unsafe sbyte* slice_thickness;

		/// <summary>
		/// 50-byte buffer for the series description, filled by SetDatosBasicosDicom.
		/// </summary>
		unsafe sbyte* description_serie;

		/// <summary>
		/// Zeroes the view state and allocates every text buffer with malloc in a fixed order. That
		/// order decides which buffers stay null if memory runs out.
		/// </summary>
		public unsafe ProcesarImagenes() {
			width_ventana = 0;
			height_ventana = 0;
			factor_zoom = 0;
			pos_x = 0;
			pos_y = 0;

			flag_overlay = 0;
			flag_sustraccion = 0;

			// Each allocation is checked, and the constructor returns at the first failure,
			// leaving that buffer and every later one null. The SetDatos methods return -1 when
			// they reach a null target, and LiberarMemoria skips null pointers.
			modelo_equipo = (sbyte*)Module1.malloc(150);
			if (modelo_equipo == null) return;

			id_estudio = (sbyte*)Module1.malloc(150);
			if (id_estudio == null) return;
			
			num_serie = (sbyte*)Module1.malloc(150);
			if (num_serie == null) return;

			nombre_del_instituto = (sbyte*)Module1.malloc(150);
			if (nombre_del_instituto == null) return;

			nombre_paciente = (sbyte*)Module1.malloc(150);
			if (nombre_paciente == null) return;

			fecha_estudio = (sbyte*)Module1.malloc(15);
			if (fecha_estudio == null) return;

			frames_del_total = (sbyte*)Module1.malloc(15);
			if (frames_del_total == null) return;

			resolucion_imagen = (sbyte*)Module1.malloc(15);
			if (resolucion_imagen == null) return;

			zoom_actual = (sbyte*)Module1.malloc(15);
			if (zoom_actual == null) return;

			level_window = (sbyte*)Module1.malloc(15);
			if (level_window == null) return;

			width_window = (sbyte*)Module1.malloc(15);
			if (width_window == null) return;

			factor_del_filtro = (sbyte*)Module1.malloc(15);
			if (factor_del_filtro == null) return;

			// These sizes set the copy limits in the SetDatos methods: each copies at most size
			// minus one characters so the terminator always fits.
			echo_train = (sbyte*)Module1.malloc(10);
			if (echo_train == null) return;

			repetition_time = (sbyte*)Module1.malloc(10);
			if (repetition_time == null) return;

			echo_time = (sbyte*)Module1.malloc(10);
			if (echo_time == null) return;

			receive_coil_name = (sbyte*)Module1.malloc(25);
			if (receive_coil_name == null) return;

			slice_thickness = (sbyte*)Module1.malloc(25);
			if (slice_thickness == null) return;

			image_time = (sbyte*)Module1.malloc(10);
			if (image_time == null) return;			

			// Last allocation, so there is nothing after it to skip. A null here is caught when
			// SetDatosBasicosDicom tests description_serie.
			description_serie = (sbyte*)Module1.malloc(50);
		}

		/// <summary>
		/// Releases every native buffer the object holds, each only when its pointer is not null.
		/// That covers buffers the constructor never reached after a failed malloc. Dispose(true)
		/// calls it.
		/// </summary>
		private unsafe void LiberarMemoria() {
			void* ptr;

			// The subtraction, LUT and overlay buffers are freed here as well, so memory handed in
			// through SetLUT must be memory that Module1.free can release.
			ptr = (void*)buffer_sustraccion;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)LUT;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)modelo_equipo;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)id_estudio;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)num_serie;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)nombre_del_instituto;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)nombre_paciente;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)fecha_estudio;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)frames_del_total;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)resolucion_imagen;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)zoom_actual;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)level_window;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)width_window;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)factor_del_filtro;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)buffer_overlay_mediciones;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)echo_train;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)repetition_time;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)echo_time;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)receive_coil_name;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)slice_thickness;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)image_time;
			if (ptr != null) {
				Module1.free(ptr);
			}
			ptr = (void*)description_serie;
			if (ptr != null) {
				Module1.free(ptr);
			}			
		}		

		/// <summary>
		/// Blackens every part of the width by height area that the shifted, zoomed image leaves
		/// uncovered. It scales the image size by factor_zoom and classifies the layout with four
		/// edge tests. It then paints each uncovered rectangle from a zeroed 8-bit buffer. Returns
		/// 1 when done or when nothing needs painting, and -1 as soon as a calloc fails.
		/// </summary>
		public unsafe int MostrarImagenITXNegra(int width,int height,int width_imagen,int height_imagen) 
		{
			unsafe 
			{
				// Starts as null so that the final free only runs when a branch left a buffer
				// allocated. Case 8 returns before that point with the pointer still null.
				byte* example_buffer = null;
				sinkimg* hsvimg;
				int caso;
				uint area_negra;
				int heigth_resto;
				int height_restante;
				int height_faltante;
				int width_faltante;
				int width_parcial;
				int width_nueva;
				int width_restante;
				int height_negra;
				int area_negra_int;

				// On-screen image size. Fractions are dropped only where the value is cast to int
				// or uint for a rectangle; for example, 301 at zoom 1.25 is 376.25 and becomes 376
				// columns.
				float x_nuevo = width_imagen * factor_zoom;
				float y_nuevo = height_imagen * factor_zoom;
				
				// Four tests pick the case: does the right edge reach width, does pos_x leave a
				// left gap, does the bottom edge reach height, does pos_y leave a top gap.
				// Example: area 800 by 600, a 512 by 512 image at zoom 1, pos_x 144, pos_y 44
				// gives 656 < 800 with both gaps and 556 < 600, which is case 12. Case 12 leaves
				// out the right-edge test, so it takes both right-edge outcomes.
				if(pos_x + x_nuevo >= (float)width && pos_x > 0 && pos_y + y_nuevo >= (float)height &&  pos_y > 0)
					caso = 1;
				else if(pos_x + x_nuevo < (float)width && pos_x > 0 && pos_y + y_nuevo < (float)height &&  pos_y <= 0)
					caso = 2;
				else if(pos_x + x_nuevo >= (float)width && pos_x > 0 && pos_y + y_nuevo >= (float)height && pos_y <= 0)
					caso = 3;
				else if(pos_x + x_nuevo < (float)width && pos_x <= 0 && pos_y + y_nuevo >= (float)height && pos_y <= 0)
					caso = 4;
				else if(pos_x + x_nuevo < (float)width && pos_x > 0 && pos_y + y_nuevo >= (float)height && pos_y > 0)
					caso = 5;
				else if(pos_x + x_nuevo < (float)width && pos_x <= 0 && pos_y + y_nuevo >= (float)height && pos_y > 0)
					caso = 6;
				else if(pos_x + x_nuevo < (float)width && pos_x > 0 && pos_y + y_nuevo >= (float)height && pos_y <= 0)
					caso = 7;
				else if(pos_x + x_nuevo >= (float)width && pos_x <= 0 && pos_y + y_nuevo >= (float)height && pos_y <= 0)
					caso = 8;
				else if(pos_x + x_nuevo >= (float)width && pos_x <= 0 && pos_y + y_nuevo >= (float)height && pos_y > 0)
					caso = 9;
				else if(pos_x + x_nuevo >= (float)width && pos_x <= 0 && pos_y + y_nuevo < (float)height && pos_y <= 0)
					caso = 10;
				else if(pos_x + x_nuevo >= (float)width && pos_x <= 0 && pos_y + y_nuevo < (float)height && pos_y > 0)
					caso = 11;
				else if(pos_x > 0 && pos_y + y_nuevo < (float)height && pos_y > 0)
					caso = 12;
				else if(pos_x + x_nuevo < (float)width && pos_x <= 0 && pos_y + y_nuevo < (float)height && pos_y > 0)
					caso = 13;
				else if(pos_x + x_nuevo < (float)width && pos_x <= 0 && pos_y + y_nuevo < (float)height && pos_y <= 0)
					caso = 14;
				else if(pos_x + x_nuevo >= (float)width && pos_x > 0 && pos_y + y_nuevo < (float)height && pos_y <= 0)
					caso = 15;
				else
					caso = 16;

				// Every rectangle follows the same sequence: calloc a zeroed buffer of w*h bytes,
				// wrap it in a host image source, make a window sink at the target rectangle,
				// connect them, display at zoom 1:1, then delete sink, connection and source.
				// Cases 5, 6, 12, 13, 14 and 16 have no entry here; the if blocks below draw them.
				switch(caso)
				{
				case 1:
					// Case 1: the image reaches the right and bottom edges with gaps on the left
					// and top. It paints a full-width top band of pos_y rows, then a left strip
					// pos_x wide below that band.
					example_buffer = (byte*)Module1.calloc((uint)(pos_y * width),1);			
					if(example_buffer == null)
						return -1;			
					// Source and sink use the same rectangle size, narrowed to 16 bits for the itx
					// calls, and the 1:1 zoom below maps the black buffer pixel for pixel.
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)pos_y, 0, 0, (short)width, (short)pos_y);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)width, (short)pos_y,0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);			
					// Sink, connection and source are deleted before the free, so no itx object
					// still points at the buffer when it is released.
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					// Every new calloc in this method follows a free of the previous buffer, so a
					// -1 return never leaves a buffer allocated.
					Module1.free((void*)example_buffer);
					height_faltante = height - pos_y;
					width_faltante =  pos_x;				
					example_buffer = (byte*)Module1.calloc((uint)(height_faltante*width_faltante),1);				
					if(example_buffer == null)
						return -1;				
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8,(ushort)width_faltante, (ushort)height_faltante, 0, 0, (short)width_faltante, (short)height_faltante);
					// The strip sits at y = pos_y, under the top band. With pos_x 100 and pos_y 50
					// in a 600-row area it is 100 by 550.
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, (ushort)pos_y, (short)pos_x, (short)(height - pos_y),0);				
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					// The overlay follows this second strip only; the top band above did not call
					// it.
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);				
					break;
				case 2:
					// Case 2: a left gap, the image short of the right and bottom edges and
					// starting at or above the top. It paints a full-height left strip, then the
					// band below the image right of that strip, then the strip right of the image
					// down to the image bottom.
					width_faltante = pos_x;
					example_buffer = (byte*)Module1.calloc((uint)(width_faltante * height),1);				
					if(example_buffer == null)
						return -1;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_faltante, (ushort)height, 0, 0, (short)width_faltante, (short)height);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)(pos_x), (short)height, 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);			
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);

					// The image bottom on screen is y_nuevo + pos_y, with pos_y zero or negative
					// here. Example: y_nuevo 400, pos_y -20, height 600 gives a band starting at
					// row 380 that is 220 rows tall.
					area_negra = (uint)y_nuevo;
					width_faltante = width - pos_x;
					// The uint casts wrap for a negative pos_y, but unsigned arithmetic is
					// modular, so the product still equals (height - y_nuevo - pos_y) times
					// width_faltante whenever that difference is not negative.
					example_buffer = (byte*)Module1.calloc(((uint)height - area_negra - (uint)pos_y) * (uint)width_faltante,1);
					if(example_buffer == null)
						return -1;
					heigth_resto = (int)y_nuevo;
					height_restante = height - heigth_resto;				
					height_restante = height_restante - pos_y;								
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_faltante, (ushort)height_restante, 0, 0, (short)width_faltante, (short)height_restante);				
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, (ushort)pos_x, (ushort)(heigth_resto + pos_y), (short)(width - pos_x), (short)(height - heigth_resto - pos_y),0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);
					
					// The right strip starts at x = x_nuevo + pos_x and runs from row 0 to the
					// image bottom, pos_y + y_nuevo rows tall.
					example_buffer = (byte*)Module1.calloc(((uint)width - (uint)x_nuevo - (uint)pos_x) * (area_negra + (uint)pos_y),1);
					if(example_buffer == null)
						return -1;
					width_parcial = (int)x_nuevo;
					width_nueva = width - width_parcial;
					width_restante = width_nueva - pos_x;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8,(ushort)width_restante, (ushort)(pos_y+heigth_resto),0,0, (short)width_restante, (short)(pos_y+heigth_resto));
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, (ushort)(width_parcial+pos_x), 0, (short)(width_nueva - pos_x), (short)(pos_y+heigth_resto),0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);				
					break;
				case 3:
					// Case 3: the image reaches the right and bottom edges and has only a left
					// gap, so the left strip is the whole uncovered area.
					width_faltante = pos_x;
					example_buffer = (byte*)Module1.calloc((uint)(width_faltante * height),1);				
					if(example_buffer == null)
						return -1;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_faltante, (ushort)height, 0, 0, (short)width_faltante, (short)height);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)(pos_x), (short)height,0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);				
					break;
				case 4:
					// Case 4: no left or top gap, and the image reaches the bottom but not the
					// right edge, so one full-height strip right of the image is painted. A
					// negative pos_x wraps in the uint arithmetic yet adds back correctly: width
					// 800, x_nuevo 700, pos_x -10 gives 110 columns starting at x 690.
					example_buffer = (byte*)Module1.calloc(((uint)width - (uint)x_nuevo - (uint)pos_x) * (uint)height,1);
					if(example_buffer == null)
						return -1;
					width_parcial = (int)x_nuevo;
					width_nueva = width - width_parcial;
					width_restante = width_nueva - pos_x;

					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_restante, (ushort)height, 0, 0, (short)width_restante, (short)height);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, (ushort)(width_parcial+pos_x), 0, (short)(width_nueva - pos_x), (short)height,0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);				
					break;
				case 7:
					// Case 7: a left gap, the image reaching the bottom but not the right edge,
					// and starting at or above the top. It paints a full-height left strip and a
					// full-height right strip.
					width_faltante = pos_x;
					example_buffer = (byte*)Module1.calloc((uint)(width_faltante * height),1);				
					if(example_buffer == null)
						return -1;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_faltante, (ushort)height,0, 0, (short)width_faltante, (short)height);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)(pos_x), (short)height, 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);			
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);
					example_buffer = (byte*)Module1.calloc(((uint)width - (uint)x_nuevo - (uint)pos_x) * (uint)height,1);				
					if(example_buffer == null)
						return -1;

					width_parcial = (int)x_nuevo;
					width_nueva = width - width_parcial;
					width_restante = width_nueva - pos_x;				

					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_restante, (ushort)height,0, 0, (short)width_restante, (short)height);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, (ushort)(width_parcial+pos_x), 0, (short)(width_nueva - pos_x), (short)height,0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					break;
				case 8:
					// Case 8: the image starts at or before the top-left corner and reaches both
					// far edges, so it covers the area and nothing is painted. Returning here
					// skips the final free, which is fine because example_buffer is still null.
					return 1;
				case 9:
					// Case 9: the image starts at or left of the left edge, reaches the right and
					// bottom edges, and sits below the top. Only the top band of pos_y rows is
					// painted.
					height_negra = pos_y;
					example_buffer = (byte*)Module1.calloc((uint)(height_negra * width),1);
					if(example_buffer == null)
						return -1;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)height_negra, 0, 0, (short)width, (short)height_negra);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)width, (short)pos_y, 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					break;
				case 10:
					// Case 10: the image covers the full width from at or above the top but ends
					// above the bottom, so one full-width band goes below it. Here height_negra is
					// zero or negative; with height 600, y_nuevo 500 and pos_y -50 the band starts
					// at row 450 and is 150 rows tall.
					height_negra = pos_y;				
					example_buffer = (byte*)Module1.calloc(((uint)height - (uint)y_nuevo - (uint)height_negra) * (uint)width,1);				
					if(example_buffer == null)
						return -1;
					heigth_resto = (int)y_nuevo;
					height_restante = height - heigth_resto;
					height_restante = height_restante - height_negra;
					
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)height_restante, 0, 0, (short)width, (short)height_restante);				
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, (ushort)(heigth_resto+ pos_y), (short)width, (short)( height-heigth_resto - pos_y),0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					break;
				case 11:
					// Case 11: the image spans the full width, has a top gap and ends above the
					// bottom. It paints the top band, then the full-width band below the image.
					height_negra = pos_y;
				
					example_buffer = (byte*)Module1.calloc((uint)(height_negra * width),1);				
					if(example_buffer == null)
						return -1;				
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8,(ushort)width, (ushort)height_negra, 0, 0, (short)width, (short)height_negra);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)width, (short)pos_y, 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);				    
					height_negra = pos_y;				
					// Same band below the image as case 10, computed from the image bottom at
					// y_nuevo + pos_y.
					example_buffer = (byte*)Module1.calloc(((uint)height - (uint)y_nuevo - (uint)height_negra) * (uint)width,1);								
					if(example_buffer == null)
						return -1;
					heigth_resto = (int)y_nuevo;
					height_restante = height - heigth_resto;
					height_restante = height_restante - height_negra;
					
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)height_restante, 0, 0, (short)width, (short)height_restante);				
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, (ushort)(heigth_resto+ pos_y), (short)width, (short)( height-heigth_resto - pos_y),0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					break;
				case 15:
					// Case 15: a left gap, the image reaching the right edge, starting at or above
					// the top and ending above the bottom. It paints a left strip from row 0 to
					// the image bottom, then a full-width band below it.
					width_faltante = pos_x;
					height_faltante = pos_y;				
					area_negra = (uint)y_nuevo;
					// area_negra + height_faltante equals y_nuevo + pos_y, the image bottom.
					// Example: y_nuevo 400 and pos_y -30 give a strip 370 rows tall.
					example_buffer = (byte*)Module1.calloc((area_negra + (uint)height_faltante) * (uint)width_faltante,1);				
					if(example_buffer == null)
						return -1;
					area_negra_int = (int)y_nuevo;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_faltante, (ushort)(height_faltante + area_negra_int), 0, 0, (short)width_faltante, (short)(height_faltante + area_negra_int));
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)pos_x, (short)(pos_y + area_negra_int), 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);
					// Full-width band from the image bottom to the area bottom. The unsigned
					// subtraction of a negative pos_y adds it back, as in case 2.
					example_buffer = (byte*)Module1.calloc(((uint)height - area_negra - (uint)pos_y) * (uint)width,1);
					if(example_buffer == null)
						return -1;
					height_restante = height - area_negra_int;
					height_restante = height_restante - pos_y;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)height_restante, 0, 0, (short)width, (short)height_restante);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, (ushort)(area_negra_int + pos_y), (short)width, (short)(height - area_negra_int - pos_y), 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					break;
				}

				// Case 5: the image falls short of the right edge but reaches the bottom, with
				// left and top gaps. It paints the top band, the left strip below it and the strip
				// right of the image below it. Case 5 then also enters the next block.
				if(caso == 5)
				{
					height_negra = pos_y;
					example_buffer = (byte*)Module1.calloc((uint)(height_negra * width),1);
					if(example_buffer == null)
						return -1;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)height_negra, 0, 0, (short)width, (short)height_negra);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)width, (short)pos_y, 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);
					height_faltante = height - pos_y;
					width_faltante = pos_x;
					example_buffer = (byte*)Module1.calloc((uint)(height_faltante*width_faltante),1);
					if(example_buffer == null)
						return -1;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_faltante, (ushort)height_faltante, 0, 0, (short)width_faltante, (short)height_faltante);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, (ushort)pos_y, (short)pos_x, (short)(height - pos_y), 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);
					// The right strip is width - x_nuevo - pos_x columns wide and starts at x =
					// x_nuevo + pos_x, from row pos_y to the bottom.
					example_buffer = (byte*)Module1.calloc(((uint)width - (uint)x_nuevo - (uint)pos_x) * (uint)height_faltante,1);
					if(example_buffer == null)
						return -1;
					width_parcial = (int)x_nuevo;
					width_nueva = width - width_parcial;
					width_restante = width_nueva - pos_x;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_restante, (ushort)height_faltante, 0, 0, (short)width_restante, (short)height_faltante);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, (ushort)(width_parcial+pos_x), (ushort)pos_y, (short)(width_nueva - pos_x), (short)(height - pos_y), 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);
				}

				// Shared by cases 5 and 6: the top band, then the strip right of the image from
				// row pos_y to the bottom. For case 6, pos_x is zero or negative, so the strip
				// starts at x_nuevo + pos_x and widens by the amount the image is pushed left.
				if(caso == 5 || caso == 6)
				{
					height_negra = pos_y;
					example_buffer = (byte*)Module1.calloc((uint)(height_negra * width),1);
					if(example_buffer == null)
						return -1;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)height_negra, 0, 0, (short)width, (short)height_negra);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)width, (short)pos_y, 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);
					height_faltante = height - pos_y;
					example_buffer = (byte*)Module1.calloc(((uint)width - (uint)x_nuevo - (uint)pos_x) * (uint)height_faltante,1);
					if(example_buffer == null)
						return -1;
					width_parcial = (int)x_nuevo;
					width_nueva = width - width_parcial;
					width_restante = width_nueva - pos_x;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_restante, (ushort)height_faltante, 0, 0, (short)width_restante, (short)height_faltante);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, (ushort)(width_parcial+pos_x), (ushort)pos_y, (short)(width_nueva - pos_x), (short)(height - pos_y), 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
				}

				// Case 12: left and top gaps, with the image ending above the bottom. It paints
				// the top band, the left strip below it, then the band below the image from x =
				// pos_x to the right edge. Case 12 continues into the next two blocks.
				if(caso == 12)
				{
					height_negra = pos_y;
					example_buffer = (byte*)Module1.calloc((uint)(height_negra * width),1);
					if(example_buffer == null)
						return -1;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)height_negra, 0, 0, (short)width, (short)height_negra);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)width, (short)pos_y, 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);
					height_faltante = height - pos_y;
					width_faltante = pos_x;
					example_buffer = (byte*)Module1.calloc((uint)(height_faltante*width_faltante),1);
					if(example_buffer == null)
						return -1;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_faltante, (ushort)height_faltante, 0, 0, (short)width_faltante, (short)height_faltante);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, (ushort)pos_y, (short)pos_x, (short)(height - pos_y), 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);
					// With the 800 by 600 area and a 512 image at (144, 44), this band is 656 by
					// 44 at (144, 556).
					width_faltante = width - pos_x;
					example_buffer = (byte*)Module1.calloc(((uint)height - (uint)y_nuevo - (uint)pos_y) * (uint)width_faltante,1);
					if(example_buffer == null)
						return -1;
					heigth_resto = (int)y_nuevo;
					height_restante = height - heigth_resto;
					height_restante = height_restante - pos_y;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_faltante, (ushort)height_restante, 0, 0, (short)width_faltante, (short)height_restante);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, (ushort)pos_x, (ushort)(heigth_resto + pos_y), (short)(width - pos_x), (short)(height - heigth_resto - pos_y), 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);
				}

				// Cases 12 and 13: the top band again; then, when the image stops short of the
				// right edge, the strip right of it below the top gap; then the band below the
				// image from x 0 across pos_x + x_nuevo columns.
				if(caso == 12 || caso == 13)
				{
					height_negra = pos_y;				
					example_buffer = (byte*)Module1.calloc((uint)(height_negra * width),1);								
					if(example_buffer == null)
						return -1;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)height_negra, 0, 0, (short)width, (short)height_negra);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)width, (short)pos_y, 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);								
					width_faltante = pos_x;
					// area_negra holds the scaled width in this block; the next block reuses it
					// for the scaled height.
					area_negra = (uint)x_nuevo;
					height_faltante = height - pos_y;
					area_negra_int = (int)x_nuevo;
					// A right strip exists only when the image stops short of the right edge. Case
					// 12 can reach here with that edge covered, because its test does not check
					// it.
					if(pos_x + x_nuevo < (float)width)
					{
						example_buffer = (byte*)Module1.calloc(((uint)width - area_negra - (uint)width_faltante) * (uint)height_faltante,1);								
						if(example_buffer == null)
							return -1;
						width_nueva = width - area_negra_int;
						width_restante = width_nueva - width_faltante;
						m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_restante, (ushort)height_faltante, 0, 0, (short)width_restante, (short)height_faltante);
						hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, (ushort)(area_negra_int + pos_x), (ushort)pos_y, (short)(width_nueva - pos_x), (short)(height - pos_y), 0);
						m_hSrvsink = hsvimg;
						m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
						Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
						Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
						Module1.itx_display_conn(m_hSrvconn);
						if(flag_overlay != 0)
							MostrarInfoOverlay();
						Module1.itx_delete_img_sink(m_hSrvsink);	
						Module1.itx_delete_img_conn(m_hSrvconn);
						Module1.itx_delete_img_src(m_hImgsrc);
						Module1.free((void*)example_buffer);
					}
					// The width pos_x + x_nuevo is the image's right edge. In case 13 pos_x is
					// zero or negative, so it is the visible image width: pos_x -20 and x_nuevo
					// 500 give 480 columns after the unsigned wrap.
					example_buffer = (byte*)Module1.calloc(((uint)height - (uint)y_nuevo - (uint)pos_y) * (area_negra + (uint)pos_x),1);
					if(example_buffer == null)
						return -1;
					heigth_resto = (int)y_nuevo;
					height_restante = height - heigth_resto;
					height_restante = height_restante - pos_y;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)(pos_x + area_negra_int), (ushort)height_restante, 0, 0, (short)(pos_x + area_negra_int), (short)height_restante);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, (ushort)(heigth_resto + pos_y), (short)(pos_x + area_negra_int), (short)(height - heigth_resto - pos_y), 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
					Module1.free((void*)example_buffer);
				}

				// Shared tail for cases 12 to 14: a right strip from the top to the image bottom,
				// unless the image reaches the right edge, then a full-width bottom band.
				if(caso == 12 || caso == 13 || caso == 14)
				{
					// The scaled height now replaces the scaled width that the block above stored
					// here.
					area_negra = (uint)y_nuevo;
					area_negra_int = (int)y_nuevo;
					if(pos_x + x_nuevo < (float)width)
					{
						// Example for case 14: width 800, a 512 image at zoom 1 and pos (0, 0)
						// give a strip at x 512 that is 288 columns by 512 rows.
						example_buffer = (byte*)Module1.calloc(((uint)width - (uint)x_nuevo - (uint)pos_x) * (area_negra + (uint)pos_y),1);
						if(example_buffer == null)
							return -1;
						width_parcial = (int)x_nuevo;
						width_nueva = width - width_parcial;
						width_restante = width_nueva - pos_x;
						m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width_restante, (ushort)(pos_y + area_negra_int), 0, 0, (short)width_restante, (short)(pos_y + area_negra_int));
						hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, (ushort)(width_parcial + pos_x), 0, (short)(width_nueva - pos_x), (short)(pos_y + area_negra_int), 0);
						m_hSrvsink = hsvimg;
						m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
						Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
						Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
						Module1.itx_display_conn(m_hSrvconn);
						Module1.itx_delete_img_sink(m_hSrvsink);	
						Module1.itx_delete_img_conn(m_hSrvconn);
						Module1.itx_delete_img_src(m_hImgsrc);
						Module1.free((void*)example_buffer);
					}
					// Same example: a band at row 512, 800 by 88. It is drawn for all three cases
					// whether or not the right strip was.
					example_buffer = (byte*)Module1.calloc(((uint)height - area_negra - (uint)pos_y) * (uint)width,1);
					if(example_buffer == null)
						return -1;
					height_restante = height - area_negra_int;
					height_restante = height_restante - pos_y;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)height_restante, 0, 0, (short)width, (short)height_restante);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, (ushort)(area_negra_int + pos_y), (short)width, (short)(height - area_negra_int - pos_y), 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
				}

				// Case 16 paints the whole area black. Every combination of the four tests is
				// matched before the final else, so this branch is taken only when a float test is
				// false both ways, as when factor_zoom is NaN.
				if(caso == 16)
				{
					example_buffer = (byte*)Module1.calloc((uint)(width*height),1);
					if(example_buffer == null)
						return -1;
					m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)height, 0, 0, (short)width, (short)height);
					hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)width, (short)height, 0);
					m_hSrvsink = hsvimg;
					m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
					Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
					Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
					Module1.itx_display_conn(m_hSrvconn);
					if(flag_overlay != 0)
						MostrarInfoOverlay();
					Module1.itx_delete_img_sink(m_hSrvsink);	
					Module1.itx_delete_img_conn(m_hSrvconn);
					Module1.itx_delete_img_src(m_hImgsrc);
				}

				// Releases the last buffer a branch left allocated. The earlier buffers were freed
				// inside the branches before each next calloc.
				if(example_buffer != null)
					Module1.free((void*)example_buffer);					
			return 1;
						
		}							
	}


		/// <summary>
		/// Paints the whole width by height area black with one zeroed 8-bit buffer. It uses the
		/// same create, display and delete sequence and adds the overlay when flag_overlay is
		/// non-zero. Returns -1 if calloc fails, else 1.
		/// </summary>
		public unsafe int MostrarImagenITXNegraTotal(int width,int height)
		{
			unsafe
			{
				// width*height is multiplied as int before the uint cast, so 1024 by 768 asks for
				// 786432 zeroed bytes.
				byte* example_buffer = (byte*)Module1.calloc((uint)(width*height),1);
				if(example_buffer == null)
					return -1;
				sinkimg* hsvimg;				
				m_hImgsrc = Module1.itx_create_host_img_src(0, example_buffer, 8, (ushort)width, (ushort)height, 0, 0, (short)width, (short)height);
				hsvimg = Module1.itx_create_win_img_sink(handle_ventana, 8, 0, 0, (short)width, (short)height, 0);
				m_hSrvsink = hsvimg;
				m_hSrvconn = Module1.itx_create_img_conn(m_hImgsrc, hsvimg);	
				Module1.itx_set_host_img_src_addr(m_hImgsrc, example_buffer);
				Module1.itx_set_display_zoom_img_conn(m_hSrvconn, 1, 1);
				Module1.itx_display_conn(m_hSrvconn);
				if(flag_overlay != 0)
					MostrarInfoOverlay();

				Module1.itx_delete_img_sink(m_hSrvsink);	
				Module1.itx_delete_img_conn(m_hSrvconn);
				Module1.itx_delete_img_src(m_hImgsrc);
				Module1.free((void*)example_buffer);					
			}
			return 1;
		}


		/// <summary>
		/// Reinterprets the incoming pointer as the window handle that all later sinks draw into.
		/// No check is made, so it should be set before any drawing method runs.
		/// </summary>
		public unsafe void SetHandleVentana(int* puntero_ventana)
		{
			handle_ventana = (HWND__*) puntero_ventana;
		}
		/// <summary>
		/// Stores the caller's pointer itself. LiberarMemoria frees it later, and the LUT methods
		/// index it with any byte value.
		/// </summary>
		public unsafe void SetLUT(byte * puntero_LUT)
		{
			LUT = puntero_LUT;			
		}
		/// <summary>
		/// Zoom that MostrarImagenITXNegra applies to the image size. Left at 0, it makes the image
		/// size zero, so every layout treats the whole area as uncovered.
		/// </summary>
		public void SetFactorZoom(float f_zoom)
		{
			factor_zoom = f_zoom;			
		}
		public void SetWidthVentana(int width)
		{
			width_ventana = width;
		}
		public void SetHeightVentana(int height)
		{
			height_ventana = height;
		}
		public void SetFactorFiltro(int f_filtro)
		{
			factor_filtro = f_filtro;
		}
		/// <summary>
		/// Horizontal image offset, which MostrarImagenITXNegra tests against 0 for a left gap and,
		/// after adding the scaled width, against the area width.
		/// </summary>
		public void SetCorrimientoImagenX(int x0)
		{
			pos_x = x0;
		}
		/// <summary>
		/// Vertical image offset, tested the same way against 0 for a top gap and against the area
		/// height.
		/// </summary>
		public void SetCorrimientoImagenY(int y0)
		{
			pos_y = y0;
		}
		/// <summary>
		/// Copies nine null-terminated strings into the preallocated header buffers, truncating
		/// each to its buffer size minus one and always writing a terminator. Each target is
		/// checked just before its copy, and the method returns -1 at the first null one with the
		/// earlier fields already copied; otherwise it returns 1. The arguments are dereferenced
		/// without a check, so each must point to a terminated string.
		/// </summary>
		public unsafe int SetDatosBasicosDicom(sbyte * ModeloEquipo,sbyte * IdEstudio,
		sbyte * NumSerie,sbyte * NombreInstituto,sbyte * NombrePaciente,sbyte * FechaEstudio,
		sbyte * ResolucionImagen,sbyte *Descripcion,sbyte *HoraImagen)
		{
			unsafe
			{				
				int a;
				a=0;
				if(modelo_equipo == null)
				{
					return -1;
				}
				// Stops at 149 characters for the 150-byte buffer, so a 200-character model name
				// keeps its first 149 characters and the terminator lands at index 149.
				while(*ModeloEquipo != 0 && a < 149)
				{
					*(modelo_equipo+a) = *ModeloEquipo;
					ModeloEquipo = ModeloEquipo + 1;						
					a = a+1;						
				}
				*(modelo_equipo + a) = 0;		
				/************ID ESTUDIO***************/	
				a=0;
				if(id_estudio == null)
				{
					return -1;
				}
				while(*IdEstudio != 0 && a < 149)
				{
					*(id_estudio+a) = *IdEstudio;
					IdEstudio = IdEstudio + 1;						
					a = a + 1;						
				}
				*(id_estudio + a) = 0;						
				/*******NUM SERIE******/
				a=0;
				if(num_serie == null)
				{
					return -1;
				}
				while(*NumSerie != 0 && a < 149)
				{
					*(num_serie + a) = *NumSerie;
					NumSerie = NumSerie + 1;
					a = a+1;
				}
				*(num_serie + a) = 0;
				/**NOMBRE DEL INSTITUTO**/
				a=0;
				if(nombre_del_instituto == null)
				{
					return -1;
				}
				while(*NombreInstituto != 0 && a < 149)
				{
					*(nombre_del_instituto +a) = *NombreInstituto;
					NombreInstituto = NombreInstituto + 1;
					a=a+1;
				}
				*(nombre_del_instituto + a) = 0;				
				/******NOMBRE PACIENTE****/
				a=0;
				if(nombre_paciente == null)
				{
					return -1;
				}
				while(*NombrePaciente != 0 && a < 149)
				{
					*(nombre_paciente + a) = *NombrePaciente;
					NombrePaciente = NombrePaciente + 1;
					a = a+1;
				}
				*(nombre_paciente +a) = 0;
				/*****FECHA ESUIDIO****/
				a=0;
				if(fecha_estudio == null)
				{
					return -1;
				}
				// The limit of 14 fits the 15-byte date buffer, so an 8-character date is copied
				// whole.
				while(*FechaEstudio != 0 && a < 14)
				{
					*(fecha_estudio + a) = *FechaEstudio;
					FechaEstudio = FechaEstudio + 1;
					a = a + 1;
				}
				*(fecha_estudio + a) = 0;				
				/***RESUOLUCION IMAGEN***/				
				a=0;
				if(resolucion_imagen == null)
				{
					return -1;
				}				
				while(*ResolucionImagen != 0 && a < 14)
				{
					*(resolucion_imagen + a) = *ResolucionImagen;
					ResolucionImagen = ResolucionImagen + 1;
					a = a + 1;
				}
				*(resolucion_imagen + a) = 0;
				/*****DESCRIPCION********/
				a=0;
				if(description_serie == null)
				{
					return -1;
				}
				// The limit of 49 fits the 50-byte description buffer.
				while(*Descripcion != 0 && a < 49)
				{
					*(description_serie + a) = *Descripcion;
					Descripcion = Descripcion + 1;
					a=a+1;
				}
				*(description_serie + a) = 0;
				/******IMAGE TIME*******/
				a=0;
				if(image_time == null)
				{
					return -1;
				}
				// The limit of 9 fits the 10-byte time buffer; a longer time string is cut after 9
				// characters.
				while(*HoraImagen != 0 && a < 9)
				{
					*(image_time + a) = *HoraImagen;
					HoraImagen = HoraImagen + 1;
					a = a+1;
				}
				*(image_time + a) = 0;
			}			

			return 1;
		}
		/// <summary>
		/// Uses the same copy scheme for the five resonator fields. The limit is 9 for the 10-byte
		/// buffers and 24 for the 25-byte coil name and slice thickness. It returns -1 at the first
		/// null target and 1 on success.
		/// </summary>
		public unsafe int SetDatosResonadorDicom(sbyte *EchoTrain,sbyte *RepititionTime,sbyte *EchoTime,sbyte *ReceiveCoilName,sbyte*SliceThickness)
		{
			unsafe
			{
				int a;
				a=0;
				if(echo_train == null)
				{
					return -1;
				}
				while(*EchoTrain != 0 && a < 9)
				{
					*(echo_train + a) = *EchoTrain;
					EchoTrain = EchoTrain + 1;
					a = a+1;
				}
				*(echo_train + a) = 0;
				a=0;
				if(repetition_time == null)
				{
					return -1;
				}
				while(*RepititionTime != 0 && a < 9)
				{
					*(repetition_time + a) = *RepititionTime;
					RepititionTime = RepititionTime + 1;
					a=a+1;
				}
				*(repetition_time + a) = 0;
				a=0;
				if(echo_time == null)
				{
					return -1;
				}
				while(*EchoTime != 0 && a < 9)
				{
					*(echo_time + a) = *EchoTime;
					EchoTime = EchoTime + 1;
					a=a+1;
				}
				*(echo_time + a) = 0;
				a=0;
				if(receive_coil_name == null)
				{
					return -1;
				}
				// The limit of 24 fits the 25-byte buffer.
				while(*ReceiveCoilName != 0 && a < 24)
				{
					*(receive_coil_name + a) = *ReceiveCoilName;
					ReceiveCoilName = ReceiveCoilName + 1;
					a = a+1;
				}
				*(receive_coil_name + a) = 0;
				a=0;
				if(slice_thickness == null)
				{
					return -1;
				}
				while(*SliceThickness != 0 && a < 24)
				{
					*(slice_thickness + a) = *SliceThickness;
					SliceThickness = SliceThickness + 1;
					a=a+1;
				}
				*(slice_thickness + a) = 0;
			}
			return 1;
		}
		public void SetModalidadDicom(byte modalidad)
		{
			modalidad_dicom = modalidad;
		}
		/// <summary>
		/// Non-zero turns on the MostrarInfoOverlay calls inside both drawing methods.
		/// </summary>
		public void SetFlagOverlay(byte flag)
		{
			flag_overlay = flag;
		}
		public void SetFlagSustraccion(byte flag)
		{
			flag_sustraccion = flag;
		}
		public void SetFlagOverlayMediciones(byte flag)
		{
			flag_overlay_mediciones = flag;
		}
		/// <summary>
		/// Maps each of tamanio_imagen bytes of buff_org through LUT into buff_dst, so a source
		/// byte 200 becomes LUT[200]. Does nothing when tamanio_imagen is zero or negative. Both
		/// buffers need tamanio_imagen bytes, and passing the same buffer twice maps it in place.
		/// </summary>
		unsafe private void Aplicar_LUT(byte* buff_dst,byte* buff_org,int tamanio_imagen)
		{
			if(0 < tamanio_imagen)
			{
				byte* dst = buff_dst;				
				// Keeps a single walking pointer: the source byte is read at the same position
				// plus the fixed distance between the two buffers.
				int offset = (int)(buff_org - buff_dst);
				int n;
				n = tamanio_imagen;
				do {
					*dst = *(byte*)((*(dst + offset))+LUT);
					dst = dst + 1;
					n = n - 1;	
				}
				while (n > 0);
			}

		}
		/// <summary>
		/// Subtracts buffer_sustraccion from an 8-bit frame in place, pixel by pixel. It shifts the
		/// difference by 128 so that no change lands mid-table, clamps the result to 0..255 and
		/// maps it through LUT. Both buff_img and buffer_sustraccion need at least tamanio_imagen
		/// bytes.
		/// </summary>
		unsafe private void Sustraccion_8BITS_LUT(byte * buff_img,int tamanio_imagen)
		{
			int pixel_actual = 0;
			if(0 < tamanio_imagen)
			{		
				int buff_tmp;	
				do{
		 			// The raw difference ranges from -255 to 255, so after the shift the value is
		 			// -127 to 383. For example, 100 minus 40 gives 188, which is read as LUT[188].
		 			buff_tmp = (*(byte*)(buff_img+ pixel_actual) - (*(byte*)(buffer_sustraccion+pixel_actual)))+128;//establecida en la simulación 5 al 8 de mayo se usó este valor en lugar 127
		 			// Values outside 0..255 are clamped to the table ends: 10 minus 200 gives -62
		 			// and writes LUT[0]; 250 minus 0 gives 378 and writes LUT[255].
		 			if(buff_tmp > 255)
		 				*(byte*)(buff_img+pixel_actual) = *(LUT+255);
		 			else if(buff_tmp < 0)
		 				*(byte*)(buff_img+pixel_actual) = *LUT;
		 			else
		 				*(byte*)(buff_img+pixel_actual) = *(byte*)((byte)buff_tmp+LUT);
		 			pixel_actual = pixel_actual + 1;		 		
				}while(pixel_actual < tamanio_imagen);
			}	 			 		 
		}

		/// <summary>
		/// 24-bit version: buff_img holds three bytes per pixel and tamanio_imagen counts bytes,
		/// while buffer_sustraccion stays at one byte per pixel. Only the first byte of each triple
		/// enters the difference, and the mapped value is written to all three bytes, giving a grey
		/// result.
		/// </summary>
		unsafe private void Sustraccion_24BITS_LUT(byte * buff_img,int tamanio_imagen)
		{			
			int pixel_actual = 0;
			int buff_tmp;			
			// i indexes the one-byte-per-pixel subtraction buffer and pixel_actual the three-byte
			// frame, so a 100 by 100 frame passes 30000 and reads 10000 mask bytes.
			int i = 0;
			if(0 < tamanio_imagen)
			{				
			do{				
		 		buff_tmp = (*(byte*)(buff_img+ pixel_actual) - (*(byte*)(buffer_sustraccion+ i)))+128;//establecida en la simulación 5 al 8 de mayo se usó este valor en lugar 127				
				// Uses the same clamping to the LUT ends as the 8-bit version.
				if(buff_tmp > 255)								
				{					
					*(byte*)(buff_img+pixel_actual) = *(LUT+255);
		 			*(byte*)(buff_img+pixel_actual + 1) = *(LUT+255);
		 			*(byte*)(buff_img+pixel_actual + 2) = *(LUT+255);
		 		}
		 		else if(buff_tmp < 0)
		 		{					
		 			*(byte*)(buff_img+pixel_actual) = *LUT;
		 			*(byte*)(buff_img+pixel_actual + 1) = *LUT;
		 			*(byte*)(buff_img+pixel_actual + 2) = *LUT;
		 		}
		 		else
		 		{					
		 			byte buf_aux;
		 			buf_aux = (byte)buff_tmp;
		 			*(byte*)(buff_img+pixel_actual) = *(byte*)(buf_aux+LUT);
		 			*(byte*)(buff_img+pixel_actual + 1) = *(byte*)(buf_aux+LUT);
		 			*(byte*)(buff_img+pixel_actual + 2) = *(byte*)(buf_aux+LUT);
		 		}	
		 		i = i + 1;	
		 		pixel_actual = pixel_actual + 3;		 					
			}
			while(pixel_actual < tamanio_imagen);
			}
						 			 		 
		}
		/// <summary>
		/// Expands an 8-bit grey image to 24 bits by writing each source byte three times.
		/// tamanio_imagen counts source pixels, so dst must hold three times as many bytes; source
		/// bytes 10 and 20 become 10,10,10,20,20,20.
		/// </summary>
		unsafe private void Convertir8BitsA24Bits(byte*dst,byte*org,int tamanio_imagen)
		{			
			int pixel_actual = 0;			
			if(0< tamanio_imagen)
			{
				byte * dst_aux;
				// The pointer sits on the middle byte of each output triple, so the writes go to
				// dst_aux - 1, dst_aux and dst_aux + 1.
				dst_aux = dst + 1;
			do{		 		
		 		*(byte*)(dst_aux - 1) = *(byte*)(org+ pixel_actual);
		 		*(byte*)(dst_aux) = *(byte*)(org+ pixel_actual);
		 		*(byte*)(dst_aux + 1) = *(byte*)(org+ pixel_actual);
		 		dst_aux = dst_aux + 3;
				pixel_actual = pixel_actual + 1;
				}
			while(pixel_actual < tamanio_imagen);
			}

		}
		/// <summary>
		/// Builds a 24-bit grey image from two-byte pixels by taking the byte at each odd offset
		/// (1, 3, 5, ...) and writing it three times. tamanio_imagen counts source bytes.
		/// </summary>
		unsafe private void Convertir16BitsA24Bits(byte*dst,byte*org,int tamanio_imagen)
		{			
			if(0 < tamanio_imagen)
			{
			byte* dest;
			byte* orig;
			uint n;
			orig = (org+1);
			dest = dst + 1;
			// The shift binds more loosely than the minus, so this is ((tamanio_imagen - 1) >> 1)
			// + 1, half the size rounded up. A 4-byte source gives 2 pixels and 6 output bytes.
			n = (uint)((tamanio_imagen - 1>>1)+1);
			do{		 		
		 		*(byte*)(dest-1)= *orig;
		 		*(dest) = *orig;
		 		*(dest + 1) = *orig;
		 		dest = dest + 3;
		 		orig = orig + 2;				
		 		n = (n-1);
				}while(n > 0);
			}
		}

		/// <summary>
		/// Frees native memory only when called with true, as Dispose() does; a false argument
		/// releases nothing.
		/// </summary>
		protected virtual void Dispose (bool b) {				
			if (b)
				LiberarMemoria ();
		}

		public void Dispose ()
		{
			Dispose (true);
			// Called after the memory has been released, so the runtime does not finalize this
			// object later.
			GC.SuppressFinalize (this);
		}
	}
}
