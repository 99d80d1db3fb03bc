// Pixel routines that the library imports from "CoreGraphics.Native.dll". Images are premultiplied
// PArgb32bpp (bytes blue, green, red, alpha) unless a routine says otherwise; cbScan is the byte
// distance from one row to the next. Each routine returns 1 on success and 0 on bad arguments.
#include <algorithm>
#include <cmath>
#include <cstdint>
#include <vector>

struct ARGBPACKED
{
	uint8_t b, g, r, a;
};

static uint8_t ToByte(double v)
{
	return (uint8_t)(std::min(255.0, std::max(0.0, v)) + 0.5);
}

// Normalized Gaussian weights from -radius to radius; a deviation of zero or less leaves values as
// they are.
static std::vector<float> Kernel(double stddev, int& radius)
{
	radius = stddev > 0 ? (int)std::ceil(3.0 * stddev) : 0;
	std::vector<float> k(2 * radius + 1);
	double sum = 0;
	for (int i = -radius; i <= radius; i++)
	{
		k[i + radius] = radius ? (float)std::exp(-i * i / (2.0 * stddev * stddev)) : 1.0f;
		sum += k[i + radius];
	}
	for (float& w : k)
	{
		w = (float)(w / sum);
	}
	return k;
}

// Separable blur of channels values a pixel: rows into temp (floats), then columns back into the
// image. Pixels outside the image count as zero. The deviation of row y is adx[y] when adx is given,
// of column x ady[x].
template <typename Read, typename Write>
static int Blur(int width, int height, int channels, float* temp, int cbTemp, double dx, double dy, const double* adx, const double* ady, Read read, Write write)
{
	if (width <= 0 || height <= 0 || (long long)cbTemp < (long long)width * height * channels * (long long)sizeof(float))
	{
		return 0;
	}
	int radius;
	for (int y = 0; y < height; y++)
	{
		std::vector<float> k = Kernel(adx ? adx[y] : dx, radius);
		for (int x = 0; x < width; x++)
		{
			for (int c = 0; c < channels; c++)
			{
				float sum = 0;
				for (int i = std::max(-radius, -x); i <= std::min(radius, width - 1 - x); i++)
				{
					sum += k[i + radius] * read(x + i, y, c);
				}
				temp[((long long)y * width + x) * channels + c] = sum;
			}
		}
	}
	for (int x = 0; x < width; x++)
	{
		std::vector<float> k = Kernel(ady ? ady[x] : dy, radius);
		for (int y = 0; y < height; y++)
		{
			for (int c = 0; c < channels; c++)
			{
				float sum = 0;
				for (int i = std::max(-radius, -y); i <= std::min(radius, height - 1 - y); i++)
				{
					sum += k[i + radius] * temp[((long long)(y + i) * width + x) * channels + c];
				}
				write(x, y, c, sum);
			}
		}
	}
	return 1;
}

