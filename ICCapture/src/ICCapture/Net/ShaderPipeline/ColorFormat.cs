using BRARERIX.Image;

namespace ICCapture.Net.ShaderPipeline
{

	/// <summary>
	/// Pixel layout of a texture passed between GPU filters.
	/// </summary>
	public enum ColorFormat
	{
		RGB32,
		/// <summary>
		/// Only for data in YUY or YUY2 layout; RGB input can be converted to this, not the
		/// reverse.
		/// </summary>
		YUV, /// compatible only with YUY or YUY2 file format
	}
}
