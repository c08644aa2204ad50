// Stand-in for the Torvavel power source: a simulated device on the robot controller's IO bus.
// It puts its IO unit and signals on the stand-in controller and answers the register handshake
// that TorvavelIOCommunication drives, with the job commands that TorvavelManager writes.
using System.Collections.Generic;
using ABB.Robotics.Controllers;
using ABB.Robotics.Controllers.IOSystemDomain;

namespace Stubs
{
    public class TorvavelPowerSource
    {
        private const uint SelectJobCommand = 0x3279;
        private const uint CreateJobCommand = 0x43BF;
        private const uint StoreJobCommand = 0xFA48;
        private const uint DeleteJobCommand = 0x8FB1;
        private const uint NotProgrammedMode = 127;
        private const uint InvalidMode = 255;
        private const int NameLength = 14;

        private class Job
        {
            public Job(int mode, string name)
            {
                Mode = mode;
                Name = name;
            }

            public int Mode { get; private set; }
            public string Name { get; private set; }
        }

        private readonly IOSystem _ioSystem;
        private readonly IOUnit _unit;
        private readonly uint _jobNumberAddress;
        private readonly uint _createJobAddress;
        private readonly uint _deleteJobAddress;
        private readonly uint _psModeAddress;

        private readonly Dictionary<uint, uint> _registers = new Dictionary<uint, uint>();
        private readonly Dictionary<int, Job> _jobs = new Dictionary<int, Job>();
        private Job _current = new Job(0, "");

        private readonly GroupSignal _startingAddress;
        private readonly GroupSignal _quantity;
        private readonly GroupSignal[] _writeValues = new GroupSignal[4];
        private readonly DigitalSignal _writeStatus;
        private readonly DigitalSignal _readyNewData;
        private readonly GroupSignal _startingAddressAck;
        private readonly GroupSignal _quantityAck;
        private readonly GroupSignal[] _readValues = new GroupSignal[8];

        ///<summary>
        ///Puts the unit (VendorId 90, running) and its signals on the controller. The addresses are
        ///the register addresses of the job-number, create-job, delete-job and PS-mode tags.
        ///</summary>
        public TorvavelPowerSource(string ioUnitName, int weldSystemNumber, int jobNumberAddress, int createJobAddress, int deleteJobAddress, int psModeAddress)
        {
            _jobNumberAddress = (uint)jobNumberAddress;
            _createJobAddress = (uint)createJobAddress;
            _deleteJobAddress = (uint)deleteJobAddress;
            _psModeAddress = (uint)psModeAddress;

            using (Controller controller = new Controller())
            {
                _ioSystem = controller.IOSystem;
            }
            _unit = new IOUnit(ioUnitName);
            _unit.Properties["VendorId"] = "90";
            _ioSystem.Add(_unit);

            string n = weldSystemNumber.ToString();
            _ioSystem.Add(new DigitalSignal("soReadCommandSemaphore" + n, null, IOFilterTypes.DigitalOutput, null));
            _ioSystem.Add(new DigitalSignal("soWriteCommandSemaphore" + n, null, IOFilterTypes.DigitalOutput, null));
            Digital("so" + n + "_ReadCommand", IOFilterTypes.DigitalOutput, "168").Changed += ReadCommand_Changed;
            Digital("so" + n + "_WriteCommand", IOFilterTypes.DigitalOutput, "169").Changed += WriteCommand_Changed;

            _startingAddress = Group("go" + n + "_StartingAddress", IOFilterTypes.GroupOutput, 0);
            _quantity = Group("go" + n + "_QuantityRegisters", IOFilterTypes.GroupOutput, 1);
            for (int i = 0; i < _writeValues.Length; i++)
                _writeValues[i] = Group("go" + n + "_WriteValue" + (i + 1), IOFilterTypes.GroupOutput, 2 + i);

            Digital("si" + n + "_ReadStatus", IOFilterTypes.DigitalInput, "168");
            _writeStatus = Digital("si" + n + "_WriteStatus", IOFilterTypes.DigitalInput, "169");
            _readyNewData = Digital("si" + n + "_ReadyNewData", IOFilterTypes.DigitalInput, "170");
            _startingAddressAck = Group("gi" + n + "_StartingAddressAck", IOFilterTypes.GroupInput, 0);
            _quantityAck = Group("gi" + n + "_QuantityRegistersAck", IOFilterTypes.GroupInput, 1);
            for (int i = 0; i < _readValues.Length; i++)
                _readValues[i] = Group("gi" + n + "_ReadValue" + (i + 1), IOFilterTypes.GroupInput, 2 + i);
        }

