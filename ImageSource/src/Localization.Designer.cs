namespace ImageSource
{
    /// <summary>
    /// Access to the texts of Localization.resx, embedded as ImageSource.Localization.resources.
    /// </summary>
    internal class Localization
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("ImageSource.Localization", typeof(Localization).Assembly);
                return resourceMan;
            }
        }
    }
}
