// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// The property tree of the open camera: its items, their elements and the elements'
    /// interfaces. Empty when no camera is open.
    /// </summary>
    public class VCDPropertyItems : IEnumerable<VCDPropertyItem>
    {
        readonly List<VCDPropertyItem> _items = new List<VCDPropertyItem>();

        internal VCDPropertyItems(ICImagingControl owner, SimulatedCamera camera)
        {
            var categories = new Dictionary<string, List<Guid>>();
            if (camera != null)
            {
                foreach (var item in camera.Description.Items)
                {
                    _items.Add(new VCDPropertyItem(owner, camera, item));
                    List<Guid> ids;
                    if (!categories.TryGetValue(item.Category, out ids))
                        categories[item.Category] = ids = new List<Guid>();
                    ids.Add(item.Id);
                }
            }
            CategoryMap = new VCDCategoryMap(categories.ToDictionary(c => c.Key, c => c.Value.ToArray()));
        }

        /// <summary>Which items belong to which category.</summary>
        public VCDCategoryMap CategoryMap { get; private set; }

        /// <summary>The item with this GUID, or null.</summary>
        public VCDPropertyItem FindItem(Guid itemId)
        {
            return _items.FirstOrDefault(i => i.ItemGUID == itemId);
        }

        /// <summary>
        /// The interface for the given item, element and interface ids (GUID strings such as the
        /// VCDIDs fields, with or without braces), or null when any of them is missing.
        /// </summary>
        public VCDPropertyInterface FindInterface(string itemId, string elementId, string interfaceId)
        {
            Guid item, element, itf;
            if (!Guid.TryParse(itemId, out item) || !Guid.TryParse(elementId, out element) || !Guid.TryParse(interfaceId, out itf))
                return null;
            var found = FindItem(item);
            if (found == null)
                return null;
            var foundElement = found.FindElement(element);
            return foundElement == null ? null : foundElement.FindInterface(itf);
        }

        public IEnumerator<VCDPropertyItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
