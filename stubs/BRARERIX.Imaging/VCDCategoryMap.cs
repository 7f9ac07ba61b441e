// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections.Generic;

namespace BRARERIX.Imaging
{
    /// <summary>The categories of a camera's property items (cameras.xml: item category).</summary>
    public class VCDCategoryMap
    {
        internal VCDCategoryMap(IDictionary<string, Guid[]> itemIds)
        {
            ItemIDs = itemIds;
        }

        /// <summary>Category name to the GUIDs of its items.</summary>
        public IDictionary<string, Guid[]> ItemIDs { get; private set; }
    }
}
