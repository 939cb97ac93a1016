/*
 * Stand-in for the vendor's ITX imaging/display library, which is not to be had here.
 * It holds only the nine functions that ProcesamientoImagenes calls. A source is a host
 * 8-bit buffer with its width and height and the region (x0, y0, dx, dy) to show; a window
 * sink is a window and a rectangle (x, y, dx, dy) in it; a connection joins the two with a
 * zoom that is 1:1 until set. itx_display_conn draws the region's grey pixels, zoomed, into
 * the sink's rectangle with Xlib (the window handle is an X window id), clipped to that
 * rectangle, and then XSyncs.
 */
#include <stdlib.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

typedef struct {
	unsigned char *direccion;
	int width, height, x0, y0, dx, dy;
} srcimg;

typedef struct {
	Window ventana;
	int x, y, dx, dy;
} sinkimg;

typedef struct {
	srcimg *fuente;
	sinkimg *destino;
	int zoom_x, zoom_y;
} connimg;

static Display *pantalla;

srcimg *itx_create_host_img_src(int opciones, unsigned char *direccion, int bits, unsigned short width,
	unsigned short height, int x0, int y0, short dx, short dy)
{
	srcimg *fuente = malloc(sizeof(srcimg));
	if (fuente == NULL)
		return NULL;
	fuente->direccion = direccion;
	fuente->width = width;
	fuente->height = height;
	fuente->x0 = x0;
	fuente->y0 = y0;
	fuente->dx = dx;
	fuente->dy = dy;
	return fuente;
}

sinkimg *itx_create_win_img_sink(void *ventana, int bits, unsigned short x, unsigned short y, short dx, short dy,
	int opciones)
{
	sinkimg *destino = malloc(sizeof(sinkimg));
	if (destino == NULL)
		return NULL;
	destino->ventana = (Window)ventana;
	destino->x = x;
	destino->y = y;
	destino->dx = dx;
	destino->dy = dy;
	return destino;
}

connimg *itx_create_img_conn(srcimg *fuente, sinkimg *destino)
{
	connimg *conexion = malloc(sizeof(connimg));
	if (conexion == NULL)
		return NULL;
	conexion->fuente = fuente;
	conexion->destino = destino;
	conexion->zoom_x = 1;
	conexion->zoom_y = 1;
	return conexion;
}

void itx_set_host_img_src_addr(srcimg *fuente, unsigned char *direccion)
{
	fuente->direccion = direccion;
}

void itx_set_display_zoom_img_conn(connimg *conexion, int zoom_x, int zoom_y)
{
	conexion->zoom_x = zoom_x;
	conexion->zoom_y = zoom_y;
}

void itx_display_conn(connimg *conexion)
{
	srcimg *f = conexion->fuente;
	sinkimg *d = conexion->destino;
	int dx = d->dx, dy = d->dy, i, j;
	/* The region, kept inside the buffer and zoomed, is clipped to the sink's rectangle. */
	int fdx = f->dx < f->width - f->x0 ? f->dx : f->width - f->x0;
	int fdy = f->dy < f->height - f->y0 ? f->dy : f->height - f->y0;
	XImage *imagen;
	GC gc;

	if (fdx * conexion->zoom_x < dx)
		dx = fdx * conexion->zoom_x;
	if (fdy * conexion->zoom_y < dy)
		dy = fdy * conexion->zoom_y;
	if (dx <= 0 || dy <= 0)
		return;
	if (pantalla == NULL && (pantalla = XOpenDisplay(NULL)) == NULL)
		return;
	imagen = XCreateImage(pantalla, DefaultVisual(pantalla, DefaultScreen(pantalla)),
		DefaultDepth(pantalla, DefaultScreen(pantalla)), ZPixmap, 0, NULL, dx, dy, 32, 0);
	if (imagen == NULL)
		return;
	imagen->data = malloc((size_t)imagen->bytes_per_line * dy);
	if (imagen->data != NULL) {
		for (j = 0; j < dy; j++)
			for (i = 0; i < dx; i++) {
				unsigned long gris = f->direccion[(size_t)(f->y0 + j / conexion->zoom_y) * f->width + f->x0 + i / conexion->zoom_x];
				XPutPixel(imagen, i, j, gris << 16 | gris << 8 | gris);
			}
		gc = XCreateGC(pantalla, d->ventana, 0, NULL);
		XPutImage(pantalla, d->ventana, gc, imagen, 0, 0, d->x, d->y, dx, dy);
		XFreeGC(pantalla, gc);
		XSync(pantalla, False);
	}
	XDestroyImage(imagen);
}

void itx_delete_img_sink(sinkimg *destino)
{
	free(destino);
}

void itx_delete_img_conn(connimg *conexion)
{
	free(conexion);
}

void itx_delete_img_src(srcimg *fuente)
{
	free(fuente);
}
