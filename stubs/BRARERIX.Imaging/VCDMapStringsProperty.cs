// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>A choice among named values.</summary>
    public class VCDMapStringsProperty : VCDPropertyInterface
    {
        internal VCDMapStringsProperty(VCDPropertyElement parent, InterfaceDescription description)
            : base(parent, description)
        {
        }

        /// <summary>The choices; a copy.</summary>
        public string[] Strings
        {
            get { return (string[])Description.Strings.Clone(); }
        }

        /// <summary>The index of the default choice.</summary>
        public int Default
        {
            get { return (int)Description.Default; }
        }

        /// <summary>The index of the current choice.</summary>
        public int Value
        {
            get { lock (Camera.Sync) return State.Index; }
            set
            {
                CheckWritable();
                if (value < 0 || value >= Description.Strings.Length)
                    throw new ArgumentOutOfRangeException("value");
                lock (Camera.Sync) State.Index = value;
            }
        }

        /// <summary>The current choice. Writing a string that is not a choice throws ArgumentException.</summary>
        public string String
        {
            get { return Description.Strings[Value]; }
            set
            {
                int index = Array.IndexOf(Description.Strings, value);
                if (index < 0)
                    throw new ArgumentException("Not a choice: " + value);
                Value = index;
            }
        }
    }
}
