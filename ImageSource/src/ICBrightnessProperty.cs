/*
 * Brightness filter property for an ICImageSource, passing -50, 50, 0 and the "Exposure" group.
 */
using BRARERIX.Imaging;

namespace ImageSource
{
    public class ICBrightnessProperty : ICFilterProperty
    {
        public ICBrightnessProperty(ICImageSource source)
            : base(source, PropertyID.Brightness, -50, 50, 0, "Exposure")
        {
        }
    }
}
