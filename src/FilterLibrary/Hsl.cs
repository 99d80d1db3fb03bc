/*
 * Plain value type that holds hue, saturation and lightness as public doubles.
 */
namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	public struct Hsl
	{
		public double hue;
		public double saturation;
		public double lightness;

		public Hsl( double h, double s, double l )
		{
			hue = h; saturation = s; lightness = l;
		}
	}
}
