namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	/// <summary>
	/// Grey copy of the image with each pixel's luminance; the image itself is left as it is.
	/// </summary>
	public class Desaturate : StandardFilter
	{
		public Desaturate()
		{
			ProcessCore += new ProcessCallback(Desaturate_ProcessCore);
		}

		ImageLock Desaturate_ProcessCore(ImageLock imageSrc, double pixelAspect)
		{
			ColorMatrixClass cm = new ColorMatrixClass();
			cm.Saturation(0);
			return cm.TransformImage(imageSrc, false);
		}
	}
}
