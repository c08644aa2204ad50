// Stand-in for the robot controller's SDK (ABB.Robotics.Controllers): a plain in-memory
// controller whose IO system holds the IO configuration (units and signals) and the signal
// values, so that the plug-in's register I/O runs without a robot controller.
using System;
using System.Collections.Generic;
using ABB.Robotics.Controllers.IOSystemDomain;

namespace ABB.Robotics.Controllers
{
    ///<summary>
    ///A connection to the controller; every Controller shares the one IO system.
    ///</summary>
    public class Controller : IDisposable
    {
        private static readonly IOSystem _ioSystem = new IOSystem();

        public IOSystem IOSystem
        {
            get { return _ioSystem; }
        }

        public void Dispose()
        {
        }
    }
}

namespace ABB.Robotics.Controllers.IOSystemDomain
{
    public enum IOFilterTypes
    {
        DigitalInput,
        DigitalOutput,
        GroupInput,
        GroupOutput,
    }

    ///<summary>
    ///An IO unit of the controller's IO configuration.
    ///</summary>
    public class IOUnit
    {
        public IOUnit(string name)
        {
            Name = name;
            Properties = new Dictionary<string, string>();
            Running = true;
        }

        public string Name { get; private set; }

        ///<summary>
        ///The unit's configuration properties, such as VendorId.
        ///</summary>
        public Dictionary<string, string> Properties { get; private set; }

        public bool Running { get; set; }
    }

    ///<summary>
    ///The controller's IO configuration and signals.
    ///</summary>
    public class IOSystem
    {
        public readonly List<IOUnit> Units = new List<IOUnit>();
        public readonly List<Signal> Signals = new List<Signal>();

        ///<summary>
        ///Adds a unit, replacing one of the same name.
        ///</summary>
        public void Add(IOUnit unit)
        {
            lock (Units)
            {
                Units.RemoveAll(u => u.Name == unit.Name);
                Units.Add(unit);
            }
        }

        ///<summary>
        ///Adds a signal, replacing one of the same name.
        ///</summary>
        public void Add(Signal signal)
        {
            lock (Signals)
            {
                Signals.RemoveAll(s => s.Name == signal.Name);
                Signals.Add(signal);
            }
        }

        public IOUnit GetUnit(string name)
        {
            lock (Units)
            {
                return Units.Find(u => u.Name == name);
            }
        }

        ///<summary>
        ///Returns the signal of that name, or null.
        ///</summary>
        public Signal GetSignal(string name)
        {
            lock (Signals)
            {
                return Signals.Find(s => s.Name == name);
            }
        }
    }

    public delegate void SignalChangedEventHandler(object sender, SignalChangedEventArgs e);

    public class SignalState
    {
        public SignalState(float value)
        {
            Value = value;
        }

        public float Value { get; private set; }
    }

    public class SignalChangedEventArgs : EventArgs
    {
        public SignalChangedEventArgs(SignalState newSignalState)
        {
            NewSignalState = newSignalState;
        }

        public SignalState NewSignalState { get; private set; }
    }

    ///<summary>
    ///A signal of the IO configuration: name, unit, type and bit mapping such as "168" or "176-191".
    ///</summary>
    public abstract class Signal : IDisposable
    {
        private float _value;

        protected Signal(string name, string unitName, IOFilterTypes type, string mapping)
        {
            Name = name;
            UnitName = unitName;
            Type = type;
            Mapping = mapping;
        }

        public string Name { get; private set; }
        public string UnitName { get; private set; }
        public IOFilterTypes Type { get; private set; }
        public string Mapping { get; private set; }

        ///<summary>
        ///Raised on the thread that changed the value, and only when the value changes.
        ///</summary>
        public event SignalChangedEventHandler Changed;

        protected float SignalValue
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;
                _value = value;
                SignalChangedEventHandler changed = Changed;
                if (changed != null)
                    changed(this, new SignalChangedEventArgs(new SignalState(value)));
            }
        }

        ///<summary>
        ///Releases the handle. The stand-in hands out the controller's own signal, so nothing is
        ///released and the signal stays on the controller.
        ///</summary>
        public void Dispose()
        {
        }
    }

    public class DigitalSignal : Signal
    {
        public DigitalSignal(string name, string unitName, IOFilterTypes type, string mapping)
            : base(name, unitName, type, mapping)
        { }

        public float Value
        {
            get { return SignalValue; }
        }

        public void Set()
        {
            SignalValue = 1;
        }

        public void Reset()
        {
            SignalValue = 0;
        }
    }

    public class GroupSignal : Signal
    {
        public GroupSignal(string name, string unitName, IOFilterTypes type, string mapping)
            : base(name, unitName, type, mapping)
        {
            string[] bits = mapping.Split('-');
            GroupMaxValue = (uint)((1L << (int.Parse(bits[1]) - int.Parse(bits[0]) + 1)) - 1);
        }

        public uint GroupValue
        {
            get { return (uint)SignalValue; }
            set { SignalValue = value; }
        }

        public uint GroupMaxValue { get; private set; }
    }
}
