/*
 * A boolean condition that is evaluated against an image source.
 */
using ImageSource;

namespace PropertyDialogDesign
{
    public interface Expr
    {
        bool Eval(ImageSource.ImageSource ic);
    }

}
