/*
 * NativeFilterImpl: the native functions that the managed code calls through
 * [DllImport("NativeFilterImpl.dll")] (Mono loads libNativeFilterImpl.so for that name).
 *
 * Callers: BRARERIX.Image ColorConvertImpl (the 13 converters, reached through the converter
 * selector), ImageSource BitmapImageSource (GetCPUFeatures) and PluginAviCapture AviThread
 * (fillBuffer). Every converter gives the same bytes as its managed twin in ColorConvertImpl.cs,
 * including the row order (which twin flips the rows and which does not) and the bytes it leaves
 * untouched, so the optimisation level the selector picks never changes the output.
 *
 * The colour arithmetic is the one of BRARERIX.Image.Algorithm: full-range BT.601 in 8.8 fixed
 * point with arithmetic right shifts, clipped to the component range.
 *
 * Every converter is a plain C row loop. The exports whose names end in _sse2, _sse4_1 or _sse4
 * keep those names because the managed code calls them by name; they run plain C loops like the
 * others, and the cpu_features argument of the YUV16planar converters is not used. Only
 * GetCPUFeatures is x86-specific (cpuid); on other CPUs it reports no features.
 *
 * Build: gcc -O2 -shared -fPIC -o libNativeFilterImpl.so NativeFilterImpl.c (no -m flags needed).
 */

#include <stdint.h>
#include <stddef.h>
#include <string.h>

#if defined(__x86_64__) || defined(__i386__)
#define NFI_X86 1
#include <cpuid.h>
#else
#define NFI_X86 0
#endif

#define EXPORT __attribute__((visibility("default")))

/* GetCPUFeatures bits; 0x3f = all of them, the value ColorConvertImpl passes as cpu_features. */
#define CPU_SSE    0x01
#define CPU_SSE2   0x02
#define CPU_SSE3   0x04
#define CPU_SSSE3  0x08
#define CPU_SSE4_1 0x10
#define CPU_SSE4_2 0x20

/*
 * An image buffer, passed by value. Same layout as BRARERIX.Image.img_descriptor (sequential:
 * IntPtr data, int width, int height, int pitch, int type, int size).
 */
typedef struct img_descriptor
{
    void* data;     /* first byte of row 0 */
    int width;      /* pixels per row */
    int height;     /* rows */
    int pitch;      /* bytes from one row to the next (may be negative) */
    int type;       /* BRARERIX.Image.ImageType value */
    int size;       /* bytes of the whole buffer */
} img_descriptor;

static inline uint8_t* row_ptr(void* base, int pitch, int y)
{
    return (uint8_t*)base + (ptrdiff_t)pitch * y;
}

static inline int clip(int value, int min, int max)
{
    return value < min ? min : (value > max ? max : value);
}

/* Algorithm.conv_to_yuv: 8-bit R, G, B to Y 0..255 and U, V around 128. */
static inline void rgb_to_yuv(int r, int g, int b, int* y, int* u, int* v)
{
    *y = clip((77 * r + 150 * g + 29 * b + 128) >> 8, 0, 255);
    *u = clip(((-43 * r - 85 * g + 128 * b + 128) >> 8) + 128, 0, 255);
    *v = clip(((128 * r - 107 * g - 21 * b + 128) >> 8) + 128, 0, 255);
}

/* Algorithm.conv_to_rgb: the inverse of rgb_to_yuv, 0..255. */
static inline void yuv_to_rgb(int y, int u, int v, int* r, int* g, int* b)
{
    int d = u - 128, e = v - 128;
    *r = clip(y + ((359 * e + 128) >> 8), 0, 255);
    *g = clip(y + ((-88 * d - 183 * e + 128) >> 8), 0, 255);
    *b = clip(y + ((454 * d + 128) >> 8), 0, 255);
}

/* Algorithm.conv_to_rgb64: the same on 16-bit values, U and V around 32768, 0..65535. */
static inline void yuv_to_rgb64(int y, int u, int v, int* r, int* g, int* b)
{
    int d = u - 32768, e = v - 32768;
    *r = clip(y + ((359 * e + 128) >> 8), 0, 65535);
    *g = clip(y + ((-88 * d - 183 * e + 128) >> 8), 0, 65535);
    *b = clip(y + ((454 * d + 128) >> 8), 0, 65535);
}

/* ---------------------------------------------------------------------------------------------
 * Plain row functions. Each converts pixels x0..w-1 of one row.
 * ------------------------------------------------------------------------------------------- */

