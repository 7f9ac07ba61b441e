// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: the string ids of the
// device's property items, elements and interfaces, simulated by the stubs project.
namespace BRARERIX.Imaging
{
    /// <summary>
    /// Item, element and interface ids as strings. Each field is the string form of the
    /// VCDGUIDs field of the same name, so string and GUID look-ups agree. The values are
    /// fixed: saved device states keep them.
    /// </summary>
    public static class VCDIDs
    {
        public const string VCDID_BacklightCompensation = "{9582A16C-0463-47F1-900F-6FCAC843199D}";
        public const string VCDID_Brightness = "{21CAB6DD-826D-49EB-9951-E9C138997A97}";
        public const string VCDID_ColorEnable = "{212324B3-314C-40A8-98F2-C38EDC237028}";
        public const string VCDID_ColorEnhancement = "{34BFD76E-7C8D-4D1B-B950-927B3C52BCA2}";
        public const string VCDID_Contrast = "{199C0FB5-619F-4996-83A6-9BBECB9240A1}";
        public const string VCDID_Denoise = "{10B2EC80-0107-445A-9588-08989C722559}";
        public const string VCDID_Exposure = "{E9647220-1E1C-4698-A1F6-2C70517D1468}";
        public const string VCDID_Focus = "{49225BAB-1F9F-48B3-B7F1-83389D2783AB}";
        public const string VCDID_GPIO = "{49AAA7AA-5CD1-4AFE-BB89-118F491BA8EB}";
        public const string VCDID_Gain = "{8B5F5885-B227-446E-B9FF-20190A7585D7}";
        public const string VCDID_Gamma = "{AADDBDEB-B73B-4C70-8BA5-BF3F94149BFD}";
        public const string VCDID_Highlightreduction = "{032769E2-9F72-4839-9DA3-81ECEDACC91F}";
        public const string VCDID_Hue = "{01DCBA2E-B69A-447E-B79B-CD74CA72B3F4}";
        public const string VCDID_IRCutFilter = "{96DBBE9F-F39D-468D-BB70-A2929706896B}";
        public const string VCDID_Iris = "{699D5E73-08EC-416C-9BB0-1D27B052E6CD}";
        public const string VCDID_MultiSlope = "{C2576205-C2ED-49DA-A175-3505062CA4A1}";
        public const string VCDID_Pan = "{239381A0-141D-46C4-96C4-37D531511FD4}";
        public const string VCDID_PartialScanOffset = "{13235C31-1018-4E52-998E-F89951758DB8}";
        public const string VCDID_Roll = "{2A191D96-4B02-49A3-A98C-55438BA3E23B}";
        public const string VCDID_Saturation = "{10531D56-7F25-44B8-815B-C5B2FAD5E59C}";
        public const string VCDID_Sharpness = "{5D836E4E-C0F5-45F4-990D-21AE426004C9}";
        public const string VCDID_SignalDetected = "{4B408394-FD3B-4E44-9169-8C69CF1D0704}";
        public const string VCDID_Strobe = "{C28A9F98-4214-4131-94AA-40E9F63CBE7F}";
        public const string VCDID_TestPattern = "{741F2133-DE12-4DA4-8968-F2011B246039}";
        public const string VCDID_Tilt = "{4F3AEBF7-960F-46B0-A0B5-374103013165}";
        public const string VCDID_TriggerMode = "{01FDEB34-F790-4A2D-B09E-3E9AF887D688}";
        public const string VCDID_VCRCompatibilityMode = "{07649A5F-6C18-4DA3-885F-63185B633CBC}";
        public const string VCDID_WhiteBalance = "{7B2F24D4-5FA8-49E9-A6F4-FEEAE11E4D48}";
        public const string VCDID_Zoom = "{979CC0B2-6692-4C06-8E1C-37166105C4CE}";
        public const string VCDElement_Auto = "{D9B38BEA-DF78-46B8-8136-A8AB5B674AF8}";
        public const string VCDElement_AutoMaxValue = "{1A09B2CE-D7B1-4B1D-891D-2D746C489A85}";
        public const string VCDElement_AutoMaxValueAuto = "{0C04251B-00B6-4A34-8C5B-FF7F933AB600}";
        public const string VCDElement_AutoReference = "{17BD8B93-8FB8-4E18-9CBE-7AB0A439820B}";
        public const string VCDElement_AutoRoiBottom = "{CEFF277B-FFF6-47D8-B2F8-01E6799EDAE6}";
        public const string VCDElement_AutoRoiEnable = "{4D610720-1440-4307-9A52-375AF6CD49B2}";
        public const string VCDElement_AutoRoiHeightRelative = "{63E39D2F-17EB-46A9-B2C2-07EDB379918B}";
        public const string VCDElement_AutoRoiLeft = "{54153F99-7DEE-401E-9711-08FABC51AC10}";
        public const string VCDElement_AutoRoiLeftRelative = "{2FCA62DE-B3FA-48E9-B227-CE6052811353}";
        public const string VCDElement_AutoRoiRight = "{1007C103-E705-4E6E-963A-F8AE39D5657F}";
        public const string VCDElement_AutoRoiTop = "{86ABFE34-EACF-4769-AE33-18757B0AA5D5}";
        public const string VCDElement_AutoRoiTopRelative = "{322C5A1B-3FAE-4DBF-9F69-D0FDAD7B70F0}";
        public const string VCDElement_AutoRoiWidthRelative = "{679AC23F-A836-4C81-A2FD-11D6F1EF9591}";
        public const string VCDElement_Auto_Preset = "{65CDBB9E-DECE-494F-B87B-444AE0D1FDEE}";
        public const string VCDElement_Auto_TemperaturePreset = "{DE48D0DF-CE6F-4D3C-B47D-0C928323E670}";
        public const string VCDElement_GPIOIn = "{7490F155-C231-4E5C-B79E-6C58013C47CC}";
        public const string VCDElement_GPIOOut = "{490CB0D9-262C-465C-BD0E-F35E77E1745E}";
        public const string VCDElement_GPIORead = "{88E07983-0EB3-4569-A70E-034D6A18FA91}";
        public const string VCDElement_GPIOWrite = "{3110C8DA-CD9D-4F23-B00F-EDB67AFC2F56}";
        public const string VCDElement_MultiSlope_ResetValue0 = "{43279681-3A50-495E-9F36-10270A90C8D6}";
        public const string VCDElement_MultiSlope_ResetValue1 = "{4E55C318-B1FD-4B18-8190-D62288A88449}";
        public const string VCDElement_MultiSlope_ResetValue2 = "{C8BACA82-3F67-4246-BEDC-03D819C1404E}";
        public const string VCDElement_MultiSlope_ResetValue3 = "{8FDB69A3-32C1-4101-ABEF-8357860D1E2A}";
        public const string VCDElement_MultiSlope_ResetValue4 = "{D0890F11-46B4-40BF-8461-5D6BBC007AF0}";
        public const string VCDElement_MultiSlope_ResetValue5 = "{77442F63-B5C7-43C5-A91E-00EE6107431B}";
        public const string VCDElement_MultiSlope_ResetValue6 = "{D4B32E55-F628-4D2C-892D-05B2C9FBDBA5}";
        public const string VCDElement_MultiSlope_ResetValue7 = "{A69AFDF2-8B17-44C2-AF82-6E5E8E791BF0}";
        public const string VCDElement_MultiSlope_SlopeValue0 = "{24FE409E-50CA-468B-A4B7-75198D51B9D5}";
        public const string VCDElement_MultiSlope_SlopeValue1 = "{369AABDC-4F07-4317-BAB0-AC6B97FE0732}";
        public const string VCDElement_MultiSlope_SlopeValue2 = "{2774EC25-1821-4F95-BDDF-8B5013065A65}";
        public const string VCDElement_MultiSlope_SlopeValue3 = "{3881DE89-77A7-434E-A75A-9BD111DFF708}";
        public const string VCDElement_MultiSlope_SlopeValue4 = "{F1ECF1FC-F89B-44CC-9D44-BEC78BBED70F}";
        public const string VCDElement_MultiSlope_SlopeValue5 = "{F17054D6-16F3-451F-B773-13F9462EDB6A}";
        public const string VCDElement_MultiSlope_SlopeValue6 = "{77973A47-F85C-4E6C-B7EA-FAF119F38104}";
        public const string VCDElement_MultiSlope_SlopeValue7 = "{B5A210BB-C32A-4EAE-9A50-8DCDDD1EF387}";
        public const string VCDElement_OnePush = "{F0F11019-0405-43EF-8E73-F1BCC55555AF}";
        public const string VCDElement_OnePushRunning = "{ED104BA1-C949-412E-94EC-20F9886E6E2A}";
        public const string VCDElement_PartialScanAutoCenter = "{43C7A0DC-3BF6-4CA8-A852-B5F0BE80C51D}";
        public const string VCDElement_PartialScanOffsetX = "{EE77DAB1-56C2-4F01-B329-BF4E32EAD65F}";
        public const string VCDElement_PartialScanOffsetY = "{9EDCDE95-605E-419F-A0E7-223C06D118D3}";
        public const string VCDElement_ResetValue = "{60560B7A-37FF-4B81-99AD-0DB4F444F3C7}";
        public const string VCDElement_SoftwareTrigger = "{9F077CE3-5617-4DF7-934E-7B602FE2C843}";
        public const string VCDElement_StrobeDelay = "{C2C017AD-BAAE-4DAF-82BB-E382DBBEF251}";
        public const string VCDElement_StrobeDuration = "{8962C0B6-88CD-44C2-9313-6E703EEF98C2}";
        public const string VCDElement_StrobeMode = "{89771816-8881-4741-B232-E665AE968FFB}";
        public const string VCDElement_StrobePolarity = "{B933C085-6192-404D-8F51-C78429DE2797}";
        public const string VCDElement_Temperature = "{1A4BA1EE-4496-4D5F-BE07-F2E24F83EB79}";
        public const string VCDElement_TriggerDelay = "{A62239B5-B758-4F72-97F6-A7BF8BA21ABB}";
        public const string VCDElement_TriggerMode = "{83E28576-6CAB-498A-B8F6-001C6483D096}";
        public const string VCDElement_TriggerOperation = "{E31BF9C2-8AAC-483A-ADA9-3850243F401C}";
        public const string VCDElement_TriggerPolarity = "{A45617A5-3D8D-4D0D-9743-93A7DE7F2823}";
        public const string VCDElement_Value = "{AA71D967-9517-4278-81F3-438A177D224B}";
        public const string VCDElement_WhiteBalanceBlue = "{AFFDA10E-3B44-4921-A70F-9ACDAA29BC59}";
        public const string VCDElement_WhiteBalanceCY = "{DB4FB9AF-061A-4A6E-9144-DBF03F47A2A8}";
        public const string VCDElement_WhiteBalanceGreen = "{3C216CE4-54B8-465E-97E0-7E77410EA045}";
        public const string VCDElement_WhiteBalanceMG = "{1778537A-EAA9-44A8-83BC-6CEEF44B103F}";
        public const string VCDElement_WhiteBalanceMode = "{E24CD606-FAE0-483B-87D6-BE068AD5AF6A}";
        public const string VCDElement_WhiteBalanceRed = "{91FD752F-6075-45B0-8967-F47D1935A281}";
        public const string VCDInterface_AbsoluteValue = "{FE717B6C-C626-4B78-AAD0-9EC0CA3FFE4D}";
        public const string VCDInterface_Button = "{3D2C72AB-E870-41C3-B078-D5EF3CDBB86E}";
        public const string VCDInterface_MapStrings = "{CDE910EF-0C24-4A67-963F-98BDC73A8BB7}";
        public const string VCDInterface_Range = "{E0F993C8-A002-476F-9A9C-4E63DAEEB6BC}";
        public const string VCDInterface_Switch = "{09819526-4607-4D67-9798-0A39FC4AAB99}";
    }
}
