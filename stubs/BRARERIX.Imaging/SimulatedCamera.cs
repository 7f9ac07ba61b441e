// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// One simulated camera while it is in the description file: its description, its driver
    /// object and the values written to its VCD interfaces, which every control that opens it
    /// shares and which are kept for as long as the camera stays in the file.
    /// </summary>
    internal sealed class SimulatedCamera
    {
        readonly Dictionary<ElementDescription, ElementState> _states = new Dictionary<ElementDescription, ElementState>();

        public SimulatedCamera(CameraDescription description)
        {
            Description = description;
            Sync = new object();
            foreach (var item in description.Items)
                foreach (var element in item.Elements)
                    _states[element] = new ElementState(element);
            Driver = new CameraDriver(description.Driver);
        }

        public CameraDescription Description { get; private set; }

        /// <summary>What Device.GetInternalInterface hands out.</summary>
        public CameraDriver Driver { get; private set; }

        /// <summary>Guards the element values.</summary>
        public object Sync { get; private set; }

        public ElementState State(ElementDescription element)
        {
            return _states[element];
        }

        /// <summary>
        /// A button push. OnePush runs the item's automatic function once: for the simulated scene
        /// that brings the item's value and white-balance elements to the values it was described
        /// with. Other buttons have nothing to do.
        /// </summary>
        public void Push(ItemDescription item, ElementDescription element)
        {
            lock (Sync)
            {
                if (element.Id == VCDGUIDs.VCDElement_OnePush)
                {
                    var adjusted = new[]
                    {
                        VCDGUIDs.VCDElement_Value, VCDGUIDs.VCDElement_WhiteBalanceRed, VCDGUIDs.VCDElement_WhiteBalanceGreen,
                        VCDGUIDs.VCDElement_WhiteBalanceBlue, VCDGUIDs.VCDElement_WhiteBalanceCY, VCDGUIDs.VCDElement_WhiteBalanceMG,
                    };
                    foreach (var e in item.Elements.Where(e => adjusted.Contains(e.Id)))
                        _states[e].ResetNumber();
                }
            }
        }

        public ImageControls ReadImageControls()
        {
            lock (Sync)
            {
                var c = new ImageControls();
                double gain = ValueFactor(VCDGUIDs.VCDID_Gain);
                c.Brightness = ValueFactor(VCDGUIDs.VCDID_Exposure) * gain;
                c.Noise = 150 * gain;
                c.Red = c.Green = c.Blue = 1;
                var wb = Description.FindItem(VCDGUIDs.VCDID_WhiteBalance);
                if (wb != null && !AutoOn(wb))
                {
                    c.Red = ElementFactor(wb, VCDGUIDs.VCDElement_WhiteBalanceRed);
                    c.Green = ElementFactor(wb, VCDGUIDs.VCDElement_WhiteBalanceGreen);
                    c.Blue = ElementFactor(wb, VCDGUIDs.VCDElement_WhiteBalanceBlue);
                }
                return c;
            }
        }

        // The item's Value factor, or 1 while its automatic is on (it holds the picture at the
        // level the defaults give).
        double ValueFactor(Guid itemId)
        {
            var item = Description.FindItem(itemId);
            if (item == null || AutoOn(item))
                return 1;
            return ElementFactor(item, VCDGUIDs.VCDElement_Value);
        }

        double ElementFactor(ItemDescription item, Guid elementId)
        {
            var element = item.Find(elementId);
            if (element == null || !_states[element].HasNumber)
                return 1;
            return _states[element].Factor;
        }

        bool AutoOn(ItemDescription item)
        {
            var auto = item.Find(VCDGUIDs.VCDElement_Auto);
            return auto != null && auto.Find(InterfaceKind.Switch) != null && _states[auto].Switch;
        }
    }
}
