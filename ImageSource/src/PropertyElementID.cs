using CameraInfo;

namespace ImageSource
{
    /// <summary>
    /// Identifies one setting inside a property; members carry implicit values from 0 in
    /// declaration order, so inserting or reordering shifts every later value and breaks anything
    /// that stored them as integers.
    /// </summary>
    public enum PropertyElementID
    {
        CRACalibration,
        EqualizeStrength,
        VingettingPower,
        VingettingLowerBound,
        VingettingHigherBound,
        VingettingInner,
        VingettingOuter,
        PerspectiveCorrectionStrength,
        PerspectiveCorrectionOffsetX ,
        PerspectiveCorrectionOffsetY,
        ToneMappingA ,
        ToneMappingB ,
        ToneMappingC ,
        Stacking ,
        CustomizeGainValues,
        /// <summary>
        /// Gain0 to Gain3 and Exposure0 to Exposure3 are numbered sets of four; code mapping an
        /// index onto them relies on the members staying consecutive.
        /// </summary>
        Gain0,
        Gain1 ,
        Gain2 , 
        Gain3 ,
        Exposure0,
        Exposure1 ,
        Exposure2 ,
        Exposure3 ,
        FrameCount ,
        OnePush,
        Auto,
        Value,
        Auto_Preset ,
        Auto_TemperaturePreset,
        AutoMaxValue,
        AutoMaxValueAuto,
        AutoMinValue,
        AutoReference,
        AutoRoiBottom,
        AutoRoiEnable,
        AutoRoiHeightRelative,
        AutoRoiLeft,
        AutoRoiLeftRelative,
        AutoRoiRight,
        AutoRoiTop,
        AutoRoiTopRelative,
        AutoRoiWidthRelative,
        GPIOIn,
        GPIOOut,
        GPIORead,
        GPIOWrite,
        /// <summary>
        /// The eight reset values and eight slope values run 0 to 7 in consecutive members, so one
        /// can be reached as the first member plus an index.
        /// </summary>
        MultiSlope_ResetValue0,
        MultiSlope_ResetValue1,
        MultiSlope_ResetValue2,
        MultiSlope_ResetValue3,
        MultiSlope_ResetValue4,
        MultiSlope_ResetValue5,
        MultiSlope_ResetValue6,
        MultiSlope_ResetValue7,
        MultiSlope_SlopeValue0,
        MultiSlope_SlopeValue1,
        MultiSlope_SlopeValue2,
        MultiSlope_SlopeValue3,
        MultiSlope_SlopeValue4,
        MultiSlope_SlopeValue5,
        MultiSlope_SlopeValue6,
        MultiSlope_SlopeValue7,
        OnePushRunning,
        PartialScanAutoCenter,
        PartialScanOffsetX,
        PartialScanOffsetY,
        ResetValue,
        SoftwareTrigger,
        StrobeDelay,
        StrobeDuration,
        StrobeMode,
        StrobePolarity,
        Temperature,
        TriggerDelay,
        TriggerMode,
        TriggerOperation,
        TriggerPolarity,
        WhiteBalanceCY,
        WhiteBalanceMG,
        WhiteBalanceMode,
        WhiteBalanceRed,
        WhiteBalanceGreen,
        WhiteBalanceBlue,
        HDR_Strength,
        HDR_Saturation,
        HDR_Contrast,
        HDR_BrightenUpShadows,
        HDR_Factor,
        ToneMappingContrast,
        ToneMappingIntensity,
        ToneMapping16Bit,
        Range,
        Tone_mapping_mode,
        Master_strengh,
        Black_sun_suppresion,
        Result_shift,
        Fovx,
        Fovy,
        OffsetZ,
        transformation_matrix_mode,
        Input00,
        Input01,
        Input02,
        Input10,
        /// <summary>
        /// Kept last so adding a member before it leaves earlier values unchanged.
        /// </summary>
        Unknown
    }

}
