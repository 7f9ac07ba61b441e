using System;

namespace BRARERIX.Image
{
    /// <summary>
    /// Marks a converter in ColorConvertImpl with the pair it converts and how it is implemented;
    /// ColorConversion finds the converters by this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ColorConvertFunctionAttribute : Attribute
    {
        public ColorConvertFunctionAttribute(ImageType source, ImageType destination, Algorithm.OptimizationLevel level)
        {
            Source = source;
            Destination = destination;
            Level = level;
        }

        public ImageType Source { get; }
        public ImageType Destination { get; }
        public Algorithm.OptimizationLevel Level { get; }
    }
}
