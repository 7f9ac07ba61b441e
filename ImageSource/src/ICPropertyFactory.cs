/*
 * Builds the list of camera properties for an imaging source and keeps the lookup tables that tie
 * device GUIDs to the program's own property, element and interface IDs. CreateProperties adds a
 * fixed set of dedicated property wrappers first, resetting several device ranges to their
 * defaults as it goes. It then wraps each remaining device item whose GUID appears in PropertyIDs,
 * skipping those the dedicated wrappers already cover. Next it grafts extra elements onto the
 * multi-frame-output and tone-mapping properties, and finally sorts by ID. A keyed table of
 * availability predicates decides at run time whether specific property interfaces are usable,
 * judged from the current state of other properties.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using BRARERIX.Imaging;

using Util;

namespace ImageSource
{
    /// <summary>
    /// Holds only static members: the ID tables, the property builder, reverse GUID lookups and the
    /// availability predicates with their keyed table.
    /// </summary>
    public class ICPropertyFactory
    {
        #region IDs

        /// <summary>
        /// Maps a device item GUID to a PropertyID. CreateProperties gives a device item a generic
        /// ICProperty only when its GUID is a key here, and PropertyGuid reads the table in
        /// reverse. Each key must be unique, because the collection initializer calls Add and a
        /// repeated key would throw while the type initializes. Beyond the library's GUID
        /// constants, it also lists parsed GUIDs for features such as HDR, tone mapping and
        /// multi-frame output.
        /// </summary>
        public static Dictionary<Guid, PropertyID> PropertyIDs = new Dictionary<Guid, PropertyID>()
            {
                { VCDGUIDs.VCDID_BacklightCompensation, PropertyID.BacklightCompensation },
                { VCDGUIDs.VCDID_Brightness, PropertyID.Brightness },
                { VCDGUIDs.VCDID_ColorEnable, PropertyID.ColorEnable },
                { VCDGUIDs.VCDID_ColorEnhancement, PropertyID.ColorEnhancement },
                { VCDGUIDs.VCDID_Contrast, PropertyID.Contrast },
                { VCDGUIDs.VCDID_Denoise, PropertyID.Denoise },
                { VCDGUIDs.VCDID_Exposure, PropertyID.Exposure },
                { VCDGUIDs.VCDID_Focus, PropertyID.Focus },
                { VCDGUIDs.VCDID_Gain, PropertyID.Gain },
                { VCDGUIDs.VCDID_Gamma, PropertyID.Gamma },
                { VCDGUIDs.VCDID_GPIO, PropertyID.GPIO },
                { VCDGUIDs.VCDID_Highlightreduction, PropertyID.Highlightreduction },
                { VCDGUIDs.VCDID_Hue, PropertyID.Hue },
                { VCDGUIDs.VCDID_IRCutFilter, PropertyID.IRCutFilter },
                { VCDGUIDs.VCDID_Iris, PropertyID.Iris },
                { VCDGUIDs.VCDID_MultiSlope, PropertyID.MultiSlope },
                { VCDGUIDs.VCDID_Pan, PropertyID.Pan },
                { VCDGUIDs.VCDID_PartialScanOffset, PropertyID.PartialScanOffset },
                { VCDGUIDs.VCDID_Roll, PropertyID.Roll },
                { VCDGUIDs.VCDID_Saturation, PropertyID.Saturation },
                { VCDGUIDs.VCDID_Sharpness, PropertyID.Sharpness },
                { VCDGUIDs.VCDID_SignalDetected, PropertyID.SignalDetected },
                { VCDGUIDs.VCDID_Strobe, PropertyID.Strobe },
                { VCDGUIDs.VCDID_TestPattern, PropertyID.TestPattern },
                { VCDGUIDs.VCDID_Tilt, PropertyID.Tilt },
                { VCDGUIDs.VCDID_TriggerMode, PropertyID.TriggerMode },
                { VCDGUIDs.VCDID_VCRCompatibilityMode, PropertyID.VCRCompatibilityMode },
                { VCDGUIDs.VCDID_WhiteBalance, PropertyID.WhiteBalance },
                { VCDGUIDs.VCDID_Zoom, PropertyID.Zoom },
                
                { Guid.Parse("{8A78DF27-48BE-4B8E-9D8F-B2E30B326C53}"), PropertyID.HDR },
                { Guid.Parse("{376F685D-1A33-4FE5-A003-C64407D2CA4A}"), PropertyID.HDR2 },
                { Guid.Parse("{1D375095-2698-4A1F-8F2F-D82E5BBC8E56}"), PropertyID.ImageStabilization },
                { Guid.Parse("{1D375096-2698-4A1F-8F2F-D82E5BBC8E56}"), PropertyID.NoiseReduction },
                { Guid.Parse("{D01C48E6-C168-45F9-9191-AE234C9DB868}"), PropertyID.FaceDetection },
                { Guid.Parse("{63F62CFB-90FC-4D03-94D1-C9481F667221}"), PropertyID.WDR },
                { Guid.Parse("{3D505AC4-1A28-428B-83E5-85AA8EB441C1}"), PropertyID.ToneMapping },
                { Guid.Parse("{49FC0326-2042-44A9-9712-CB390AEB2B50}"), PropertyID.MultiFrameOutputMode },
                
                { Guid.Parse("{3fed43e9-1da9-490c-b75c-2572053f9b29}"), PropertyID.PerspectiveCorrection },
                { Guid.Parse("{a4b39b5c-2fba-4e67-b088-5596816a73fb}"), PropertyID.Vingetting },
                { Guid.Parse("{f1b36c68-900e-4422-bcb8-ed47d73ded6b}"), PropertyID.Equalize },
                { Guid.Parse("{b6f9491f-b3bd-421a-b5a4-d62b98334f5f}"), PropertyID.WarpPerspective },
                
                
                { Guid.Parse("73b7e72b-56de-4fdd-8332-3cbd0cf7f8fe"), PropertyID.DebugOverlay },
                { Guid.Parse("15fcb46a-02b0-4e46-a4b2-a8a76b2a8f60"), PropertyID.GPU },
                { Guid.Parse("991951a3-b14d-445a-b252-5441929a6d85"), PropertyID.CRACorrection },
                { Guid.Parse("ba9c749a-950c-4295-babd-c94fddd52e85"), PropertyID.ImageAverage },
            };
        /// <summary>
        /// Maps a device element GUID to a PropertyElementID. Some element IDs appear under more
        /// than one GUID: Auto is reached both from the library's Auto constant and from a parsed
        /// GUID, and Auto_TemperaturePreset appears twice. Lookups from GUID to ID work for every
        /// key, but ElementGuid can return only one of those GUIDs.
        /// </summary>
        public static Dictionary<Guid, PropertyElementID> ElementIDs = new Dictionary<Guid, PropertyElementID>()
            {
                { Guid.Parse("{809d6b26-65d2-4048-ad50-dc67c08cce30}"), PropertyElementID.CRACalibration },
                { Guid.Parse("{8ca5b32d-02b3-4a5e-84df-139354d64dbd}"), PropertyElementID.ToneMapping16Bit },
                { Guid.Parse("{a0d68a4a-23cd-4b33-9461-c57d4181a148}"), PropertyElementID.EqualizeStrength },
                
                { Guid.Parse("{202ca148-56e5-4c17-ae3e-d2762af53e1f}"), PropertyElementID.VingettingPower },
                { Guid.Parse("{8e7372d9-427a-49e0-a623-aa5a1a79bc3a}"), PropertyElementID.VingettingLowerBound },
                { Guid.Parse("{02c58dde-e460-4b58-97a6-3f2984448240}"), PropertyElementID.VingettingHigherBound },
                { Guid.Parse("{95d56075-eca5-4cf4-a724-077b9c25c5e3}"), PropertyElementID.VingettingInner },
                { Guid.Parse("{b36235e6-ebf6-4a08-bade-1a4b7c80097a}"), PropertyElementID.VingettingOuter },
                
                { Guid.Parse("{a22bca96-d555-474d-b563-8b75e89b378b}"), PropertyElementID.PerspectiveCorrectionStrength },
                { Guid.Parse("{aa99c20b-b064-4148-b22d-50cea5c4f027}"), PropertyElementID.PerspectiveCorrectionOffsetX },
                { Guid.Parse("{236125c5-0825-402e-b199-3007e1f2c45c}"), PropertyElementID.PerspectiveCorrectionOffsetY },
                
                { Guid.Parse("{48D2D5F5-0BED-4D5A-AA7C-B8A8C41C1179}"), PropertyElementID.ToneMappingA },
                { Guid.Parse("{8A1A5755-A562-470B-9842-97B08791144C}"), PropertyElementID.ToneMappingB },
                { Guid.Parse("{E6D1FED4-C28A-431D-B9EC-0FCE3566235A}"), PropertyElementID.ToneMappingC },
                { Guid.Parse("{C16EDC91-F590-48AC-9D8C-116196DF3301}"), PropertyElementID.CustomizeGainValues },
                { Guid.Parse("{6DD130C3-2195-4176-9309-B7595F60F2A9}"), PropertyElementID.Gain0 },
                { Guid.Parse("{4E6E7BA9-D378-4790-9374-9D38DC6013DB}"), PropertyElementID.Gain1 },
                { Guid.Parse("{C201436E-7A99-451D-AEF5-795F27F9AE8A}"), PropertyElementID.Gain2 },
                { Guid.Parse("{C2DA90D4-3711-40E2-BE21-E673D26F44B4}"), PropertyElementID.Gain3 },
                { Guid.Parse("{519634B0-E3E1-4360-BA2D-8331A9557595}"), PropertyElementID.Exposure0 },
                { Guid.Parse("{126322AB-7152-42AB-916A-28B2AB07F137}"), PropertyElementID.Exposure1 },
                { Guid.Parse("{1FBC5CCA-0041-4B58-B679-0409929170FA}"), PropertyElementID.Exposure2 },
                { Guid.Parse("{17BAA678-E158-486B-9A4D-1CC1DD8BF950}"), PropertyElementID.Exposure3 },
                { Guid.Parse("{311CD3F1-8DF8-4566-95C9-A6F3A47C7678}"), PropertyElementID.FrameCount },
                
                { Guid.Parse("{A72E61AD-B5C5-45F2-BF96-52651534988E}"), PropertyElementID.ToneMappingContrast }, 
                { Guid.Parse("{BD2F432A-02C1-4F32-9AEB-687CA117D2E7}"), PropertyElementID.ToneMappingIntensity },
                
                { VCDGUIDs.VCDElement_Auto, PropertyElementID.Auto },
                { VCDGUIDs.VCDElement_Auto_Preset, PropertyElementID.Auto_Preset },
                { VCDGUIDs.VCDElement_Auto_TemperaturePreset, PropertyElementID.Auto_TemperaturePreset },
                { VCDGUIDs.VCDElement_AutoMaxValue, PropertyElementID.AutoMaxValue },
                { Guid.Parse("{F5BC6AA6-46B5-4B7F-AEEC-A691CCCC02CE}"), PropertyElementID.HDR_Factor },
                { Guid.Parse("{65190391-1ad8-4e91-9021-66d64090cc85}"), PropertyElementID.AutoMinValue },
                { Guid.Parse("{d229f342-4743-4dba-a623-0e111d9254e7}"), PropertyElementID.Auto_TemperaturePreset },
                { Guid.Parse("{bcb294c9-6fef-401c-aded-f37bd8e55fe4}"), PropertyElementID.HDR_Strength },
                { Guid.Parse("{bcb294cb-6fef-401c-aded-f37bd8e55fe4}"), PropertyElementID.HDR_Contrast },
                { Guid.Parse("{bcb294cc-6fef-401c-aded-f37bd8e55fe4}"), PropertyElementID.Auto },
                { Guid.Parse("{bcb294cd-6fef-401c-aded-f37bd8e55fe4}"), PropertyElementID.HDR_Saturation },
                { Guid.Parse("{bcb294ca-6fef-401c-aded-f37bd8e55fe4}"), PropertyElementID.HDR_BrightenUpShadows },
                
                { VCDGUIDs.VCDElement_AutoMaxValueAuto, PropertyElementID.AutoMaxValueAuto },
                { VCDGUIDs.VCDElement_AutoReference, PropertyElementID.AutoReference },
                { VCDGUIDs.VCDElement_AutoRoiBottom, PropertyElementID.AutoRoiBottom },
                { VCDGUIDs.VCDElement_AutoRoiEnable, PropertyElementID.AutoRoiEnable },
                { VCDGUIDs.VCDElement_AutoRoiHeightRelative, PropertyElementID.AutoRoiHeightRelative },
                { VCDGUIDs.VCDElement_AutoRoiLeft, PropertyElementID.AutoRoiLeft },
                { VCDGUIDs.VCDElement_AutoRoiLeftRelative, PropertyElementID.AutoRoiLeftRelative },
                { VCDGUIDs.VCDElement_AutoRoiRight, PropertyElementID.AutoRoiRight },
                { VCDGUIDs.VCDElement_AutoRoiTop, PropertyElementID.AutoRoiTop },
                { VCDGUIDs.VCDElement_AutoRoiTopRelative, PropertyElementID.AutoRoiTopRelative },
                { VCDGUIDs.VCDElement_AutoRoiWidthRelative, PropertyElementID.AutoRoiWidthRelative },
                { VCDGUIDs.VCDElement_GPIOIn, PropertyElementID.GPIOIn },
                { VCDGUIDs.VCDElement_GPIOOut, PropertyElementID.GPIOOut },
                { VCDGUIDs.VCDElement_GPIORead, PropertyElementID.GPIORead },
                { VCDGUIDs.VCDElement_GPIOWrite, PropertyElementID.GPIOWrite },
                { VCDGUIDs.VCDElement_MultiSlope_ResetValue0, PropertyElementID.MultiSlope_ResetValue0 },
                { VCDGUIDs.VCDElement_MultiSlope_ResetValue1, PropertyElementID.MultiSlope_ResetValue1 },
                { VCDGUIDs.VCDElement_MultiSlope_ResetValue2, PropertyElementID.MultiSlope_ResetValue2 },
                { VCDGUIDs.VCDElement_MultiSlope_ResetValue3, PropertyElementID.MultiSlope_ResetValue3 },
                { VCDGUIDs.VCDElement_MultiSlope_ResetValue4, PropertyElementID.MultiSlope_ResetValue4 },
                { VCDGUIDs.VCDElement_MultiSlope_ResetValue5, PropertyElementID.MultiSlope_ResetValue5 },
                { VCDGUIDs.VCDElement_MultiSlope_ResetValue6, PropertyElementID.MultiSlope_ResetValue6 },
                { VCDGUIDs.VCDElement_MultiSlope_ResetValue7, PropertyElementID.MultiSlope_ResetValue7 },
                { VCDGUIDs.VCDElement_MultiSlope_SlopeValue0, PropertyElementID.MultiSlope_SlopeValue0 },
                { VCDGUIDs.VCDElement_MultiSlope_SlopeValue1, PropertyElementID.MultiSlope_SlopeValue1 },
                { VCDGUIDs.VCDElement_MultiSlope_SlopeValue2, PropertyElementID.MultiSlope_SlopeValue2 },
                { VCDGUIDs.VCDElement_MultiSlope_SlopeValue3, PropertyElementID.MultiSlope_SlopeValue3 },
                { VCDGUIDs.VCDElement_MultiSlope_SlopeValue4, PropertyElementID.MultiSlope_SlopeValue4 },
                { VCDGUIDs.VCDElement_MultiSlope_SlopeValue5, PropertyElementID.MultiSlope_SlopeValue5 },
                { VCDGUIDs.VCDElement_MultiSlope_SlopeValue6, PropertyElementID.MultiSlope_SlopeValue6 },
                { VCDGUIDs.VCDElement_MultiSlope_SlopeValue7, PropertyElementID.MultiSlope_SlopeValue7 },
                { VCDGUIDs.VCDElement_OnePush, PropertyElementID.OnePush },
                { VCDGUIDs.VCDElement_OnePushRunning, PropertyElementID.OnePushRunning },
                { VCDGUIDs.VCDElement_PartialScanAutoCenter, PropertyElementID.PartialScanAutoCenter },
                { VCDGUIDs.VCDElement_PartialScanOffsetX, PropertyElementID.PartialScanOffsetX },
                { VCDGUIDs.VCDElement_PartialScanOffsetY, PropertyElementID.PartialScanOffsetY },
                { VCDGUIDs.VCDElement_ResetValue, PropertyElementID.ResetValue },
                { VCDGUIDs.VCDElement_SoftwareTrigger, PropertyElementID.SoftwareTrigger },
                { VCDGUIDs.VCDElement_StrobeDelay, PropertyElementID.StrobeDelay },
                { VCDGUIDs.VCDElement_StrobeDuration, PropertyElementID.StrobeDuration },
                { VCDGUIDs.VCDElement_StrobeMode, PropertyElementID.StrobeMode },
                { VCDGUIDs.VCDElement_StrobePolarity, PropertyElementID.StrobePolarity },
                { VCDGUIDs.VCDElement_Temperature, PropertyElementID.Temperature },
                { VCDGUIDs.VCDElement_TriggerDelay, PropertyElementID.TriggerDelay },
                { VCDGUIDs.VCDElement_TriggerMode, PropertyElementID.TriggerMode },
                { VCDGUIDs.VCDElement_TriggerOperation, PropertyElementID.TriggerOperation },
                { VCDGUIDs.VCDElement_TriggerPolarity, PropertyElementID.TriggerPolarity },
                { VCDGUIDs.VCDElement_Value, PropertyElementID.Value },
                { VCDGUIDs.VCDElement_WhiteBalanceBlue, PropertyElementID.WhiteBalanceBlue },
                { VCDGUIDs.VCDElement_WhiteBalanceCY, PropertyElementID.WhiteBalanceCY },
                { VCDGUIDs.VCDElement_WhiteBalanceGreen, PropertyElementID.WhiteBalanceGreen },
                { VCDGUIDs.VCDElement_WhiteBalanceMG, PropertyElementID.WhiteBalanceMG },
                { VCDGUIDs.VCDElement_WhiteBalanceMode, PropertyElementID.WhiteBalanceMode },
                { VCDGUIDs.VCDElement_WhiteBalanceRed, PropertyElementID.WhiteBalanceRed },
            };
        /// <summary>
        /// Maps the library's five interface GUIDs (absolute value, button, string map, range and
        /// switch) to PropertyInterfaceID; InterfaceGuid reads it in reverse.
        /// </summary>
        public static Dictionary<Guid, PropertyInterfaceID> InterfaceIDs = new Dictionary<Guid, PropertyInterfaceID>()
            {
                { VCDGUIDs.VCDInterface_AbsoluteValue, PropertyInterfaceID.AbsoluteValue },
                { VCDGUIDs.VCDInterface_Button, PropertyInterfaceID.Button },
                { VCDGUIDs.VCDInterface_MapStrings, PropertyInterfaceID.MapStrings },
                { VCDGUIDs.VCDInterface_Range, PropertyInterfaceID.Range },
                { VCDGUIDs.VCDInterface_Switch, PropertyInterfaceID.Switch },
            };

        #endregion

        // Creator methods

        public static List<Property> CreateProperties(ICImageSource source)
        {
            // The order of additions here does not decide the final order, because the list is
            // sorted by ID before it is returned. The first three properties are added only when
            // the device reports the matching feature as available. Video format and the three
            // correction properties are added for every device.
            var properties = new List<Property>();

            // create video norm property
            if (source.IC.VideoNormAvailable)
                properties.Add(new ICVideonormProperty(source));
            // create input channel property
            if (source.IC.InputChannelAvailable)
                properties.Add(new ICInputChannelProperty(source));

            // create frame rate property
            if (source.IC.DeviceFrameRateAvailable)
                properties.Add(new ICFramerateProperty(source));

            // create video format property
            properties.Add(new ICVideoformatProperty(source));
            
            // property: perspective correction 
            properties.Add(new ICPerspectiveCorrectionProperty(source));
            // property: viggeting correction 
            properties.Add(new ICVingettingProperty(source));
            
            // property: CRP Correction 
            properties.Add(new ICCRPCorrectionProperty(source));
            
            // create property for each VCD item
            var excluding = new List<Guid>();
            // Each GUID excluded here gets a dedicated wrapper below, and each is also a key in
            // PropertyIDs. Without the exclusion, the generic loop would add a second property
            // with the same ID for the same device item.
            excluding.Add(VCDGUIDs.VCDID_Brightness);
            excluding.Add(VCDGUIDs.VCDID_Contrast);
            excluding.Add(VCDGUIDs.VCDID_Gamma);
            excluding.Add(VCDGUIDs.VCDID_Hue);
            excluding.Add(VCDGUIDs.VCDID_Saturation);
            excluding.Add(VCDGUIDs.VCDID_Denoise);
            excluding.Add(VCDGUIDs.VCDID_Sharpness);
            // This is the tone-mapping GUID from PropertyIDs. It is excluded because the
            // tone-mapping property, when added, comes from the Y16/Y800 branch below.
            excluding.Add(Guid.Parse("{3D505AC4-1A28-428B-83E5-85AA8EB441C1}"));
            // The test is a case-sensitive substring match on the device name. For a matching
            // device, no Focus property is built from the device items.
            if(source.IC.Device.Contains("AFU420-CCS"))
                excluding.Add(VCDGUIDs.VCDID_Focus);

            // These calls take the string ID constants from VCDIDs, while the exclusion list uses
            // Guid values from VCDGUIDs. Each dedicated wrapper is built first, and then the
            // device's Value range for that item is set back to its reported Default.
            properties.Add(new ICBrightnessProperty(source));
            // When the device has no Value/Range interface for the item, SetRangeDefault changes
            // nothing, so devices without the item pass through.
            SetRangeDefault(source.IC, VCDIDs.VCDID_Brightness);
            
            properties.Add(new ICContrastProperty(source));
            SetRangeDefault(source.IC, VCDIDs.VCDID_Contrast);

            properties.Add(new ICGammaProperty(source));
            SetRangeDefault(source.IC, VCDIDs.VCDID_Gamma);

            properties.Add(new ICSharpnessProperty(source));
            SetRangeDefault(source.IC, VCDIDs.VCDID_Sharpness);

            properties.Add(new ICDenoiseProperty(source));
            SetRangeDefault(source.IC, VCDIDs.VCDID_Denoise);

            // The stacking and image-average properties are added with no range reset, because no
            // device range is tied to them here.
            properties.Add(new ICStackingProperty(source));
            properties.Add(new ICSImageAverageProperty(source));

            properties.Add(new ICHueProperty(source));
            SetRangeDefault(source.IC, VCDIDs.VCDID_Hue);

            properties.Add(new ICSaturationProperty(source));
            SetRangeDefault(source.IC, VCDIDs.VCDID_Saturation);

            // Tone mapping is offered only if at least one of the device's video formats has a
            // name containing "Y16" or "Y800". If no format matches, no ToneMapping property
            // exists, so the tone-mapping lookup further down finds nothing and skips the
            // extension.
            if (source.IC.VideoFormats.Any((BRARERIX.Imaging.VideoFormat format) => { return format.Name.Contains("Y16") || format.Name.Contains("Y800"); } ))
            {
                properties.Add(new ICTonemappingProperty(source));
                // This turns off the device's own Value switch for the tone-mapping item,
                // addressed by its GUID string. The item is on the exclusion list, so the loop
                // builds no generic wrapper for it.
                DisableSwitch(source.IC, "{3D505AC4-1A28-428B-83E5-85AA8EB441C1}");
            }

            // The debug overlay property is added for every source, with no device check.
            properties.Add(new ICDebugOverlayProperty(source));

            // The loop runs through every device item once and keeps only those that are not
            // excluded and are known to PropertyIDs. Items with unknown GUIDs are dropped without
            // any message.
            foreach (VCDPropertyItem item in source.IC.VCDPropertyItems)
            {
                // A failure on one item is caught so the other items are still processed. The
                // catch covers both the GUID checks and the ICProperty constructor.
                try
                {
                    if (excluding.Contains(item.ItemGUID))
                        continue;

                    if (PropertyIDs.ContainsKey(item.ItemGUID))
                    {
                        // The generic wrapper is built straight from the device item, so its
                        // elements and interfaces follow whatever the device reports for that
                        // item.
                        properties.Add(new ICProperty(source, item));
                    }
                }
                catch
                {
                    // The failure is only written to the console, and the failed item is simply
                    // left out of the result.
                    Console.WriteLine("CreateProperties Failed @" + item.ItemID.ToString());
                }
            }

            // The multi-frame-output property can only come from the generic loop, when the device
            // reports that item. Its extra elements are set up only after every property exists.
            Property multiFrameOutputMode = properties.FirstOrDefault(p => { return p.ID == PropertyID.MultiFrameOutputMode; });
            if(multiFrameOutputMode != null)
            {
                // This runs only when the multi-frame-output property was found, so devices
                // without it never reach ICMultiFrameOutput_Elements.
                ICMultiFrameOutput_Elements.Init(multiFrameOutputMode);
            }
            
            // Here it looks for the property built in the Y16/Y800 branch. Init casts it to
            // ICProperty, so whatever property carries the ToneMapping ID must derive from
            // ICProperty, or the call throws.
            Property toneMapping = properties.FirstOrDefault(p => { return p.ID == PropertyID.ToneMapping; });
            if (toneMapping != null)
            {
                // This must run after the property is in the list and before the list is returned,
                // so callers see the extra tone-mapping elements.
                ICPropertyFactory.TonemappingExtension.Init(source, toneMapping);
            }
                
            // Properties are ordered by the numeric value of their PropertyID. For example, IDs 5
            // and 2 give 5 - 2 = 3 > 0, so the property with ID 2 comes first. List.Sort is not
            // stable, so properties that share an ID may appear in either order.
            properties.Sort((a, b) =>
            {
                return (int)a.ID - (int)b.ID;
            });
            return properties;
        }

        /// <summary>
        /// The item is a VCDIDs string ID. The range is found through the item's Value element and
        /// Range interface, and a missing interface leaves the device unchanged.
        /// </summary>
        static void SetRangeDefault(ICImagingControl ic, string item)
        {
            var range = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(item, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Range);
            if (range != null)
            {
                // Assigning Default writes the value to the device, so every call to
                // CreateProperties resets these settings.
                range.Value = range.Default;

            }
        }

        /// <summary>
        /// The switch is found the same way as in SetRangeDefault, but through the Switch
        /// interface. When it is found, it is set to false; when it is missing, the device is left
        /// unchanged.
        /// </summary>
        static void DisableSwitch(ICImagingControl ic, string item)
        {
            var valueSwitch = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(item, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Switch);
            if (valueSwitch != null)
            {
                valueSwitch.Switch = false;
            }
        }

        #region ICImagingControl VCDIds

        /// <summary>
        /// Finds, by reflection, the public field of VCDIDs whose name equals str and returns its
        /// string value. For example, "VCDID_Brightness" returns the same string that
        /// SetRangeDefault is given for brightness. Enumerable.First throws
        /// InvalidOperationException when no field has that name.
        /// </summary>
        public static string VCDIDGuid(string str)
        {
            var field = typeof(VCDIDs).GetFields().First(f => { return f.Name == str; });
            if (field != null)
                return (string)field.GetValue(null);
            return null;
        }

        #endregion

        #region Guid lookup

        /// <summary>
        /// Searches PropertyIDs for the first entry whose value is id; for example,
        /// PropertyID.Brightness returns VCDGUIDs.VCDID_Brightness. When no entry matches,
        /// FirstOrDefault yields a default pair, and its Key is returned.
        /// </summary>
        public static System.Guid PropertyGuid(PropertyID id)
        {
            return PropertyIDs.FirstOrDefault(p => { return p.Value == id; }).Key;
        }

        /// <summary>
        /// When several GUIDs map to the same element ID (Auto, Auto_TemperaturePreset), the one
        /// returned is the first in the dictionary's enumeration order.
        /// </summary>
        public static System.Guid ElementGuid(PropertyElementID id)
        {
            return ElementIDs.FirstOrDefault(p => { return p.Value == id; }).Key;
        }

        /// <summary>
        /// Searches InterfaceIDs for the entry whose value is id and returns its GUID key; like the
        /// other lookups, it returns the default pair's Key when no entry matches.
        /// </summary>
        public static System.Guid InterfaceGuid(PropertyInterfaceID id)
        {
            return InterfaceIDs.FirstOrDefault(p => { return p.Value == id; }).Key;
        }

        #endregion

        #region AvailabilityConstraints

        /// <summary>
        /// Each predicate matches the availability delegate signature but reads only the source s,
        /// ignoring p, e and i. They look up other properties in s.Properties on every call, so the
        /// answer follows the current settings. Most of them catch exceptions and fall back to a
        /// fixed answer.
        /// </summary>
        static class AvailablilityConstraints
        {
            public static bool VideoIsColor(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
            {
                // This assumes the first interface of the first element of the VideoFormat
                // property is a ListValueInterface whose Value holds the current format name.
                var videoFormat = (ListValueInterface)s.Properties.FirstOrDefault(property =>
                {
                    return property.ID == PropertyID.VideoFormat;
                }).Elements.First().Interfaces.First();

                if (videoFormat != null)
                {
                    // For a Y16 or Y800 format, colour controls count as available only when the
                    // source's BayerFormat is not MONO. For example, a Y800 format with
                    // BayerFormat.MONO returns false. A format name containing neither string
                    // falls through and returns true.
                    if (videoFormat.Value.Contains("Y16") || videoFormat.Value.Contains("Y800"))
                        return s.BayerFormat != BayerFormat.MONO;
                }

                if (videoFormat != null)
                {
                    if (videoFormat.Value.Contains("Y16") || videoFormat.Value.Contains("Y800"))
                        return false;
                }
                return true;
            }

            /// <summary>
            /// This governs the per-frame exposure/gain controls of multi-frame output, as
            /// registered in the table below. It reads the switch of the property's Auto element.
            /// </summary>
            public static bool MultiFrameOutputModeExposureGainAvailable(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
            {
                try
                {
                    // If the property or the element is missing, the chained lookup throws a
                    // NullReferenceException, which is caught, and the method returns true.
                    var mode = (SwitchInterface)s.Properties.FirstOrDefault(
                        property => { return property.ID == PropertyID.MultiFrameOutputMode; })
                        .Elements.FirstOrDefault(element => { return element.ID == PropertyElementID.Auto; })
                        .Interfaces.FirstOrDefault(itf => { return itf.ID == PropertyInterfaceID.Switch; });

                    // The controls are available only while the Auto switch is available and off.
                    // For example, Available = true with Switch = true returns false and hides
                    // Exposure0 through Gain3. A missing switch interface returns true.
                    if (mode != null)
                        return (mode.Available && !mode.Switch);
                }
                catch { }
                return true;
            }

            /// <summary>
            /// It returns true only when the current format name contains "Y16" or "RGB64". Any
            /// failure during the lookup, such as a missing VideoFormat property, returns false.
            /// </summary>
            public static bool VideoIs16BPP(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
            {
                try
                {
                    var videoFormat = (ListValueInterface)s.Properties.FirstOrDefault(property =>
                    {
                        return property.ID == PropertyID.VideoFormat;
                    }).Elements.First().Interfaces.First();
                    
                    if (videoFormat != null)
                    {
                        if (videoFormat.Value.Contains("Y16") || videoFormat.Value.Contains("RGB64"))
                            return true;
                    }
                }
                catch { }
                return false;
            }

            /// <summary>
            /// This governs the device's own Exposure and Gain controls. They are available only
            /// while the multi-frame-output Value switch exists, is available and is off, so
            /// turning that mode on hides them.
            /// </summary>
            public static bool ExposureGainAvailableInMFO(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
            {
                try
                {
                    var multiFrameOutputMode_Property = s.Properties.FirstOrDefault(property => { return property.ID == PropertyID.MultiFrameOutputMode; });
                    // Each lookup step is checked for null, so a device without multi-frame output
                    // gets true, and its Exposure and Gain stay available.
                    if(multiFrameOutputMode_Property != null)
                    {
                        var multiFrameOutputMode_Element = multiFrameOutputMode_Property.Elements.FirstOrDefault(element => { return element.ID == PropertyElementID.Value; });
                        if(multiFrameOutputMode_Element != null)
                        {
                            var multiFrameOutputMode = (SwitchInterface)multiFrameOutputMode_Element.Interfaces.FirstOrDefault(itf => { return itf.ID == PropertyInterfaceID.Switch; });
                            if (multiFrameOutputMode != null)
                                return (multiFrameOutputMode.Available && !multiFrameOutputMode.Switch);
                        }
                    }
                }
                catch { }
                return true;
            }

            /// <summary>
            /// It returns true when the tone-mapping Value switch is available and off, or when
            /// that switch cannot be found. The table uses it for Gamma, so Gamma is usable only
            /// while tone mapping is not on.
            /// </summary>
            public static bool TonemappingDisabled(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
            {
                try
                {
                    var toneMapping_Property = s.Properties.FirstOrDefault(property => { return property.ID == PropertyID.ToneMapping; });
                    if (toneMapping_Property != null)
                    {
                        var toneMapping_Element = toneMapping_Property.Elements.FirstOrDefault(element => { return element.ID == PropertyElementID.Value; });
                        if (toneMapping_Element != null)
                        {
                            var toneMapping = (SwitchInterface)toneMapping_Element.Interfaces.FirstOrDefault(itf => { return itf.ID == PropertyInterfaceID.Switch; });
                            if (toneMapping != null)
                                return (toneMapping.Available && !toneMapping.Switch);
                        }
                    }
                }
                catch { }
                return true;
            }
            /// <summary>
            /// The exact inverse of TonemappingDisabled. As a result, the tone-mapping sub-controls
            /// are hidden whenever the switch can't be found.
            /// </summary>
            public static bool TonemappingEnabled(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
            {
                // Because Available is part of the test, a switch that exists but is not Available
                // makes TonemappingDisabled false and this method true, so the sub-controls stay
                // visible.
                return !TonemappingDisabled(s, p, e, i);
            }


            /// <summary>
            /// It returns false when the source's string form contains the same device-name
            /// substring that CreateProperties uses to exclude Focus; an exception while building
            /// that string returns true.
            /// </summary>
            public static bool FocusAvailableAFU(ImageSource s, Property p, PropertyElement e, PropertyInterface i)
            {
                try
                {
                    return !s.ToString().Contains("AFU420-CCS");
                }
                catch { }
                return true;
            }
        }

        #endregion

        #region AvailabilityConstraints DataTable

        /// <summary>
        /// The public setter replaces the whole table. Keys join the names of the property, element
        /// and interface enum values with no separator, so a lookup must build its key the same
        /// way.
        /// </summary>
        public static Dictionary<string, ICVCDPropertyInterface.AvailabilityConstraintDelegate> AvailabilityConstraints
        {
            get { return availabilityConstraints; }
            set { availabilityConstraints = value; }
        }
        /// <summary>
        /// For example, Exposure, Value and AbsoluteValue give the key
        /// "ExposureValueAbsoluteValue". Any interface whose key is not in this table gets no
        /// predicate from here. The two tone-mapping entries cover the contrast element added by
        /// TonemappingExtension and an intensity element.
        /// </summary>
        private static Dictionary<string, ICVCDPropertyInterface.AvailabilityConstraintDelegate> availabilityConstraints
            = new Dictionary<string, ICVCDPropertyInterface.AvailabilityConstraintDelegate>()
        {
            { PropertyID.Exposure.ToString() + PropertyElementID.Value.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(), AvailablilityConstraints.ExposureGainAvailableInMFO},
            { PropertyID.Exposure.ToString() + PropertyElementID.Auto.ToString() + PropertyInterfaceID.Switch.ToString(), AvailablilityConstraints.ExposureGainAvailableInMFO},
            { PropertyID.Gain.ToString() + PropertyElementID.Value.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(), AvailablilityConstraints.ExposureGainAvailableInMFO},
            { PropertyID.Gain.ToString() + PropertyElementID.Auto.ToString() + PropertyInterfaceID.Switch.ToString(), AvailablilityConstraints.ExposureGainAvailableInMFO},
            
            { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Exposure0.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(), AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
            { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Exposure1.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(), AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
            { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Exposure2.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(), AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
            { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Exposure3.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(), AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
            { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Gain0.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(), AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
            { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Gain1.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(), AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
            { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Gain2.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(), AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
            { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.Gain3.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(), AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
            { PropertyID.MultiFrameOutputMode.ToString() + PropertyElementID.CustomizeGainValues.ToString() + PropertyInterfaceID.Switch.ToString(), AvailablilityConstraints.MultiFrameOutputModeExposureGainAvailable},
            
            { PropertyID.Hue.ToString() + PropertyElementID.Value.ToString() + PropertyInterfaceID.Range.ToString(), AvailablilityConstraints.VideoIsColor},
            { PropertyID.Saturation.ToString() + PropertyElementID.Value.ToString() + PropertyInterfaceID.Range.ToString(), AvailablilityConstraints.VideoIsColor},
            
            { PropertyID.Gamma.ToString() + PropertyElementID.Value.ToString() + PropertyInterfaceID.Range.ToString(), AvailablilityConstraints.TonemappingDisabled},
            
            { PropertyID.ToneMapping.ToString() + PropertyElementID.ToneMappingIntensity.ToString() + PropertyInterfaceID.AbsoluteValue.ToString(), AvailablilityConstraints.TonemappingEnabled},
            { PropertyID.ToneMapping.ToString() + PropertyElementID.ToneMappingContrast.ToString() + PropertyInterfaceID.Range.ToString(), AvailablilityConstraints.TonemappingEnabled},
        };
        #endregion
        
        
        public static class TonemappingExtension
        {
            /// <summary>
            /// Adds two elements to the tone-mapping property. Each element is given a new
            /// interface list, and the interface is then created with that element and added to
            /// that same list, because the interface constructor needs its element. p must be an
            /// ICProperty, because the final AddElements call casts it.
            /// </summary>
            public static void Init(ICImageSource source, Property p)
            {
                #region ToneMapping16Bit
                List<PropertyInterface> toneMapping16BitInterfaces = new List<PropertyInterface>();
                ICPropertyElement toneMapping16BitElement = new ICPropertyElement(p, PropertyElementID.ToneMapping16Bit, toneMapping16BitInterfaces, ICPropertyFactory.ElementGuid(PropertyElementID.ToneMapping16Bit));
                // The 16-bit element gets a custom switch interface constructed with the value
                // true.
                toneMapping16BitInterfaces.Add(new ICFilterProperty.CustomSwitchInterface(toneMapping16BitElement, true));
                #endregion
                #region ToneMappingContrast
                List<PropertyInterface> toneMappingContrastInterfaces = new List<PropertyInterface>();
                ICPropertyElement toneMappingContrastElement = new ICPropertyElement(p, PropertyElementID.ToneMappingContrast, toneMappingContrastInterfaces, ICPropertyFactory.ElementGuid(PropertyElementID.ToneMappingContrast));
                // The contrast element gets a custom range interface built with the fixed
                // arguments 100, 200 and 120. Its Range key in the availability table ties it to
                // TonemappingEnabled.
                toneMappingContrastInterfaces.Add(new ICFilterProperty.CustomRangeInterface(toneMappingContrastElement, 100, 200, 120));
                #endregion
                
                ((ICProperty)p).AddElements(new List<PropertyElement>() { toneMappingContrastElement, toneMapping16BitElement });
            }
        }
    }
}