/* YUV32 (Y,U,V,x) to RGB32 (B,G,R,255), as ColorYUV.FromYUV + conv_to_rgb + ColorRGB.Store. */
static void row_yuv32_to_rgb32(uint8_t* d, const uint8_t* s, int x0, int w)
{
    for (int x = x0; x < w; x++)
    {
        int r, g, b;
        yuv_to_rgb(s[x * 4], s[x * 4 + 1], s[x * 4 + 2], &r, &g, &b);
        d[x * 4] = (uint8_t)b;
        d[x * 4 + 1] = (uint8_t)g;
        d[x * 4 + 2] = (uint8_t)r;
        d[x * 4 + 3] = 255;
    }
}

/* RGB32 to YUV32 (Y,U,V,0), as conv_to_yuv + ColorYUV.Store. */
static void row_rgb32_to_yuv32(uint8_t* d, const uint8_t* s, int x0, int w)
{
    for (int x = x0; x < w; x++)
    {
        int y, u, v;
        rgb_to_yuv(s[x * 4 + 2], s[x * 4 + 1], s[x * 4], &y, &u, &v);
        d[x * 4] = (uint8_t)y;
        d[x * 4 + 1] = (uint8_t)u;
        d[x * 4 + 2] = (uint8_t)v;
        d[x * 4 + 3] = 0;
    }
}

/* RGB32 to one row of each of the three 8-bit planes. */
static void row_rgb32_to_planes8(uint8_t* yp, uint8_t* up, uint8_t* vp, const uint8_t* s, int x0, int w)
{
    for (int x = x0; x < w; x++)
    {
        int y, u, v;
        rgb_to_yuv(s[x * 4 + 2], s[x * 4 + 1], s[x * 4], &y, &u, &v);
        yp[x] = (uint8_t)y;
        up[x] = (uint8_t)u;
        vp[x] = (uint8_t)v;
    }
}

/* One row of each 8-bit plane to RGB32 (B,G,R,255). */
static void row_planes8_to_rgb32(uint8_t* d, const uint8_t* yp, const uint8_t* up, const uint8_t* vp, int x0, int w)
{
    for (int x = x0; x < w; x++)
    {
        int r, g, b;
        yuv_to_rgb(yp[x], up[x], vp[x], &r, &g, &b);
        d[x * 4] = (uint8_t)b;
        d[x * 4 + 1] = (uint8_t)g;
        d[x * 4 + 2] = (uint8_t)r;
        d[x * 4 + 3] = 255;
    }
}

/* One row of each 16-bit plane, reduced to 8 bits (sample / 256), to B,G,R[,255]. */
static void row_planes16_to_rgb8(uint8_t* d, int bytes_per_pixel, const uint16_t* yp, const uint16_t* up, const uint16_t* vp, int x0, int w)
{
    for (int x = x0; x < w; x++)
    {
        int r, g, b;
        uint8_t* p = d + x * bytes_per_pixel;
        yuv_to_rgb(yp[x] >> 8, up[x] >> 8, vp[x] >> 8, &r, &g, &b);
        p[0] = (uint8_t)b;
        p[1] = (uint8_t)g;
        p[2] = (uint8_t)r;
        if (bytes_per_pixel == 4)
            p[3] = 255;
    }
}

/* One row of each 16-bit plane to RGB64 (B,G,R,65535 as ushort). */
static void row_planes16_to_rgb64(uint16_t* d, const uint16_t* yp, const uint16_t* up, const uint16_t* vp, int x0, int w)
{
    for (int x = x0; x < w; x++)
    {
        int r, g, b;
        yuv_to_rgb64(yp[x], up[x], vp[x], &r, &g, &b);
        d[x * 4] = (uint16_t)b;
        d[x * 4 + 1] = (uint16_t)g;
        d[x * 4 + 2] = (uint16_t)r;
        d[x * 4 + 3] = 65535;
    }
}

/* ---------------------------------------------------------------------------------------------
 * Exported functions.
 * ------------------------------------------------------------------------------------------- */

/* The SIMD extensions this CPU has: bit0 SSE, 1 SSE2, 2 SSE3, 3 SSSE3, 4 SSE4.1, 5 SSE4.2. */
EXPORT unsigned int GetCPUFeatures(void)
{
    unsigned int features = 0;
#if NFI_X86
    unsigned int a, b, c, d;
    if (!__get_cpuid(1, &a, &b, &c, &d))
        return 0;
    if (d & bit_SSE) features |= CPU_SSE;
    if (d & bit_SSE2) features |= CPU_SSE2;
    if (c & bit_SSE3) features |= CPU_SSE3;
    if (c & bit_SSSE3) features |= CPU_SSSE3;
    if (c & bit_SSE4_1) features |= CPU_SSE4_1;
    if (c & bit_SSE4_2) features |= CPU_SSE4_2;
#endif
    return features;
}

