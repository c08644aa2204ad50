// Stand-in for the arc-welding application that loads the plug-in: its diagnostics, its
// configuration of weld systems (which the host fills), the schedule types, and the helpers that
// read the robot controller's IO configuration. Plain code, so that the plug-in runs without it.
using System;
using System.Collections.Generic;
using ABB.Robotics.AW.AMPL;
using ABB.Robotics.AW.ProcessData;
using ABB.Robotics.Controllers;
using ABB.Robotics.Controllers.IOSystemDomain;
using ABB.Robotics.Processes.Arc;

namespace ABB.Robotics.AW.Diagnostics
{
    public static class Debug
    {
        public static void WriteLine(Exception ex, object sender, string method)
        {
            WriteLine(ex, sender, method, null);
        }

        ///<summary>
        ///Writes one line to standard error: sender's type, method, message and info.
        ///</summary>
        public static void WriteLine(Exception ex, object sender, string method, string info)
        {
            Console.Error.WriteLine("{0}.{1}: {2} {3}", sender.GetType().Name, method, ex.Message, info);
        }
    }
}

namespace ABB.Robotics.Processes.Arc
{
    public class WeldSystemDefinition
    {
        public WeldSystemDefinition(string ioUnitName)
        {
            IoUnitName = ioUnitName;
        }

        public string IoUnitName { get; private set; }
    }
}

namespace ABB.Robotics.AW.ProcessData
{
    ///<summary>
    ///A weld system of the application's configuration.
    ///</summary>
    public class WeldSystem
    {
        public WeldSystem(int ordinalNumber, string ioUnitName)
        {
            OrdinalNumber = ordinalNumber;
            Definition = new WeldSystemDefinition(ioUnitName);
        }

        public int OrdinalNumber { get; private set; }
        public WeldSystemDefinition Definition { get; private set; }
    }
}

namespace ABB.Robotics.AW.AMPL
{
    public class WeldUnitMap
    {
        ///<summary>
        ///The configured weld system on that IO unit, or null.
        ///</summary>
        public WeldSystem GetWeldSystem(string ioUnitName)
        {
            return ABB.Robotics.AW.PowerSources.Process.WeldSystems.Find(w => w.Definition.IoUnitName == ioUnitName);
        }
    }
}

namespace ABB.Robotics.Dcl
{
    public static class DclTimer
    {
        private static readonly System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();

        public static void Start()
        {
            _stopwatch.Restart();
        }

        public static void Stop()
        {
            _stopwatch.Stop();
        }

        ///<summary>
        ///Milliseconds between Start and Stop.
        ///</summary>
        public static long TimerResult
        {
            get { return _stopwatch.ElapsedMilliseconds; }
        }
    }
}

namespace ABB.Robotics.AW.PowerSources
{
    public enum IOState
    {
        OK,
        Error,
        IOUnavailable,
        NotRunning,
    }

    public interface ITune
    {
    }

    public interface IIntegratedPSView
    {
        IOState IsCompatible(WeldSystemDefinition weldSystem);
        ITune CreateTuningPlugin();
    }

    public class ScheduleInformation
    {
        public ScheduleInformation(int startNumber)
            : this(startNumber, String.Empty)
        { }

        public ScheduleInformation(int startNumber, string description)
        {
            StartNumber = startNumber;
            Description = description;
        }

        public int StartNumber { get; private set; }
        public string Description { get; private set; }

        public override string ToString()
        {
            return StartNumber + "  " + Description;
        }
    }

    public class ScheduleInformationList : List<ScheduleInformation>
    {
    }

    ///<summary>
    ///The application's welding process: its configured weld systems and the active one.
    ///</summary>
    public class Process : IDisposable
    {
        ///<summary>
        ///The configured weld systems; the host fills them.
        ///</summary>
        public static readonly List<WeldSystem> WeldSystems = new List<WeldSystem>();

        ///<summary>
        ///The active weld system; the host sets it.
        ///</summary>
        public static WeldSystem Active;

        public WeldSystem ActiveWeldSystem
        {
            get { return Active; }
        }

        public void Dispose()
        {
        }
    }

    public class IntegratedPowerSourceConfig : IDisposable
    {
        private readonly WeldUnitMap _weldUnitMap = new WeldUnitMap();

        public WeldUnitMap WeldUnitMap
        {
            get { return _weldUnitMap; }
        }

        public void Dispose()
        {
        }
    }

    ///<summary>
    ///Reads the controller's IO configuration.
    ///</summary>
    public class ConfigurationDatabaseHelper : IDisposable
    {
        public enum EioTypeName
        {
            Unit,
        }

        private Controller _controller = new Controller();

        ///<summary>
        ///A property of a unit, or null when the unit or the property is missing.
        ///</summary>
        public string ReadProperty(EioTypeName type, string name, string property)
        {
            IOUnit unit = _controller.IOSystem.GetUnit(name);
            string value = null;
            if (unit != null)
                unit.Properties.TryGetValue(property, out value);
            return value;
        }

        ///<summary>
        ///The names of the unit's signals of that type, in the order of the mappings asked; null
        ///where no signal has the mapping.
        ///</summary>
        public List<string> GetSignalNames(IOFilterTypes type, string unitName, string[] mappings)
        {
            List<string> names = new List<string>();
            lock (_controller.IOSystem.Signals)
            {
                foreach (string mapping in mappings)
                {
                    Signal signal = _controller.IOSystem.Signals.Find(s => s.UnitName == unitName && s.Type == type && s.Mapping == mapping);
                    names.Add(signal == null ? null : signal.Name);
                }
            }
            return names;
        }

        public void Dispose()
        {
            _controller.Dispose();
        }
    }

    public class IOSystemHelper : IDisposable
    {
        private Controller _controller = new Controller();

        public bool IsIOUnitRunning(string unitName)
        {
            IOUnit unit = _controller.IOSystem.GetUnit(unitName);
            return unit != null && unit.Running;
        }

        public void Dispose()
        {
            _controller.Dispose();
        }
    }
}
