/*
 * Contrast filter property for an ICImageSource, passing -100, 100, 0 and the "Exposure" group.
 */
using BRARERIX.Imaging;

namespace ImageSource
{
    public class ICContrastProperty : ICFilterProperty
    {
        public ICContrastProperty(ICImageSource source)
            : base(source, PropertyID.Contrast, -100, 100, 0, "Exposure")
        {
        }
    }
}
