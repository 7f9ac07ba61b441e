using System;
using BRARERIX.Graphics;

namespace ICCapture.Net.ShaderPipeline
{
	/// <summary>
	/// Interface for an image procesign GPU filter. Do not inherit from Object IDE and implement IDisposable.
	/// </summary>
	public interface GPUFilter : IDisposable
	{
		/// <summary>
		/// Load the filter. Called from main thread. Compile all necessary shaders and allocate
		/// helper textures/graphics resources.
		/// </summary>
		/// <param name="renderer">Rendering context to use for the processing.</param>
		void Load(Renderer renderer);
		/// <summary>
		/// Run the image processing filter. This is called from camera background thread if the camera
		/// is running so be sure that all shader can be run on the background thread is dispatched to main thread
		/// (i.e. main thread shall do filter creation, the Run() function will be called from a background thread).
		/// You may modify shadow buffers on the background thread or configure the filter. Then in the Update() function
		/// modify the GPU side. This is done on the main thread.
		/// returns true if the filter is enabled and modified the output.
		/// </summary>
		/// <remarks>
		/// Mind that this function can be called from various threads depending on the UI and background
		/// interactions. Even in disabled state the output buffer containts the original input as presented by
		/// the camera. Do not return (no true) this way but copy the src texture content to dst.
		/// </remarks>
		/// <param name="renderer">Rendering context to use for the processing</param>
		/// <param name="src">Source texture</param>
		/// <param name="dst">Destination texture</param>
		/// <returns>true if output of filter processing is different from input</returns>
		bool Run(Renderer renderer, Texture2D src, Texture2D dst);
		/// <summary>
		/// Optional. If any data got changed from Run() in background thread (i.e. some CPU side buffers) you
		/// must not alter GPU side shaders on a background thread. Do the modifications here. Called on main thread.
		/// </summary>
		void Update();

		/// <summary>
		/// Filter name visible in UI
		/// </summary>
		String Name { get; }
		/// <summary>
		/// Input image data format. See ColorFormat file.
		/// </summary>
		ColorFormat InputType { get; }
		/// <summary>
		/// Output image data format. May either have the same format as input, e.g. RGB or convert from
		/// RGB input to YUV output (e.g. compression). Supported conversions RGB to YUV or conversion
		/// to the same type as input.
		/// </summary>
		ColorFormat OutputType { get; }
		/// <summary>
		/// Filter enabled
		/// </summary>
		bool Enabled { get; }
		/// <summary>
		/// The shader if available. Recommeded to be a fragment/pixel shader. May not use vertex attributes but varying
		/// colors are allowed.
		/// </summary>
		Shader Shader { get; }

		/// <summary>
		/// Set an integer parameter named name
		/// </summary>
		/// <param name="name">parameter name, example "kernelsz"</param>
		/// <param name="value">parameter value, example 3</param>
		void SetParameter(String name, int value);
		/// <summary>
		/// Set a float parameter named name
		/// </summary>
		/// <param name="name">parameter name, example "brightness"</param>
		/// <param name="value">parameter value, example 0.3</param>
		void SetParameter(String name, float value);
		/// <summary>
		/// returns true if the shader has a parameter name.
		/// </summary>
		/// <param name="name">name of parameter defined in shader. Example: a float variable named "BRIGHTNESS" corresponds
		/// to the SetParameter("brightness", float value)</param>
		bool HasParameter(String name);
	}
}
