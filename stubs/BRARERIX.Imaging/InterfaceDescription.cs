// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>One interface of an element, as cameras.xml describes it.</summary>
    internal sealed class InterfaceDescription
    {
        public InterfaceKind Kind;
        public double Min;
        public double Max;
        /// <summary>Range and AbsoluteValue: the default value; Switch: 1 or 0; MapStrings: the default index.</summary>
        public double Default;
        /// <summary>AbsoluteValue: the unit, e.g. "s" or "dB".</summary>
        public string Unit = string.Empty;
        /// <summary>AbsoluteValue: best shown on a logarithmic scale.</summary>
        public bool Log;
        /// <summary>MapStrings: the choices.</summary>
        public string[] Strings = new string[0];
        public bool ReadOnly;
        public bool Available = true;

        public Guid Guid
        {
            get
            {
                switch (Kind)
                {
                    case InterfaceKind.Range: return VCDGUIDs.VCDInterface_Range;
                    case InterfaceKind.AbsoluteValue: return VCDGUIDs.VCDInterface_AbsoluteValue;
                    case InterfaceKind.Switch: return VCDGUIDs.VCDInterface_Switch;
                    case InterfaceKind.Button: return VCDGUIDs.VCDInterface_Button;
                    default: return VCDGUIDs.VCDInterface_MapStrings;
                }
            }
        }
    }
}