/* Copies height rows from src to dst, the smaller of the two strides in bytes each. */
EXPORT void fillBuffer(uint8_t* src, uint8_t* dst, int width, int height, int srcStride, int dstStride)
{
    int bytes = srcStride < dstStride ? srcStride : dstStride;
    for (int y = 0; y < height; y++)
        memcpy(row_ptr(dst, dstStride, y), row_ptr(src, srcStride, y), (size_t)bytes);
}

/* Twin: Convert_Y800_to_Y16_csharp. dst = src << 8, rows in order. */
EXPORT void transform_Y800_to_Y16_sse2(img_descriptor dst, img_descriptor src)
{
    for (int y = 0; y < src.height; y++)
    {
        const uint8_t* s = row_ptr(src.data, src.pitch, y);
        uint16_t* d = (uint16_t*)row_ptr(dst.data, dst.pitch, y);
        for (int x = 0; x < src.width; x++)
            d[x] = (uint16_t)(s[x] << 8);
    }
}

/* Twin: Convert_RGB64_to_RGB32_csharp. High byte of B, G, R; rows in order; 4th byte untouched. */
EXPORT void transform_RGB64_to_RGB32_sse2(img_descriptor dst, img_descriptor src)
{
    for (int y = 0; y < src.height; y++)
    {
        const uint16_t* s = (const uint16_t*)row_ptr(src.data, src.pitch, y);
        uint8_t* d = row_ptr(dst.data, dst.pitch, y);
        for (int x = 0; x < src.width; x++)
        {
            d[x * 4] = (uint8_t)(s[x * 4] >> 8);
            d[x * 4 + 1] = (uint8_t)(s[x * 4 + 1] >> 8);
            d[x * 4 + 2] = (uint8_t)(s[x * 4 + 2] >> 8);
        }
    }
}

/* Twin: Convert_RGB32_to_Y800_csharp. Luma; destination row i from source row height-1-i. */
EXPORT void transform_RGB32to_y800_c(img_descriptor dst, img_descriptor src)
{
    for (int i = 0; i < src.height; i++)
    {
        const uint8_t* s = row_ptr(src.data, src.pitch, src.height - 1 - i);
        uint8_t* d = row_ptr(dst.data, dst.pitch, i);
        for (int x = 0; x < src.width; x++)
            d[x] = (uint8_t)clip((77 * s[x * 4 + 2] + 150 * s[x * 4 + 1] + 29 * s[x * 4] + 128) >> 8, 0, 255);
    }
}

/* Twin: Convert_YUV32_to_RGB32_csharp. Source row i to destination row lines-1-i. */
EXPORT void transform_YUV32_to_RGB32_c0(void* dest_ptr, int dest_pitch, void* src_ptr, int src_pitch, int pixel_per_line, int lines)
{
    for (int i = 0; i < lines; i++)
        row_yuv32_to_rgb32(row_ptr(dest_ptr, dest_pitch, lines - 1 - i), row_ptr(src_ptr, src_pitch, i), 0, pixel_per_line);
}

/* Twin: Convert_RGB32_to_YUV_csharp. Source row i to destination row lines-1-i. */
EXPORT void transform_RGB32_to_YUV32_c0(void* dest_ptr, int dest_pitch, void* src_ptr, int src_pitch, int pixel_per_line, int lines)
{
    for (int i = 0; i < lines; i++)
        row_rgb32_to_yuv32(row_ptr(dest_ptr, dest_pitch, lines - 1 - i), row_ptr(src_ptr, src_pitch, i), 0, pixel_per_line);
}

EXPORT void transform_RGB32_to_YUV32_sse4_1(void* dest_ptr, int dest_pitch, void* src_ptr, int src_pitch, int pixel_per_line, int lines)
{
    for (int i = 0; i < lines; i++)
    {
        uint8_t* d = row_ptr(dest_ptr, dest_pitch, lines - 1 - i);
        const uint8_t* s = row_ptr(src_ptr, src_pitch, i);
        row_rgb32_to_yuv32(d, s, 0, pixel_per_line);
    }
}

EXPORT void transform_YUV32_to_RGB32_sse4_1(void* dest_ptr, int dest_pitch, void* src_ptr, int src_pitch, int pixel_per_line, int lines)
{
    for (int i = 0; i < lines; i++)
    {
        uint8_t* d = row_ptr(dest_ptr, dest_pitch, lines - 1 - i);
        const uint8_t* s = row_ptr(src_ptr, src_pitch, i);
        row_yuv32_to_rgb32(d, s, 0, pixel_per_line);
    }
}

/*
 * Twin: Convert_YUV8planar_to_RGB32_csharp. Planes of pixel_per_line * lines bytes back to back;
 * plane row y to destination row lines-1-y.
 */
