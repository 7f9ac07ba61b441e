// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRARERIX.Imaging
{
    /// <summary>One property item of the open camera, e.g. Exposure.</summary>
    public class VCDPropertyItem
    {
        readonly List<VCDPropertyElement> _elements;

        internal VCDPropertyItem(ICImagingControl owner, SimulatedCamera camera, ItemDescription description)
        {
            Owner = owner;
            Camera = camera;
            Description = description;
            _elements = description.Elements.Select(e => new VCDPropertyElement(this, e, camera.State(e))).ToList();
        }

        internal ICImagingControl Owner { get; private set; }
        internal SimulatedCamera Camera { get; private set; }
        internal ItemDescription Description { get; private set; }

        public Guid ItemGUID
        {
            get { return Description.Id; }
        }

        /// <summary>The item's id in string form ("{GUID}"), as in VCDIDs.</summary>
        public string ItemID
        {
            get { return Description.Id.ToString("B").ToUpperInvariant(); }
        }

        public string Name
        {
            get { return Description.Name; }
        }

        public IEnumerable<VCDPropertyElement> Elements
        {
            get { return _elements; }
        }

        /// <summary>The element with this GUID, or null.</summary>
        public VCDPropertyElement FindElement(Guid elementId)
        {
            return _elements.FirstOrDefault(e => e.ElementGUID == elementId);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
