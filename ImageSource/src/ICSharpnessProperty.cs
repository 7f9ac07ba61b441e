/*
 * Defines filter properties for an ICImageSource in two forms. Sharpness, denoise and stacking
 * pass three numbers and a group name straight to the ICFilterProperty base. The others use the
 * group-only base constructor and build their own element list: a switch element first, then list,
 * range, abs or push elements. Hand-built elements are wired in a fixed order: each interface is
 * constructed from its element, so the interface list is created before the element and filled
 * after it.
 */
using System.Collections.Generic;
using BRARERIX.Imaging;
using Util;

namespace ImageSource
{
    public class ICSharpnessProperty : ICFilterProperty
    {
        /// <summary>
        /// Sharpness passes 0, 14, 0 to the base in the "Image" group.
        /// </summary>
        public ICSharpnessProperty(ICImageSource source)
            : base(source, PropertyID.Sharpness, 0, 14, 0, "Image")
        {
        }
    }

    /// <summary>
    /// Denoise passes 0, 25, 0 in the "Image" group.
    /// </summary>
    public class ICDenoiseProperty : ICFilterProperty
    {
        public ICDenoiseProperty(ICImageSource source)
            : base(source, PropertyID.Denoise, 0, 25, 0, "Image")
        {
        }
    }
    /// <summary>
    /// Stacking passes 0, 15, 0 in the "Image" group.
    /// </summary>
    public class ICStackingProperty : ICFilterProperty
    {
        public ICStackingProperty(ICImageSource source)
            : base(source, PropertyID.Stacking, 0, 15, 0, "Image")
        {
        }
    }

    public class ICSImageAverageProperty : ICFilterProperty
    {
        public ICSImageAverageProperty(ICImageSource source)
            : base(source, PropertyID.ImageAverage, "Image")
        {
            List<PropertyInterface> switchInterfaces = new List<PropertyInterface>();
            var switchElement = new ICPropertyElement(this, PropertyElementID.Stacking, switchInterfaces, ICPropertyFactory.ElementGuid(PropertyElementID.Value));
            // The switch interface gets true here, as in tone mapping, while the lens-correction
            // properties pass false.
            switchInterfaces.Add(new CustomSwitchInterface(switchElement, true));

            var elements = new List<ICPropertyElement>();
            elements.Add(switchElement);
            // A list element with six choices, from "Disabled" through "32 Frames", where each
            // step doubles the frame count. "Disabled" is passed for both string arguments before
            // the choices.
            elements.Add(AddListElem(PropertyElementID.Value, "Disabled", "Disabled", new string[] { "Disabled", "2 Frames", "4 Frames", "8 Frames", "16 Frames", "32 Frames" }));

            // Assigning Elements fixes their order, with the switch element before the frame list.
            Elements = elements;
        }
    }

    public class ICTonemappingProperty : ICFilterProperty
    {
        public ICTonemappingProperty(ICImageSource source)
            : base(source, PropertyID.ToneMapping, "Image")
        {
            List<PropertyInterface> switchInterfaces = new List<PropertyInterface>();
            var switchElement = new ICPropertyElement(this, PropertyElementID.Value, switchInterfaces, ICPropertyFactory.ElementGuid(PropertyElementID.Value));
            switchInterfaces.Add(new CustomSwitchInterface(switchElement, true));

            List<PropertyInterface> levelInterfaces = new List<PropertyInterface>();
            var levelElement = new ICPropertyElement(this, PropertyElementID.ToneMappingIntensity, levelInterfaces, ICPropertyFactory.ElementGuid(PropertyElementID.ToneMappingIntensity));
            // The intensity element gets a CustomAbsInterface built with -2, 4 and 1.5 instead of
            // coming from a helper.
            levelInterfaces.Add(new CustomAbsInterface(levelElement, -2, 4, 1.5));

            Elements = new List<ICPropertyElement>() { switchElement, levelElement };
        }
    }


    public class ICPerspectiveCorrectionProperty : ICFilterProperty
    {
        public ICPerspectiveCorrectionProperty(ICImageSource source)
            : base(source, PropertyID.PerspectiveCorrection, "Lens Correction")
        {
            List<PropertyInterface> interfaces = new List<PropertyInterface>();
            var switchElement = new ICPropertyElement(this, PropertyElementID.Value, interfaces, ICPropertyFactory.ElementGuid(PropertyElementID.Value));
            interfaces.Add(new CustomSwitchInterface(switchElement, false));

            // After the switch come one range element for strength (-64, 128, 0) and two abs
            // elements for the X and Y offsets (-0.5, 0.5, 0).
            Elements = new List<ICPropertyElement>()
            {
                switchElement,
                AddRangeElem(PropertyElementID.PerspectiveCorrectionStrength, -64, 128, 0),
                AddAbsElem(PropertyElementID.PerspectiveCorrectionOffsetX, -0.5, 0.5, 0),
                AddAbsElem(PropertyElementID.PerspectiveCorrectionOffsetY, -0.5, 0.5, 0)
            };
        }
    }

    public class ICCRPCorrectionProperty : ICFilterProperty
    {
        public ICCRPCorrectionProperty(ICImageSource source)
            : base(source, PropertyID.CRACorrection, "Lens Correction")
        {
            List<PropertyInterface> switchInterfaces = new List<PropertyInterface>();
            var switchElement = new ICPropertyElement(this, PropertyElementID.Value, switchInterfaces, ICPropertyFactory.ElementGuid(PropertyElementID.Value));
            switchInterfaces.Add(new CustomSwitchInterface(switchElement, false));

            List<PropertyInterface> calibInterfaces = new List<PropertyInterface>();
            var calibElement = new ICPropertyElement(this, PropertyElementID.CRACalibration, calibInterfaces, ICPropertyFactory.ElementGuid(PropertyElementID.CRACalibration));
            // The calibration element gets a CustomPushProperty rather than a switch or numeric
            // interface.
            calibInterfaces.Add(new CustomPushProperty(calibElement));
            Elements = new List<ICPropertyElement>() { switchElement, calibElement };
        }
    }

    public class ICVingettingProperty : ICFilterProperty
    {
        public ICVingettingProperty(ICImageSource source)
            : base(source, PropertyID.Vingetting, "Lens Correction")
        {
            List<PropertyInterface> interfaces = new List<PropertyInterface>();
            var switchElement = new ICPropertyElement(this, PropertyElementID.Value, interfaces, ICPropertyFactory.ElementGuid(PropertyElementID.Value));
            interfaces.Add(new CustomSwitchInterface(switchElement, false));

            // The numbers for lower bound (0, 0.5, 0.5) and higher bound (0.5, 1, 1) meet at 0.5.
            // Power and inner pass (0.1, 1.95, 0.5) and (0, 0.9, 0.5).
            Elements = new List<ICPropertyElement>()
            {
                switchElement,
                AddAbsElem(PropertyElementID.VingettingLowerBound, 0, 0.5, 0.5),
                AddAbsElem(PropertyElementID.VingettingHigherBound, 0.5, 1, 1),
                AddAbsElem(PropertyElementID.VingettingPower, 0.1, 1.95, 0.5),
                AddAbsElem(PropertyElementID.VingettingInner, 0, 0.9, 0.5)
            };
        }
    }
}
