// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// One interface of an element. The subclasses read and write the camera's value directly,
    /// so there is never anything stale to fetch.
    /// </summary>
    public abstract class VCDPropertyInterface
    {
        internal VCDPropertyInterface(VCDPropertyElement parent, InterfaceDescription description)
        {
            Parent = parent;
            Description = description;
        }

        internal InterfaceDescription Description { get; private set; }

        internal ElementState State
        {
            get { return Parent.State; }
        }

        internal SimulatedCamera Camera
        {
            get { return Parent.Parent.Camera; }
        }

        public VCDPropertyElement Parent { get; private set; }

        public Guid InterfaceGUID
        {
            get { return Description.Guid; }
        }

        /// <summary>False when the description says so, or once the camera is lost or closed.</summary>
        public bool Available
        {
            get { return Description.Available && Parent.Parent.Owner.IsServing(Camera); }
        }

        public bool ReadOnly
        {
            get { return Description.ReadOnly; }
        }

        /// <summary>Re-reads the value from the camera; the simulation always answers live.</summary>
        public void Update()
        {
        }

        internal void CheckWritable()
        {
            if (Description.ReadOnly)
                throw new InvalidOperationException(Parent.Parent.Name + " " + Parent.Name + " is read-only.");
        }
    }
}