EXPORT void transform_YUV8planar_to_RGB32_sse2(void* dest_ptr, int dest_pitch, void* src_ptr, int pixel_per_line, int lines)
{
    size_t plane = (size_t)pixel_per_line * lines;
    const uint8_t* yp = (const uint8_t*)src_ptr;
    for (int y = 0; y < lines; y++)
    {
        const uint8_t* yl = yp + (size_t)pixel_per_line * y;
        const uint8_t* ul = yl + plane;
        const uint8_t* vl = ul + plane;
        uint8_t* d = row_ptr(dest_ptr, dest_pitch, lines - 1 - y);
        row_planes8_to_rgb32(d, yl, ul, vl, 0, pixel_per_line);
    }
}

/*
 * Twin: Convert_RGB32_to_YUV8planar_csharp. The source pitch is pixel_per_line * 4, read from the
 * bottom row up; the planes are packed (pixel_per_line per row), so dest_pitch is not needed.
 */
EXPORT void transform_RGB32_to_YUV8planar_sse4(void* dest_ptr, int dest_pitch, void* src_ptr, int pixel_per_line, int lines)
{
    size_t plane = (size_t)pixel_per_line * lines;
    for (int y = 0; y < lines; y++)
    {
        const uint8_t* s = row_ptr(src_ptr, pixel_per_line * 4, lines - 1 - y);
        uint8_t* yl = (uint8_t*)dest_ptr + (size_t)pixel_per_line * y;
        uint8_t* ul = yl + plane;
        uint8_t* vl = ul + plane;
        row_rgb32_to_planes8(yl, ul, vl, s, 0, pixel_per_line);
    }
}

/* Twin: Convert_RGB32_to_YUV8planar_csharp. */
EXPORT void transform_RGB32_to_YUV8planar_c(img_descriptor dst, img_descriptor src)
{
    size_t plane = (size_t)dst.width * dst.height;
    for (int y = 0; y < src.height; y++)
    {
        const uint8_t* s = row_ptr(src.data, src.pitch, src.height - 1 - y);
        uint8_t* yl = (uint8_t*)dst.data + (size_t)dst.width * y;
        row_rgb32_to_planes8(yl, yl + plane, yl + 2 * plane, s, 0, src.width);
    }
}

/*
 * The three 16-bit planes of src (width * height samples each, rows of width samples), and the
 * plane rows of image row y.
 */
static inline void planes16(const img_descriptor* src, int y, const uint16_t** yl, const uint16_t** ul, const uint16_t** vl)
{
    size_t plane = (size_t)src->width * src->height;
    *yl = (const uint16_t*)src->data + (size_t)src->width * y;
    *ul = *yl + plane;
    *vl = *ul + plane;
}

/* The 8-bit B,G,R(,A) rows of the planes, bpp bytes a pixel, plane row y to destination row
 * height-1-y when bottom_up, else to row y. */
static void planes16_to_rgb8(img_descriptor dst, img_descriptor src, int bpp, int bottom_up)
{
    for (int y = 0; y < src.height; y++)
    {
        const uint16_t *yl, *ul, *vl;
        uint8_t* d = row_ptr(dst.data, dst.pitch, bottom_up ? dst.height - 1 - y : y);
        planes16(&src, y, &yl, &ul, &vl);
        row_planes16_to_rgb8(d, bpp, yl, ul, vl, 0, src.width);
    }
}

/*
 * Twin: Convert_YUV16planar_to_RGB32_csharp. Samples / 256, plane row y to destination row
 * height-1-y. cpu_features is not used.
 */
EXPORT void transform_YUV16planar_to_RGB32(img_descriptor dst, img_descriptor src, int cpu_features)
{
    planes16_to_rgb8(dst, src, 4, 1);
}

/*
 * No managed twin: the RGB32 version with 3-byte B,G,R pixels. RGB24, like the planes, is stored
 * top-down (the RGB32 to RGB24 twin flips), so plane row y goes to destination row y.
 */
EXPORT void transform_YUV16planar_to_RGB24(img_descriptor dst, img_descriptor src, int cpu_features)
{
    planes16_to_rgb8(dst, src, 3, 0);
}

/* Twin: Convert_YUV16planar_to_RGB64_csharp. 16-bit arithmetic, row y to row height-1-y. */
EXPORT void transform_YUV16planar_to_RGB64(img_descriptor dst, img_descriptor src, int cpu_features)
{
    for (int y = 0; y < src.height; y++)
    {
        const uint16_t *yl, *ul, *vl;
        uint16_t* d = (uint16_t*)row_ptr(dst.data, dst.pitch, dst.height - 1 - y);
        planes16(&src, y, &yl, &ul, &vl);
        row_planes16_to_rgb64(d, yl, ul, vl, 0, src.width);
    }
}
