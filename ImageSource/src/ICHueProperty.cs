/*
 * Hue filter property for an ICImageSource, passing -180, 180, 0 and the "Color" group.
 */
using BRARERIX.Imaging;

namespace ImageSource
{
    public class ICHueProperty : ICFilterProperty
    {
        public ICHueProperty(ICImageSource source)
            : base(source, PropertyID.Hue, -180, 180, 0, "Color")
        {
        }
    }
}
