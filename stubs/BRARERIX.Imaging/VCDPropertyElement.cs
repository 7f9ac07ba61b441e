// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRARERIX.Imaging
{
    /// <summary>One element of a property item, e.g. Exposure's Value or Auto.</summary>
    public class VCDPropertyElement
    {
        readonly List<VCDPropertyInterface> _interfaces = new List<VCDPropertyInterface>();

        internal VCDPropertyElement(VCDPropertyItem parent, ElementDescription description, ElementState state)
        {
            Parent = parent;
            Description = description;
            State = state;
            foreach (var d in description.Interfaces)
            {
                switch (d.Kind)
                {
                    case InterfaceKind.Range: _interfaces.Add(new VCDRangeProperty(this, d)); break;
                    case InterfaceKind.AbsoluteValue: _interfaces.Add(new VCDAbsoluteValueProperty(this, d)); break;
                    case InterfaceKind.Switch: _interfaces.Add(new VCDSwitchProperty(this, d)); break;
                    case InterfaceKind.Button: _interfaces.Add(new VCDButtonProperty(this, d)); break;
                    case InterfaceKind.MapStrings: _interfaces.Add(new VCDMapStringsProperty(this, d)); break;
                }
            }
        }

        internal ElementDescription Description { get; private set; }
        internal ElementState State { get; private set; }

        public VCDPropertyItem Parent { get; private set; }

        public Guid ElementGUID
        {
            get { return Description.Id; }
        }

        public string Name
        {
            get { return Description.Name; }
        }

        public IEnumerable<VCDPropertyInterface> Interfaces
        {
            get { return _interfaces; }
        }

        /// <summary>
        /// The interface with this GUID, as its own class (VCDRangeProperty for
        /// VCDInterface_Range and so on), or null when the element has none.
        /// </summary>
        public VCDPropertyInterface FindInterface(Guid interfaceId)
        {
            return _interfaces.FirstOrDefault(i => i.InterfaceGUID == interfaceId);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
