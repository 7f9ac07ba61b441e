/*
 * Gamma filter property for an ICImageSource, passing 0, 255, 100 and the "Image" group.
 */
using BRARERIX.Imaging;

namespace ImageSource
{
    public class ICGammaProperty : ICFilterProperty
    {
        public ICGammaProperty(ICImageSource source)
            : base(source, PropertyID.Gamma, 0, 255, 100, "Image")
        {
        }

    }
}
