using System.Collections.Generic;
using ImageSource;

namespace BRARERIX.Ui.Controls
{
    /// <summary>
    /// One category of a property dialog. Each of its properties is one page, named after the
    /// property.
    /// </summary>
    public class PropertyCategory
    {
        public PropertyCategory(string name, List<Property> properties)
        {
            Name = name;
            Properties = properties;
        }

        public string Name { get; private set; }
        public List<Property> Properties { get; private set; }
    }
}
