using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace Util
{
    /// <summary>
    /// One global resource table that each caller points at its own resources before reading,
    /// and the language the user interface uses.
    /// </summary>
    public static class LocalizationManager
    {
        public static ResourceManager Resource { get; set; }

        public static string SelectedLanguage
        {
            get { return Thread.CurrentThread.CurrentUICulture.Name; }
        }

        /// <summary>
        /// Sets the user interface culture of the calling thread and of threads started later.
        /// </summary>
        public static void SelectLanguage(string cultureName)
        {
            var culture = CultureInfo.GetCultureInfo(cultureName ?? string.Empty);
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        /// <summary>
        /// The text of the key in the current language, or null when Resource lacks it.
        /// </summary>
        public static string GetString(string key)
        {
            var resource = Resource;
            return resource == null ? null : resource.GetString(key, Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// Sets the Text of every field of target that has one, from the key prefix_fieldName.
        /// </summary>
        public static void UpdateFields(string prefix, object target)
        {
            foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(target);
                var text = value == null ? null : value.GetType().GetProperty("Text", typeof(string));
                var localized = GetString(prefix + "_" + field.Name);
                if (text != null && text.CanWrite && localized != null)
                    text.SetValue(value, localized);
            }
        }

        /// <summary>
        /// Sets the Text of the control and its child controls from the keys
        /// ControlTypeName_childName; controls without a key keep their text.
        /// </summary>
        public static void UpdateControl(Control control)
        {
            UpdateFields(control.GetType().Name, control);
        }
    }
}