        ///<summary>
        ///Programs a job from the device's own panel: a mode (a TorvavelJobType number) and a name of
        ///up to 14 ASCII characters.
        ///</summary>
        public void ProgramJob(int jobNumber, int mode, string name)
        {
            lock (_registers)
            {
                _jobs[jobNumber] = new Job(mode, name);
            }
        }

        private DigitalSignal Digital(string name, IOFilterTypes type, string mapping)
        {
            DigitalSignal signal = new DigitalSignal(name, _unit.Name, type, mapping);
            _ioSystem.Add(signal);
            return signal;
        }

        ///<summary>
        ///The 16-bit group at the given place from bit 176 on: 0 is 176-191, 1 is 192-207, ...
        ///</summary>
        private GroupSignal Group(string name, IOFilterTypes type, int place)
        {
            int first = 176 + 16 * place;
            GroupSignal signal = new GroupSignal(name, _unit.Name, type, first + "-" + (first + 15));
            _ioSystem.Add(signal);
            return signal;
        }

        private uint Register(uint address)
        {
            uint value;
            _registers.TryGetValue(address, out value);
            return value;
        }

        private void ReadCommand_Changed(object sender, SignalChangedEventArgs e)
        {
            if (!_unit.Running)
                return;
            if (e.NewSignalState.Value == 1)
            {
                uint address = _startingAddress.GroupValue;
                uint quantity = _quantity.GroupValue;
                lock (_registers)
                {
                    for (uint i = 0; i < quantity && i < _readValues.Length; i++)
                        _readValues[i].GroupValue = Register(address + i);
                }
                _startingAddressAck.GroupValue = address;
                _quantityAck.GroupValue = quantity;
                _readyNewData.Set();
            }
            else
            {
                _readyNewData.Reset();
            }
        }

        private void WriteCommand_Changed(object sender, SignalChangedEventArgs e)
        {
            if (!_unit.Running)
                return;
            if (e.NewSignalState.Value == 1)
            {
                uint address = _startingAddress.GroupValue;
                lock (_registers)
                {
                    for (uint i = 0; i < _quantity.GroupValue && i < _writeValues.Length; i++)
                    {
                        _registers[address + i] = _writeValues[i].GroupValue;
                        Act(address + i);
                    }
                }
                _writeStatus.Set();
            }
            else
            {
                _writeStatus.Reset();
            }
        }

        ///<summary>
        ///Acts on a command word just written to a register.
        ///</summary>
        private void Act(uint address)
        {
            uint value = Register(address);
            int jobNumber = (int)Register(_jobNumberAddress);
            bool validNumber = jobNumber >= 1 && jobNumber <= 99;
            if (address == _jobNumberAddress + 1 && value == SelectJobCommand)
            {
                Job job = null;
                uint mode = !validNumber ? InvalidMode : _jobs.TryGetValue(jobNumber, out job) ? (uint)job.Mode : NotProgrammedMode;
                if (job != null)
                    _current = job;
                // The mode, then the name in seven registers, two characters a register, low byte
                // first.
                _registers[_psModeAddress] = mode;
                string name = (job == null ? "" : job.Name).PadRight(NameLength).Substring(0, NameLength);
                for (int i = 0; i < NameLength / 2; i++)
                    _registers[_psModeAddress + 1 + (uint)i] = (uint)((byte)name[2 * i] | (byte)name[2 * i + 1] << 8);
            }
            else if (address == _createJobAddress + 1 && value == StoreJobCommand && Register(_createJobAddress) == CreateJobCommand && validNumber)
            {
                _jobs[jobNumber] = _current;
            }
            else if (address == _deleteJobAddress && value == DeleteJobCommand)
            {
                _jobs.Remove(jobNumber);
            }
        }
    }
}
