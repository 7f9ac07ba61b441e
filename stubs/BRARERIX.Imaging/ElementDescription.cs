// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRARERIX.Imaging
{
    /// <summary>One element of a VCD item, as cameras.xml describes it.</summary>
    internal sealed class ElementDescription
    {
        public Guid Id;
        public string Name;
        public List<InterfaceDescription> Interfaces = new List<InterfaceDescription>();

        public InterfaceDescription Find(InterfaceKind kind)
        {
            return Interfaces.FirstOrDefault(i => i.Kind == kind);
        }
    }
}
