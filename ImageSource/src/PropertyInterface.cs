/*
 * Declares contracts for camera properties: a base interface with change events, identity and
 * availability, integer-range and on/off specializations, and a settable list of video formats.
 */
using System;
using CameraInfo;


namespace ImageSource
{
    /// <summary>
    /// Each value names a kind of property interface, reported through PropertyInterface.ID.
    /// </summary>
    public enum PropertyInterfaceID
    {
        AbsoluteValue,
        Range,
        MapStrings,
        Button,
        Switch
    }

    public interface PropertyInterface
    {
        event System.EventHandler<PropertyUpdateEventArgs> PropertyInvalid;
        event System.EventHandler<PropertyUpdateEventArgs> PropertyBeforeChange;
        event System.EventHandler<PropertyUpdateEventArgs> PropertyChanging;
        event System.EventHandler<PropertyUpdateEventArgs> PropertyChanged;


        PropertyElement Element { get; }
        PropertyInterfaceID ID { get; }
        Guid Guid { get; }
        string Name { get; }
        bool Available { get; }
        bool ReadOnly  { get; }

        void Reset();
        void Update();
    }

    public interface RangeInterface :
        PropertyInterface
    {
        /// <summary>
        /// Nothing here ties Value to Minimum and Maximum; implementations decide how bounds are
        /// kept.
        /// </summary>
        int Value { get; set; }
        int Minimum { get; }
        int Maximum { get; }
        int Default { get; }
    }

    public interface SwitchInterface :
        PropertyInterface
    {
        bool Switch { get; set; }
        bool Default { get; }
    }

    /// <summary>
    /// This does not derive from PropertyInterface, so it has no events, identity or Reset/Update.
    /// </summary>
    public interface VideoFormatProperty
    {
        System.Collections.Generic.IEnumerable<VideoFormat> Formats { get; set; }
    }
}
