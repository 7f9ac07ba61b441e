/*
 * Saturation filter property for an ICImageSource, passing 0, 200, 64 and the "Color" group.
 */
using BRARERIX.Imaging;

namespace ImageSource
{
    public class ICSaturationProperty : ICFilterProperty
    {
        public ICSaturationProperty(ICImageSource source)
            : base(source, PropertyID.Saturation, 0, 200, 64, "Color")
        {
        }
    }
}