extern "C" {

// Blurs all four channels; cbPixel is 4 for PArgb32bpp and 16 for PArgbFloat. temp holds at least
// four floats a pixel.
int GaussianBlur(uint8_t* ptr, int cbScan, int cbPixel, int width, int height, float* temp, int cbTemp, double dx, double dy, const double* adx, const double* ady)
{
	if (cbPixel == 4)
	{
		return Blur(width, height, 4, temp, cbTemp, dx, dy, adx, ady,
			[=](int x, int y, int c) { return (float)ptr[(long long)y * cbScan + x * 4 + c]; },
			[=](int x, int y, int c, float v) { ptr[(long long)y * cbScan + x * 4 + c] = ToByte(v); });
	}
	if (cbPixel == 16)
	{
		return Blur(width, height, 4, temp, cbTemp, dx, dy, adx, ady,
			[=](int x, int y, int c) { return ((float*)(ptr + (long long)y * cbScan + x * 16))[c]; },
			[=](int x, int y, int c, float v) { ((float*)(ptr + (long long)y * cbScan + x * 16))[c] = v; });
	}
	return 0;
}

// Blurs the byte at ptr in each pixel (pixels cbPixel bytes apart) and stores it as
// value * dScale + dOffset, within 0..255. temp holds at least one float a pixel.
int GaussianBlurMask(uint8_t* ptr, int cbScan, int cbPixel, int width, int height, float* temp, int cbTemp, double dx, double dy, double dScale, double dOffset, const double* adx, const double* ady)
{
	return Blur(width, height, 1, temp, cbTemp, dx, dy, adx, ady,
		[=](int x, int y, int) { return (float)ptr[(long long)y * cbScan + x * cbPixel]; },
		[=](int x, int y, int, float v) { ptr[(long long)y * cbScan + x * cbPixel] = ToByte(v * dScale + dOffset); });
}

// Replaces each pixel by the lut entry that its byte in channel picks.
int ChannelMap(uint8_t* ptr, int cbScan, int channel, int width, int height, const ARGBPACKED* lut)
{
	if (channel < 0 || channel > 3)
	{
		return 0;
	}
	for (int y = 0; y < height; y++)
	{
		ARGBPACKED* row = (ARGBPACKED*)(ptr + (long long)y * cbScan);
		for (int x = 0; x < width; x++)
		{
			row[x] = lut[((uint8_t*)&row[x])[channel]];
		}
	}
	return 1;
}

// Maps each channel through its own column of the lut; with clamp, colours are then kept within
// alpha.
static int ApplyLut(uint8_t* ptr, int cbScan, int width, int height, const ARGBPACKED* lut, bool clamp)
{
	for (int y = 0; y < height; y++)
	{
		ARGBPACKED* row = (ARGBPACKED*)(ptr + (long long)y * cbScan);
		for (int x = 0; x < width; x++)
		{
			ARGBPACKED p = row[x];
			p.b = lut[p.b].b;
			p.g = lut[p.g].g;
			p.r = lut[p.r].r;
			p.a = lut[p.a].a;
			if (clamp)
			{
				p.b = std::min(p.b, p.a);
				p.g = std::min(p.g, p.a);
				p.r = std::min(p.r, p.a);
			}
			row[x] = p;
		}
	}
	return 1;
}

int Lut(uint8_t* ptr, int cbScan, int width, int height, const ARGBPACKED* lut)
{
	return ApplyLut(ptr, cbScan, width, height, lut, false);
}

int LutWithAlphaClamp(uint8_t* ptr, int cbScan, int width, int height, const ARGBPACKED* lut)
{
	return ApplyLut(ptr, cbScan, width, height, lut, true);
}

// Multiplies the channels ixChannel (all four when ixChannel is -1) of the image by the mask's
// channel ixChannelMask, taken as (value * maskScale + maskOffset) / 255 within 0..1.
static int Multiply(uint8_t* ptr, int cbScan, int ixChannel, const uint8_t* ptrMask, int cbScanMask, int ixChannelMask, int width, int height, double maskScale, double maskOffset)
{
	if (ixChannel < -1 || ixChannel > 3 || ixChannelMask < 0 || ixChannelMask > 3)
	{
		return 0;
	}
	for (int y = 0; y < height; y++)
	{
		uint8_t* row = ptr + (long long)y * cbScan;
		const uint8_t* rowMask = ptrMask + (long long)y * cbScanMask;
		for (int x = 0; x < width; x++)
		{
			double m = std::min(1.0, std::max(0.0, (rowMask[x * 4 + ixChannelMask] * maskScale + maskOffset) / 255.0));
			for (int c = 0; c < 4; c++)
			{
				if (ixChannel == -1 || ixChannel == c)
				{
					row[x * 4 + c] = ToByte(row[x * 4 + c] * m);
				}
			}
		}
	}
	return 1;
}

// Multiplies whole pixels, so a premultiplied image fades where the mask is low.
int MaskMultiply(uint8_t* ptr, int cbScan, const uint8_t* ptrMask, int cbScanMask, int width, int height, int ixChannel, double maskScale, double maskOffset)
{
	return Multiply(ptr, cbScan, -1, ptrMask, cbScanMask, ixChannel, width, height, maskScale, maskOffset);
}

int MultiplyChannel(uint8_t* ptr, int cbScan, int ixChannel, const uint8_t* ptrMask, int cbScanMask, int ixChannelMask, int width, int height, double maskScale, double maskOffset)
{
	return ixChannel < 0 ? 0 : Multiply(ptr, cbScan, ixChannel, ptrMask, cbScanMask, ixChannelMask, width, height, maskScale, maskOffset);
}

// Sets hue to h * h_scale + h_offset (turning round at 1), saturation to s * s_scale + s_offset
// and lightness to l * l_scale + l_offset (both within 0..1), all from 0 to 1. Transparent pixels
// are left alone.
int HslScaleOffset(uint8_t* ptr, int cbScan, int width, int height, double h_scale, double s_scale, double l_scale, double h_offset, double s_offset, double l_offset)
{
	for (int y = 0; y < height; y++)
	{
		ARGBPACKED* row = (ARGBPACKED*)(ptr + (long long)y * cbScan);
		for (int x = 0; x < width; x++)
		{
			ARGBPACKED& p = row[x];
			if (p.a == 0)
			{
				continue;
			}
			double r = p.r / (double)p.a, g = p.g / (double)p.a, b = p.b / (double)p.a;
			double mx = std::max(r, std::max(g, b)), mn = std::min(r, std::min(g, b));
			double h = 0, s = 0, l = (mx + mn) / 2, d = mx - mn;
			if (d > 0)
			{
				s = l > 0.5 ? d / (2 - mx - mn) : d / (mx + mn);
				h = mx == r ? (g - b) / d + (g < b ? 6 : 0) : mx == g ? (b - r) / d + 2 : (r - g) / d + 4;
				h /= 6;
			}
			h = h * h_scale + h_offset;
			h -= std::floor(h);
			s = std::min(1.0, std::max(0.0, s * s_scale + s_offset));
			l = std::min(1.0, std::max(0.0, l * l_scale + l_offset));
			double q = l < 0.5 ? l * (1 + s) : l + s - l * s, m = 2 * l - q;
			double rgb[3];
			for (int i = 0; i < 3; i++)
			{
				double t = h + (1 - i) / 3.0;
				t -= std::floor(t);
				rgb[i] = t < 1 / 6.0 ? m + (q - m) * 6 * t : t < 0.5 ? q : t < 2 / 3.0 ? m + (q - m) * (2 / 3.0 - t) * 6 : m;
			}
			p.r = ToByte(rgb[0] * p.a);
			p.g = ToByte(rgb[1] * p.a);
			p.b = ToByte(rgb[2] * p.a);
		}
	}
	return 1;
}

}
