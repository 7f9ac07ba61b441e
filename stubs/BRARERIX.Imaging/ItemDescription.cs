// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRARERIX.Imaging
{
    /// <summary>One VCD property item of a camera, as cameras.xml describes it.</summary>
    internal sealed class ItemDescription
    {
        public Guid Id;
        public string Name;
        public string Category;
        public List<ElementDescription> Elements = new List<ElementDescription>();

        public ElementDescription Find(Guid elementId)
        {
            return Elements.FirstOrDefault(e => e.Id == elementId);
        }
    }
}
