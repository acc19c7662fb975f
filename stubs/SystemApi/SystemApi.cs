// Stand-in for the device system API (NationalInstruments.Internal.SystemApi) that the host
// program supplies. It is a small working replacement, not the real API: a property bag that
// stores values by attribute tag and raises its add, change and remove events, and the tag and
// enum types the library reads. Only the members the library calls are here.
using System;
using System.Collections.Generic;

namespace NationalInstruments.Internal.SystemApi
{
    /// <summary>An attribute id; a tag made by adding an index to another keeps that tag's base.</summary>
    public struct AttributeTag : IEquatable<AttributeTag>
    {
        public static readonly AttributeTag ItemURI = new AttributeTag(1);
        public static readonly AttributeTag ModelName = new AttributeTag(2);
        public static readonly AttributeTag SystemDeviceClass = new AttributeTag(3);
        public static readonly AttributeTag ConnectsToBusType = new AttributeTag(4);
        public static readonly AttributeTag ProvidesBusType = new AttributeTag(5);
        public static readonly AttributeTag ProvidesSyncType = new AttributeTag(6);
        public static readonly AttributeTag ProvidesNumSlots = new AttributeTag(7);
        public static readonly AttributeTag SlotNumber = new AttributeTag(8);
        public static readonly AttributeTag ItemIsChassis = new AttributeTag(9);
        public static readonly AttributeTag SerialPortBinding = new AttributeTag(10);
        public static readonly AttributeTag IsProductNI = new AttributeTag(11);
        public static readonly AttributeTag OperatingSystemArch = new AttributeTag(12);
        public static readonly AttributeTag NumberOfServices = new AttributeTag(13);
        public static readonly AttributeTag ServiceType0 = new AttributeTag(0x100);

        private readonly int _id;
        private readonly int _baseId;

        public AttributeTag(int id) : this(id, id)
        {
        }

        private AttributeTag(int id, int baseId)
        {
            _id = id;
            _baseId = baseId;
        }

        public AttributeTag BaseTag
        {
            get { return new AttributeTag(_baseId); }
        }

        public static AttributeTag operator +(AttributeTag tag, int offset)
        {
            return new AttributeTag(tag._id + offset, tag._baseId);
        }

        public static explicit operator int(AttributeTag tag)
        {
            return tag._id;
        }

        public bool Equals(AttributeTag other)
        {
            return _id == other._id && _baseId == other._baseId;
        }

        public override bool Equals(object obj)
        {
            return obj is AttributeTag && Equals((AttributeTag)obj);
        }

        public override int GetHashCode()
        {
            return _id;
        }

        public override string ToString()
        {
            return _id.ToString();
        }
    }

    /// <summary>A value held in a property bag.</summary>
    public class SysProperty : IEquatable<SysProperty>
    {
        public SysProperty(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public static implicit operator SysProperty(uint value) { return new SysProperty(value); }
        public static implicit operator SysProperty(int value) { return new SysProperty(value); }
        public static implicit operator SysProperty(bool value) { return new SysProperty(value); }
        public static implicit operator SysProperty(string value) { return new SysProperty(value); }

        public static explicit operator uint(SysProperty p) { return Convert.ToUInt32(p.Value); }
        public static explicit operator int(SysProperty p) { return Convert.ToInt32(p.Value); }
        public static explicit operator bool(SysProperty p) { return Convert.ToBoolean(p.Value); }
        public static explicit operator string(SysProperty p) { return p == null ? null : (string)p.Value; }

        public static bool operator ==(SysProperty a, SysProperty b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(SysProperty a, SysProperty b)
        {
            return !(a == b);
        }

        public bool Equals(SysProperty other)
        {
            return !ReferenceEquals(other, null) && Equals(Value, other.Value);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SysProperty);
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }

        public override string ToString()
        {
            return Convert.ToString(Value);
        }
    }

    public class PropertyEventArgs : EventArgs
    {
        public PropertyEventArgs(AttributeTag tag)
        {
            TagID = tag;
        }

        public AttributeTag TagID { get; private set; }
    }

    /// <summary>Values by tag; setting or removing one raises the matching event.</summary>
    public class PropertyBag
    {
        private readonly Dictionary<AttributeTag, SysProperty> _values = new Dictionary<AttributeTag, SysProperty>();

        public event EventHandler<PropertyEventArgs> PropertyAdded;
        public event EventHandler<PropertyEventArgs> PropertyChanged;
        public event EventHandler<PropertyEventArgs> PropertyRemoved;

        /// <summary>Gets the value, or null when the bag lacks it; setting null removes it.</summary>
        public SysProperty this[AttributeTag tag]
        {
            get { return GetProperty(tag); }
            set
            {
                SysProperty old;
                bool had = _values.TryGetValue(tag, out old);
                if (value == null)
                {
                    RemoveProperty(tag);
                }
                else if (!had || old != value)
                {
                    _values[tag] = value;
                    Raise(had ? PropertyChanged : PropertyAdded, tag);
                }
            }
        }

        public SysProperty GetProperty(AttributeTag tag)
        {
            SysProperty value;
            return _values.TryGetValue(tag, out value) ? value : null;
        }

        public SysProperty GetPropertyOrDefault(AttributeTag tag, SysProperty defaultValue)
        {
            return GetProperty(tag) ?? defaultValue;
        }

        public bool ContainsProperty(AttributeTag tag)
        {
            return _values.ContainsKey(tag);
        }

        public void RemoveProperty(AttributeTag tag)
        {
            if (_values.Remove(tag))
            {
                Raise(PropertyRemoved, tag);
            }
        }

        /// <summary>Copies another bag's values in; without force, values already held stay.</summary>
        public void CopyFrom(object source, bool force)
        {
            foreach (var pair in ((PropertyBag)source)._values)
            {
                if (force || !ContainsProperty(pair.Key))
                {
                    this[pair.Key] = pair.Value;
                }
            }
        }

        public void CopyTo(object destination, bool force)
        {
            ((PropertyBag)destination).CopyFrom(this, force);
        }

        private void Raise(EventHandler<PropertyEventArgs> handler, AttributeTag tag)
        {
            if (handler != null)
            {
                handler(this, new PropertyEventArgs(tag));
            }
        }
    }

    public enum AttrBusType : uint
    {
        Unknown = 0,
        PxiDac,
        Usb,
        Network,
        Serial,
        SerialInterface,
        Gpib,
        Firewire,
        cRIO,
        cDAQ,
        SCExpress,
        SWExpress,
        FlexRIOAdapterModule
    }

    public enum ServiceType : uint
    {
        None = 0,
        SystemInformation,
        FpgaTarget
    }

    /// <summary>The host's framework object; the library only passes it on.</summary>
    public class SysFramework
    {
    }

    public enum FirmwareStatus
    {
        Idle = 0,
        InProgress,
        Succeeded,
        Failed
    }
}
