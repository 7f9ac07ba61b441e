// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: the GUIDs of the
// device's property items, elements and interfaces, simulated by the stubs project.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// Item, element and interface GUIDs. They are fixed and pairwise distinct, and each equals
    /// the VCDIDs string of the same name.
    /// </summary>
    public static class VCDGUIDs
    {
        public static readonly Guid VCDID_BacklightCompensation = new Guid(VCDIDs.VCDID_BacklightCompensation);
        public static readonly Guid VCDID_Brightness = new Guid(VCDIDs.VCDID_Brightness);
        public static readonly Guid VCDID_ColorEnable = new Guid(VCDIDs.VCDID_ColorEnable);
        public static readonly Guid VCDID_ColorEnhancement = new Guid(VCDIDs.VCDID_ColorEnhancement);
        public static readonly Guid VCDID_Contrast = new Guid(VCDIDs.VCDID_Contrast);
        public static readonly Guid VCDID_Denoise = new Guid(VCDIDs.VCDID_Denoise);
        public static readonly Guid VCDID_Exposure = new Guid(VCDIDs.VCDID_Exposure);
        public static readonly Guid VCDID_Focus = new Guid(VCDIDs.VCDID_Focus);
        public static readonly Guid VCDID_GPIO = new Guid(VCDIDs.VCDID_GPIO);
        public static readonly Guid VCDID_Gain = new Guid(VCDIDs.VCDID_Gain);
        public static readonly Guid VCDID_Gamma = new Guid(VCDIDs.VCDID_Gamma);
        public static readonly Guid VCDID_Highlightreduction = new Guid(VCDIDs.VCDID_Highlightreduction);
        public static readonly Guid VCDID_Hue = new Guid(VCDIDs.VCDID_Hue);
        public static readonly Guid VCDID_IRCutFilter = new Guid(VCDIDs.VCDID_IRCutFilter);
        public static readonly Guid VCDID_Iris = new Guid(VCDIDs.VCDID_Iris);
        public static readonly Guid VCDID_MultiSlope = new Guid(VCDIDs.VCDID_MultiSlope);
        public static readonly Guid VCDID_Pan = new Guid(VCDIDs.VCDID_Pan);
        public static readonly Guid VCDID_PartialScanOffset = new Guid(VCDIDs.VCDID_PartialScanOffset);
        public static readonly Guid VCDID_Roll = new Guid(VCDIDs.VCDID_Roll);
        public static readonly Guid VCDID_Saturation = new Guid(VCDIDs.VCDID_Saturation);
        public static readonly Guid VCDID_Sharpness = new Guid(VCDIDs.VCDID_Sharpness);
        public static readonly Guid VCDID_SignalDetected = new Guid(VCDIDs.VCDID_SignalDetected);
        public static readonly Guid VCDID_Strobe = new Guid(VCDIDs.VCDID_Strobe);
        public static readonly Guid VCDID_TestPattern = new Guid(VCDIDs.VCDID_TestPattern);
        public static readonly Guid VCDID_Tilt = new Guid(VCDIDs.VCDID_Tilt);
        public static readonly Guid VCDID_TriggerMode = new Guid(VCDIDs.VCDID_TriggerMode);
        public static readonly Guid VCDID_VCRCompatibilityMode = new Guid(VCDIDs.VCDID_VCRCompatibilityMode);
        public static readonly Guid VCDID_WhiteBalance = new Guid(VCDIDs.VCDID_WhiteBalance);
        public static readonly Guid VCDID_Zoom = new Guid(VCDIDs.VCDID_Zoom);
        public static readonly Guid VCDElement_Auto = new Guid(VCDIDs.VCDElement_Auto);
        public static readonly Guid VCDElement_AutoMaxValue = new Guid(VCDIDs.VCDElement_AutoMaxValue);
        public static readonly Guid VCDElement_AutoMaxValueAuto = new Guid(VCDIDs.VCDElement_AutoMaxValueAuto);
        public static readonly Guid VCDElement_AutoReference = new Guid(VCDIDs.VCDElement_AutoReference);
        public static readonly Guid VCDElement_AutoRoiBottom = new Guid(VCDIDs.VCDElement_AutoRoiBottom);
        public static readonly Guid VCDElement_AutoRoiEnable = new Guid(VCDIDs.VCDElement_AutoRoiEnable);
        public static readonly Guid VCDElement_AutoRoiHeightRelative = new Guid(VCDIDs.VCDElement_AutoRoiHeightRelative);
        public static readonly Guid VCDElement_AutoRoiLeft = new Guid(VCDIDs.VCDElement_AutoRoiLeft);
        public static readonly Guid VCDElement_AutoRoiLeftRelative = new Guid(VCDIDs.VCDElement_AutoRoiLeftRelative);
        public static readonly Guid VCDElement_AutoRoiRight = new Guid(VCDIDs.VCDElement_AutoRoiRight);
        public static readonly Guid VCDElement_AutoRoiTop = new Guid(VCDIDs.VCDElement_AutoRoiTop);
        public static readonly Guid VCDElement_AutoRoiTopRelative = new Guid(VCDIDs.VCDElement_AutoRoiTopRelative);
        public static readonly Guid VCDElement_AutoRoiWidthRelative = new Guid(VCDIDs.VCDElement_AutoRoiWidthRelative);
        public static readonly Guid VCDElement_Auto_Preset = new Guid(VCDIDs.VCDElement_Auto_Preset);
        public static readonly Guid VCDElement_Auto_TemperaturePreset = new Guid(VCDIDs.VCDElement_Auto_TemperaturePreset);
        public static readonly Guid VCDElement_GPIOIn = new Guid(VCDIDs.VCDElement_GPIOIn);
        public static readonly Guid VCDElement_GPIOOut = new Guid(VCDIDs.VCDElement_GPIOOut);
        public static readonly Guid VCDElement_GPIORead = new Guid(VCDIDs.VCDElement_GPIORead);
        public static readonly Guid VCDElement_GPIOWrite = new Guid(VCDIDs.VCDElement_GPIOWrite);
        public static readonly Guid VCDElement_MultiSlope_ResetValue0 = new Guid(VCDIDs.VCDElement_MultiSlope_ResetValue0);
        public static readonly Guid VCDElement_MultiSlope_ResetValue1 = new Guid(VCDIDs.VCDElement_MultiSlope_ResetValue1);
        public static readonly Guid VCDElement_MultiSlope_ResetValue2 = new Guid(VCDIDs.VCDElement_MultiSlope_ResetValue2);
        public static readonly Guid VCDElement_MultiSlope_ResetValue3 = new Guid(VCDIDs.VCDElement_MultiSlope_ResetValue3);
        public static readonly Guid VCDElement_MultiSlope_ResetValue4 = new Guid(VCDIDs.VCDElement_MultiSlope_ResetValue4);
        public static readonly Guid VCDElement_MultiSlope_ResetValue5 = new Guid(VCDIDs.VCDElement_MultiSlope_ResetValue5);
        public static readonly Guid VCDElement_MultiSlope_ResetValue6 = new Guid(VCDIDs.VCDElement_MultiSlope_ResetValue6);
        public static readonly Guid VCDElement_MultiSlope_ResetValue7 = new Guid(VCDIDs.VCDElement_MultiSlope_ResetValue7);
        public static readonly Guid VCDElement_MultiSlope_SlopeValue0 = new Guid(VCDIDs.VCDElement_MultiSlope_SlopeValue0);
        public static readonly Guid VCDElement_MultiSlope_SlopeValue1 = new Guid(VCDIDs.VCDElement_MultiSlope_SlopeValue1);
        public static readonly Guid VCDElement_MultiSlope_SlopeValue2 = new Guid(VCDIDs.VCDElement_MultiSlope_SlopeValue2);
        public static readonly Guid VCDElement_MultiSlope_SlopeValue3 = new Guid(VCDIDs.VCDElement_MultiSlope_SlopeValue3);
        public static readonly Guid VCDElement_MultiSlope_SlopeValue4 = new Guid(VCDIDs.VCDElement_MultiSlope_SlopeValue4);
        public static readonly Guid VCDElement_MultiSlope_SlopeValue5 = new Guid(VCDIDs.VCDElement_MultiSlope_SlopeValue5);
        public static readonly Guid VCDElement_MultiSlope_SlopeValue6 = new Guid(VCDIDs.VCDElement_MultiSlope_SlopeValue6);
        public static readonly Guid VCDElement_MultiSlope_SlopeValue7 = new Guid(VCDIDs.VCDElement_MultiSlope_SlopeValue7);
        public static readonly Guid VCDElement_OnePush = new Guid(VCDIDs.VCDElement_OnePush);
        public static readonly Guid VCDElement_OnePushRunning = new Guid(VCDIDs.VCDElement_OnePushRunning);
        public static readonly Guid VCDElement_PartialScanAutoCenter = new Guid(VCDIDs.VCDElement_PartialScanAutoCenter);
        public static readonly Guid VCDElement_PartialScanOffsetX = new Guid(VCDIDs.VCDElement_PartialScanOffsetX);
        public static readonly Guid VCDElement_PartialScanOffsetY = new Guid(VCDIDs.VCDElement_PartialScanOffsetY);
        public static readonly Guid VCDElement_ResetValue = new Guid(VCDIDs.VCDElement_ResetValue);
        public static readonly Guid VCDElement_SoftwareTrigger = new Guid(VCDIDs.VCDElement_SoftwareTrigger);
        public static readonly Guid VCDElement_StrobeDelay = new Guid(VCDIDs.VCDElement_StrobeDelay);
        public static readonly Guid VCDElement_StrobeDuration = new Guid(VCDIDs.VCDElement_StrobeDuration);
        public static readonly Guid VCDElement_StrobeMode = new Guid(VCDIDs.VCDElement_StrobeMode);
        public static readonly Guid VCDElement_StrobePolarity = new Guid(VCDIDs.VCDElement_StrobePolarity);
        public static readonly Guid VCDElement_Temperature = new Guid(VCDIDs.VCDElement_Temperature);
        public static readonly Guid VCDElement_TriggerDelay = new Guid(VCDIDs.VCDElement_TriggerDelay);
        public static readonly Guid VCDElement_TriggerMode = new Guid(VCDIDs.VCDElement_TriggerMode);
        public static readonly Guid VCDElement_TriggerOperation = new Guid(VCDIDs.VCDElement_TriggerOperation);
        public static readonly Guid VCDElement_TriggerPolarity = new Guid(VCDIDs.VCDElement_TriggerPolarity);
        public static readonly Guid VCDElement_Value = new Guid(VCDIDs.VCDElement_Value);
        public static readonly Guid VCDElement_WhiteBalanceBlue = new Guid(VCDIDs.VCDElement_WhiteBalanceBlue);
        public static readonly Guid VCDElement_WhiteBalanceCY = new Guid(VCDIDs.VCDElement_WhiteBalanceCY);
        public static readonly Guid VCDElement_WhiteBalanceGreen = new Guid(VCDIDs.VCDElement_WhiteBalanceGreen);
        public static readonly Guid VCDElement_WhiteBalanceMG = new Guid(VCDIDs.VCDElement_WhiteBalanceMG);
        public static readonly Guid VCDElement_WhiteBalanceMode = new Guid(VCDIDs.VCDElement_WhiteBalanceMode);
        public static readonly Guid VCDElement_WhiteBalanceRed = new Guid(VCDIDs.VCDElement_WhiteBalanceRed);
        public static readonly Guid VCDInterface_AbsoluteValue = new Guid(VCDIDs.VCDInterface_AbsoluteValue);
        public static readonly Guid VCDInterface_Button = new Guid(VCDIDs.VCDInterface_Button);
        public static readonly Guid VCDInterface_MapStrings = new Guid(VCDIDs.VCDInterface_MapStrings);
        public static readonly Guid VCDInterface_Range = new Guid(VCDIDs.VCDInterface_Range);
        public static readonly Guid VCDInterface_Switch = new Guid(VCDIDs.VCDInterface_Switch);
    }
}
