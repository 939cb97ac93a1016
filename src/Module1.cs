/*
 * Declares the native functions that ProcesarImagenes calls through P/Invoke: C runtime
 * allocation, and the ITX calls that build an image source over a host memory buffer and a sink on
 * a window, join the two in a connection, and then zoom and display that connection or delete its
 * parts. The connection call takes a source and a sink, so both must exist before it.
 */
using System.Runtime.InteropServices;

namespace ProcesamientoImagenes {
	// Opaque handles of the ITX imaging/display library.
	struct sinkimg {}
	struct srcimg {}
	struct connimg {}
	struct imgsvr {}
	struct HWND__ {}

	// The module's imported functions: the C runtime and the ITX library.
	unsafe static class Module1 {
		/// <summary>
		/// malloc, calloc and free all come from msvcrt, so a block from malloc or calloc must be
		/// released with this free and not with a Marshal method.
		/// </summary>
		[DllImport ("msvcrt")]
		public static extern void* malloc(nuint tamanio);
		[DllImport ("msvcrt")]
		public static extern void* calloc(nuint cantidad, nuint tamanio);
		[DllImport ("msvcrt")]
		public static extern void free(void* ptr);

		[DllImport ("itx")]
		public static extern srcimg* itx_create_host_img_src(int opciones, byte* direccion, int bits, ushort width, ushort height, int x0, int y0, short dx, short dy);
		[DllImport ("itx")]
		public static extern sinkimg* itx_create_win_img_sink(HWND__* ventana, int bits, ushort x, ushort y, short dx, short dy, int opciones);
		[DllImport ("itx")]
		public static extern connimg* itx_create_img_conn(srcimg* fuente, sinkimg* destino);
		/// <summary>
		/// Takes an existing source and a new buffer address, so a source can be pointed at other
		/// pixel data without creating it again.
		/// </summary>
		[DllImport ("itx")]
		public static extern void itx_set_host_img_src_addr(srcimg* fuente, byte* direccion);
		[DllImport ("itx")]
		public static extern void itx_set_display_zoom_img_conn(connimg* conexion, int zoom_x, int zoom_y);
		[DllImport ("itx")]
		public static extern void itx_display_conn(connimg* conexion);
		[DllImport ("itx")]
		public static extern void itx_delete_img_sink(sinkimg* destino);
		[DllImport ("itx")]
		public static extern void itx_delete_img_conn(connimg* conexion);
		[DllImport ("itx")]
		public static extern void itx_delete_img_src(srcimg* fuente);
	}
}
