/*
 * Drives a register read and write handshake with one IO unit over controller IO signals, in
 * blocking and background forms. Open checks the unit, resolves its command, status, address,
 * count and value signals, and keeps them in fields. Read and Write then take a semaphore output
 * under a lock shared by every instance, and load the address and count. Each raises a command
 * output and waits on an AutoResetEvent that signal-change callbacks set when the matching status
 * input rises, and again when it falls. ReadAsync and WriteAsync run the same methods on
 * BackgroundWorkers and report through ReadAsyncCompleted and WriteAsyncCompleted. Close, Open
 * with another name, and Dispose release the signals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using ABB.Robotics;
using ABB.Robotics.AW.Diagnostics;
using ABB.Robotics.Controllers;
using ABB.Robotics.Controllers.IOSystemDomain;

namespace ABB.Robotics.AW.PowerSources.Torvavel
{
    /// <summary>
    /// Base result for both completion events. Succeeded is false when the handshake failed and
    /// also when the worker was cancelled, because a cancelled run reports a default result.
    /// </summary>
    public class AsyncEventArgs : EventArgs
    {
        public bool Succeeded;
        public AsyncEventArgs(bool succeeded)
        {
            Succeeded = succeeded;
        }
    }

    public class WriteAsyncEventArgs : AsyncEventArgs
    {
        public WriteAsyncEventArgs(bool succeeded)
            : base(succeeded)
        { }
    }

    public class ReadAsyncEventArgs : AsyncEventArgs
    {
        public uint[] Data;
        /// <summary>
        /// Keeps its own copy of the values, so the handler's array is independent of the worker's.
        /// A null array, as after a failed or cancelled read, leaves Data null.
        /// </summary>
        public ReadAsyncEventArgs(bool succeeded, uint[] data)
            : base(succeeded)
        {
            if (data != null)
            {
                Data = new uint[data.Length];
                data.CopyTo(Data, 0);
            }
        }
    }

    /// <summary>
    /// Each instance holds one unit name and one set of signals at a time. The semaphore lock in
    /// TakeSemaphore is shared by all instances.
    /// </summary>
    public class TorvavelIOCommunication : IDisposable
    {
        private Controller _controller;
        private ConfigurationDatabaseHelper _configHelper;
        private IntegratedPowerSourceConfig _powerSourceConfig;
        private IOSystemHelper _ioHelper;
        private string _ioUnitName;

        private bool _disposed;

        private BackgroundWorker _readBackgroundWorker;
        private BackgroundWorker _writeBackgroundWorker;

        /// <summary>
        /// Set from the signal-change callbacks and waited on by Read, while _writeEvent serves
        /// Write. Separate events let a read and a write on the same instance wait at the same
        /// time.
        /// </summary>
        private AutoResetEvent _newDataReadyEvent;
        private AutoResetEvent _writeEvent;

        /// <summary>
        /// Last seen state of the ready-new-data input, and of the write status input for the next
        /// field. Each is seeded just before subscribing, so the callbacks react only to a real
        /// change of state, not to a repeated report of the same value.
        /// </summary>
        private float _readyNewDataSignalValue;
        private float _writeStatusValue;

        /// <summary>
        /// The trailing names are the controller signal names. Only the two semaphore names are
        /// built in this class, in CreateSignals, by appending the weld system's ordinal number.
        /// </summary>
        private DigitalSignal _readSemaphoreSignal;             // soReadCommandSemaphore
        private DigitalSignal _writeSemaphoreSignal;            // soWriteCommandSemaphore
        private DigitalSignal _readSignal;                      // soReadCommand
        private DigitalSignal _writeSignal;                     // soWriteCommand
        private GroupSignal _startingAddressSignal;             // go{i}_StartingAddress
        private GroupSignal _quantityOfRegistersSignal;         // go{i}_QuantityRegisters
        private GroupSignal _writeValue1Signal;                 // go{i}_WriteValue1
        private GroupSignal _writeValue2Signal;                 // go{i}_WriteValue2
        private GroupSignal _writeValue3Signal;                 // go{i}_WriteValue3
        private GroupSignal _writeValue4Signal;                 // go{i}_WriteValue4
        /// <summary>
        /// Filled only when every signal resolved. Its four entries are the most registers one
        /// Write can send.
        /// </summary>
        private GroupSignal[] _writeValueSignals;
        private DigitalSignal _readStatusSignal;                // si{i}_ReadStatus
        private DigitalSignal _writeStatusSignal;               // si{i}_WriteStatus
        private DigitalSignal _readyNewDataSignal;              // si{i}_ReadyNewData
        private GroupSignal _startingAddressAckSignal;          // gi{i}_StartingAddressAck
        private GroupSignal _quantityOfRegistersAckSignal;      // gi{i}_QuantityRegistersAck
        private GroupSignal _readValue1Signal;                  // gi{i}_ReadValue1
        private GroupSignal _readValue2Signal;                  // gi{i}_ReadValue2
        private GroupSignal _readValue3Signal;                  // gi{i}_ReadValue3
        private GroupSignal _readValue4Signal;                  // gi{i}_ReadValue4
        private GroupSignal _readValue5Signal;                  // gi{i}_ReadValue5
        private GroupSignal _readValue6Signal;                  // gi{i}_ReadValue6
        private GroupSignal _readValue7Signal;                  // gi{i}_ReadValue7
        private GroupSignal _readValue8Signal;                  // gi{i}_ReadValue8
        /// <summary>
        /// Filled only when every signal resolved. Its eight entries are the most registers one
        /// Read can return.
        /// </summary>
        private GroupSignal[] _readValueSignals;

        public event EventHandler<ReadAsyncEventArgs> ReadAsyncCompleted;
        public event EventHandler<WriteAsyncEventArgs> WriteAsyncCompleted;

        /// <summary>
        /// Milliseconds that Read and Write wait for the status input to rise after they set the
        /// command.
        /// </summary>
        private int _timeout = 3000;
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// Guards the IsBusy check and RunWorkerAsync together, so two callers on this instance
        /// cannot both see the worker idle and both start it.
        /// </summary>
        private object _readAsyncLock = new object();
        private object _writeAsyncLock = new object();
        /// <summary>
        /// Static, so it serializes semaphore checks across every instance in the process, not only
        /// within one object.
        /// </summary>
        private static object _semaphoreLock = new object();

        /// <summary>
        /// Creates the SDK helpers and wires each worker to its DoWork and completion handlers. No
        /// IO signals exist until Open succeeds; before that, Read and Write end in their catch
        /// blocks and return false.
        /// </summary>
        public TorvavelIOCommunication()
        {
            _controller = new Controller();
            _configHelper = new ConfigurationDatabaseHelper();
            _powerSourceConfig = new IntegratedPowerSourceConfig();
            _ioHelper = new IOSystemHelper();

            _newDataReadyEvent = new AutoResetEvent(false);
            _writeEvent = new AutoResetEvent(false);

            _writeBackgroundWorker = new BackgroundWorker();
            _writeBackgroundWorker.WorkerSupportsCancellation = true;
            _writeBackgroundWorker.DoWork += new DoWorkEventHandler(_writeBackgroundWorker_DoWork);
            _writeBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_writeBackgroundWorker_RunWorkerCompleted);

            _readBackgroundWorker = new BackgroundWorker();
            _readBackgroundWorker.WorkerSupportsCancellation = true;
            _readBackgroundWorker.DoWork += new DoWorkEventHandler(_readBackgroundWorker_DoWork);
            _readBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_readBackgroundWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs the same cleanup as Dispose when the object is collected without an explicit
        /// Dispose call.
        /// </summary>
        ~TorvavelIOCommunication()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns OK only when the named unit's signals are resolved and the unit reports running.
        /// Passing the name that is already open skips the lookup and only rechecks the running
        /// state. So after NotRunning the signals stay in place, and a later call with the same
        /// name can return OK without rebuilding them.
        /// </summary>
        public IOState Open(string ioUnitName)
        {
            try
            {
                if (string.IsNullOrEmpty(ioUnitName))
                {
                    // If no io unit just reset
                    ResetObject();
                    return IOState.Error;
                }
                // A different name first drops the old unit's signals, so the object never holds
                // signals from two units at once.
                if (_ioUnitName != ioUnitName)
                {
                    ResetObject();

                    // We must have a Torvavel unit
                    if (_configHelper.ReadProperty(ConfigurationDatabaseHelper.EioTypeName.Unit, ioUnitName, "VendorId") != "90")
                        return IOState.Error;

                    // Stored before CreateSignals because that method finds the weld system and
                    // the signal names through _ioUnitName. On the VendorId mismatch above,
                    // ResetObject has already cleared the name, so nothing counts as open.
                    _ioUnitName = ioUnitName;

                    if (!CreateSignals())
                    {
                        ResetObject();
                        return IOState.Error;
                    }
                }
                if (!_ioHelper.IsIOUnitRunning(ioUnitName))
                {
                    return IOState.NotRunning;
                }
                return IOState.OK;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "ConnectIO", "ioUnitName=" + ioUnitName);
                // Signal creation that throws must not leave the name stored, or the next Open
                // with the same name would report the half-created unit as open.
                ResetObject();
                return IOState.Error;
            }
        }

        public void Close()
        {
            ResetObject();
        }

        /// <summary>
        /// Returns true, with length values in data, only after a full handshake. That means:
        /// semaphore taken, ready input seen rising within Timeout, values copied, command cleared,
        /// and ready input seen falling. If the semaphore is already held, nothing on the IO
        /// changes and it returns false with data null.
        /// </summary>
        public bool Read(uint address, int length, out uint[] data)
        {
            data = null;

            try
            {
                bool succeeded = false;

                // We should have semaphore control; take the read semaphore to ensure only we read
                if (TakeSemaphore(_readSemaphoreSignal))
                {
                    // A nonzero read command means an earlier handshake has not finished.
                    // GroupMaxValue bounds the address to what the starting-address output can
                    // carry. Either failure just releases the semaphore and returns false.
                    if (_readSignal.Value == 0 && address <= _startingAddressSignal.GroupMaxValue)
                    {
                        _startingAddressSignal.GroupValue = address;
                        _quantityOfRegistersSignal.GroupValue = (uint)length;

                        // The remembered value, the subscription and the event reset all come
                        // before the command is set. This way a fast rise of the ready input
                        // cannot be missed, and a stale Set of the event cannot be taken for it.
                        _readyNewDataSignalValue = _readyNewDataSignal.Value;
                        _readyNewDataSignal.Changed += new SignalChangedEventHandler(_readyNewDataSignalWaitSet_Changed);
                        _newDataReadyEvent.Reset();

                        // Trigger the Torvavel read
                        _readSignal.Set();

                        // Wait for the data ready signal to trigger
                        if (_newDataReadyEvent.WaitOne(_timeout, false))
                        {
                            // A length above the eight read-value signals still completes the
                            // handshake but returns false with data null. Length 3, for example,
                            // copies ReadValue1 to ReadValue3 into data[0] to data[2]. Length 0
                            // gives an empty array and true.
                            if (length <= _readValueSignals.Length)
                            {
                                data = new uint[length];
                                for (int i = 0; i < length; i++)
                                {
                                    data[i] = _readValueSignals[i].GroupValue;
                                }
                                succeeded = true;
                            }

                            // Swapping handlers makes the same event now mean "ready input fell".
                            // Removing with a freshly created delegate works because C# delegate
                            // equality compares target and method.
                            _readyNewDataSignal.Changed -= new SignalChangedEventHandler(_readyNewDataSignalWaitSet_Changed); 
                            _readyNewDataSignal.Changed += new SignalChangedEventHandler(_readyNewDataSignalWaitReset_Changed);
                            // The event is reset before the command is cleared, so only a fall
                            // that follows the clear can release the wait below.
                            _newDataReadyEvent.Reset();

                            // Reset the read signal to indicate that we are done reading
                            _readSignal.Reset();

                            // Wait for the ready new data signal to be reset by Torvavel
                            _newDataReadyEvent.WaitOne();
                            _readyNewDataSignal.Changed -= new SignalChangedEventHandler(_readyNewDataSignalWaitReset_Changed); 

                        }
                        else
                        {
                            // On timeout, only the handler and the command are cleared here, with
                            // no wait on the ready input. The semaphore is released just below, as
                            // on success.
                            _readyNewDataSignal.Changed -= new SignalChangedEventHandler(_readyNewDataSignalWaitSet_Changed);
                            _readSignal.Reset();
                        }
                    }
                    // Clearing the semaphore output lets the next Read, from this or any other
                    // instance, take it.
                    _readSemaphoreSignal.Reset();
                }
                return succeeded;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "Read");
                return false;
            }
        }

        /// <summary>
        /// Returns true after the write status input rises within Timeout and then falls once the
        /// command is cleared. Up to four values go out, one per write-value output. A longer array
        /// returns false without setting the command.
        /// </summary>
        public bool Write(uint address, uint[] data)
        {
            bool semaphoreTaken = false;
            try
            {
                bool succeeded = false;

                // We should have semaphore control; take the write semaphore to ensure only we write
                semaphoreTaken = TakeSemaphore(_writeSemaphoreSignal);
                if (semaphoreTaken)
                {
                    // Same gate as in Read: the previous write command must be cleared, and the
                    // address must fit the starting-address output.
                    if (_writeSignal.Value == 0 && address <= _startingAddressSignal.GroupMaxValue)
                    {
                        _startingAddressSignal.GroupValue = address;
                        _quantityOfRegistersSignal.GroupValue = (uint)data.Length;
                        // With data.Length 2, only WriteValue1 and WriteValue2 are written; the
                        // remaining outputs keep their earlier values.
                        if (data.Length <= _writeValueSignals.Length)
                        {
                            for (int i = 0; i < data.Length; i++)
                            {
                                _writeValueSignals[i].GroupValue = data[i];
                            }

                            // Same ordering as in Read: seed the remembered status, subscribe and
                            // reset the event before raising the command, so a quick rise is not
                            // lost.
                            _writeStatusValue = _writeStatusSignal.Value;
                            _writeStatusSignal.Changed += new SignalChangedEventHandler(_writeStatusSignalWaitSet_Changed);
                            _writeEvent.Reset();

                            // Trigger the Torvavel write
                            _writeSignal.Set();

                            // Wait for the write status signal to trigger
                            if (_writeEvent.WaitOne(_timeout, false))
                            {
                                succeeded = true;

                                // Now waits for the status input to fall after the command is
                                // cleared, with the same delegate swap as in Read.
                                _writeStatusSignal.Changed -= new SignalChangedEventHandler(_writeStatusSignalWaitSet_Changed);
                                _writeStatusSignal.Changed += new SignalChangedEventHandler(_writeStatusSignalWaitReset_Changed);
                                _writeEvent.Reset();

                                // Reset the write signal to indicate that we are done writing
                                _writeSignal.Reset();

                                // Wait for the write status signal to be reset by Torvavel
                                _writeEvent.WaitOne();

                                _writeStatusSignal.Changed -= new SignalChangedEventHandler(_writeStatusSignalWaitReset_Changed);
                            }
                            else
                            {
                                _writeStatusSignal.Changed -= new SignalChangedEventHandler(_writeStatusSignalWaitSet_Changed);
                                _writeSignal.Reset();
                            }
                        }
                    }
                    // Clears the write semaphore output on every normal return past a successful
                    // take.
                    _writeSemaphoreSignal.Reset();
                }
                return succeeded;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "Write");
                // A write that fails after taking the semaphore, for example on a null array,
                // releases it so later writes are not refused.
                if (semaphoreTaken)
                    _writeSemaphoreSignal.Reset();
                return false;
            }
        }

        /// <summary>
        /// Checks and takes a semaphore in one step, so two callers in this process cannot both
        /// find it clear and both run the handshake.
        /// </summary>
        private static bool TakeSemaphore(DigitalSignal semaphore)
        {
            lock (_semaphoreLock)
            {
                // Any nonzero value counts as held, whichever code set it. The check and the Set
                // run under one lock so they act as a single step in this process.
                if (semaphore.Value != 0)
                    return false;
                semaphore.Set();
                return true;
            }
        }

        /// <summary>
        /// Only requests cancellation; the running Read is not interrupted. Once it returns, the
        /// completion event reports Succeeded false and no data, even if the read itself worked.
        /// </summary>
        public void ReadAsyncCancel()
        {
            _readBackgroundWorker.CancelAsync();
        }

        /// <summary>
        /// Boxed into the worker's Argument and unboxed in DoWork. AsyncResult carries the outcome
        /// back through e.Result.
        /// </summary>
        struct ReadArgument
        {
            public uint Address;
            public int Length;
        }
        
        struct WriteArgument
        {
            public uint Address;
            public uint[] Data;
        }

        struct AsyncResult
        {
            public bool Succeeded;
            public uint[] Data;
        }

        /// <summary>
        /// Returns false when a previous background read is still running; it does not queue the
        /// request. The result arrives only through ReadAsyncCompleted.
        /// </summary>
        public bool ReadAsync(uint address, int length)
        {
            try
            {
                ReadArgument argument = new ReadArgument();
                argument.Address = address;
                argument.Length = length;
                lock (_readAsyncLock)
                {
                    if (_readBackgroundWorker.IsBusy)
                        return false;
                    _readBackgroundWorker.RunWorkerAsync(argument);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "ReadAsync");
                return false;
            }
        }

        /// <summary>
        /// Same as ReadAsyncCancel: the write in progress finishes, and the completion event then
        /// reports Succeeded false.
        /// </summary>
        public void WriteAsyncCancel()
        {
            _writeBackgroundWorker.CancelAsync();
        }

        /// <summary>
        /// Copies data before starting, so the caller may reuse its array at once. A null array
        /// throws inside the try, which returns false.
        /// </summary>
        public bool WriteAsync(uint address, uint[] data)
        {
            try
            {
                WriteArgument argument = new WriteArgument();
                argument.Address = address;
                argument.Data = new uint[data.Length];
                data.CopyTo(argument.Data, 0);
                lock (_writeAsyncLock)
                {
                    if (_writeBackgroundWorker.IsBusy)
                        return false;
                    _writeBackgroundWorker.RunWorkerAsync(argument);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "WriteAsync");
                return false;
            }
        }

        /// <summary>
        /// Sets both semaphores and both commands low, sets the address, count and four write-value
        /// outputs to zero, and clears both wait events. Inputs are not touched. Before a
        /// successful Open the signal fields are null, so it logs and rethrows.
        /// </summary>
        public void ResetIO()
        {
            try
            {
                _readSemaphoreSignal.Reset();
                _writeSemaphoreSignal.Reset();
                _readSignal.Reset();
                _writeSignal.Reset();
                _startingAddressSignal.GroupValue = 0;
                _quantityOfRegistersSignal.GroupValue = 0;
                _writeValue1Signal.GroupValue = 0;
                _writeValue2Signal.GroupValue = 0;
                _writeValue3Signal.GroupValue = 0;
                _writeValue4Signal.GroupValue = 0;
                _newDataReadyEvent.Reset();
                _writeEvent.Reset();
            }
            catch (Exception e)
            {
                Debug.WriteLine(e, this, "Reset");
                throw e;
            }
        }

        /// <summary>
        /// Sets the event only on a change to 1 from a different remembered value. With remembered
        /// 0, the reports 1 then 1 set it once. It always records the new value, so the next
        /// comparison starts from it.
        /// </summary>
        private void _readyNewDataSignalWaitSet_Changed(object sender, SignalChangedEventArgs e)
        {
            if(_readyNewDataSignalValue != e.NewSignalState.Value && e.NewSignalState.Value == 1)
            {
                _newDataReadyEvent.Set();
            }

            _readyNewDataSignalValue = e.NewSignalState.Value;
        }

        /// <summary>
        /// Mirror of the handler above: it fires only on a change to 0. Read subscribes it after
        /// clearing the command.
        /// </summary>
        private void _readyNewDataSignalWaitReset_Changed(object sender, SignalChangedEventArgs e)
        {
            if (_readyNewDataSignalValue != e.NewSignalState.Value && e.NewSignalState.Value == 0)
            {
                _newDataReadyEvent.Set();
            }

            _readyNewDataSignalValue = e.NewSignalState.Value;
        }

        /// <summary>
        /// Same edge rule as for the ready input, applied to the write status input and feeding
        /// _writeEvent.
        /// </summary>
        private void _writeStatusSignalWaitSet_Changed(object sender, SignalChangedEventArgs e)
        {
            if (_writeStatusValue != e.NewSignalState.Value && e.NewSignalState.Value == 1)
            {
                _writeEvent.Set();
            }

            _writeStatusValue = e.NewSignalState.Value;
        }

        /// <summary>
        /// Fires on a change of the write status input to 0. Write subscribes it once the command
        /// is cleared.
        /// </summary>
        private void _writeStatusSignalWaitReset_Changed(object sender, SignalChangedEventArgs e)
        {
            if (_writeStatusValue != e.NewSignalState.Value && e.NewSignalState.Value == 0)
            {
                _writeEvent.Set();
            }

            _writeStatusValue = e.NewSignalState.Value;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Write catches its own exceptions, so e.Result gets a
        /// value. CancellationPending is read only after Write returns, so a cancel arriving
        /// mid-handshake lets the handshake finish.
        /// </summary>
        private void _writeBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            WriteArgument argument = (WriteArgument)e.Argument;

            AsyncResult result = new AsyncResult();
            result.Succeeded = Write(argument.Address, argument.Data);

            e.Result = result;
            e.Cancel = _writeBackgroundWorker.CancellationPending;
        }

        /// <summary>
        /// Read fills result.Data directly through the out argument, so the data travels back
        /// inside e.Result.
        /// </summary>
        private void _readBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ReadArgument argument = (ReadArgument)e.Argument;

            AsyncResult result = new AsyncResult();
            result.Succeeded = Read(argument.Address, argument.Length, out result.Data);

            e.Result = result;
            e.Cancel = _readBackgroundWorker.CancellationPending;
        }

        /// <summary>
        /// When Cancelled is true, reading e.Result would throw, so a default result with Succeeded
        /// false is used instead. BackgroundWorker raises this on the context captured when
        /// RunWorkerAsync was called.
        /// </summary>
        private void _writeBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (WriteAsyncCompleted != null)
            {
                AsyncResult result = e.Cancelled ? new AsyncResult() : (AsyncResult)e.Result;
                WriteAsyncEventArgs args = new WriteAsyncEventArgs(result.Succeeded);
                WriteAsyncCompleted(this, args);
            }
        }

        /// <summary>
        /// Same cancel handling as for writes; the event args then copy Data, which is null for a
        /// cancelled or failed read.
        /// </summary>
        private void _readBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (ReadAsyncCompleted != null)
            {
                AsyncResult result = e.Cancelled ? new AsyncResult() : (AsyncResult)e.Result;
                ReadAsyncEventArgs args = new ReadAsyncEventArgs(result.Succeeded, result.Data);
                ReadAsyncCompleted(this, args);
            }
        }

        /// <summary>
        /// Leaves the helpers, events and workers alive, so the object can be opened again. Only
        /// Dispose releases those.
        /// </summary>
        private void ResetObject()
        {
            DisposeSignals();

            _ioUnitName = null;
        }

        /// <summary>
        /// Clears both arrays first, so a failed lookup leaves them null. A missing signal, or one
        /// of another type, becomes null through the as casts and makes it return false. A names
        /// list shorter than expected throws instead, and Open catches that.
        /// </summary>
        private bool CreateSignals()
        {
            _writeValueSignals = null;
            _readValueSignals = null;

            List<string> signalsNames;

            IOSystem ioSystem = _controller.IOSystem;

            // The ordinal is appended to the semaphore names. For example, ordinal 2 gives
            // "soReadCommandSemaphore2" and "soWriteCommandSemaphore2".
            int weldSystemNo = _powerSourceConfig.WeldUnitMap.GetWeldSystem(_ioUnitName).OrdinalNumber;

            _readSemaphoreSignal = ioSystem.GetSignal("soReadCommandSemaphore" + weldSystemNo) as DigitalSignal;
            _writeSemaphoreSignal = ioSystem.GetSignal("soWriteCommandSemaphore" + weldSystemNo) as DigitalSignal;

            // The code takes the i-th returned name for the i-th filter string. So the order of
            // the filters in each array decides which field each signal lands in.
            signalsNames = _configHelper.GetSignalNames(IOFilterTypes.DigitalOutput, _ioUnitName,
                new string[] { "168", "169" });
            _readSignal = ioSystem.GetSignal(signalsNames[0]) as DigitalSignal;
            _writeSignal = ioSystem.GetSignal(signalsNames[1]) as DigitalSignal;

            signalsNames = _configHelper.GetSignalNames(IOFilterTypes.GroupOutput, _ioUnitName,
                new string[] { "176-191", "192-207", "208-223", "224-239", "240-255", "256-271" });
            _startingAddressSignal = ioSystem.GetSignal(signalsNames[0]) as GroupSignal;
            _quantityOfRegistersSignal = ioSystem.GetSignal(signalsNames[1]) as GroupSignal;
            _writeValue1Signal = ioSystem.GetSignal(signalsNames[2]) as GroupSignal;
            _writeValue2Signal = ioSystem.GetSignal(signalsNames[3]) as GroupSignal;
            _writeValue3Signal = ioSystem.GetSignal(signalsNames[4]) as GroupSignal;
            _writeValue4Signal = ioSystem.GetSignal(signalsNames[5]) as GroupSignal;

            signalsNames = _configHelper.GetSignalNames(IOFilterTypes.DigitalInput, _ioUnitName,
                new string[] { "168", "169", "170" });
            _readStatusSignal = ioSystem.GetSignal(signalsNames[0]) as DigitalSignal;
            _writeStatusSignal = ioSystem.GetSignal(signalsNames[1]) as DigitalSignal;
            _readyNewDataSignal = ioSystem.GetSignal(signalsNames[2]) as DigitalSignal;

            signalsNames = _configHelper.GetSignalNames(IOFilterTypes.GroupInput, _ioUnitName,
                new string[] { "176-191", "192-207", "208-223", "224-239", "240-255", "256-271", "272-287", "288-303", "304-319", "320-335" });
            _startingAddressAckSignal = ioSystem.GetSignal(signalsNames[0]) as GroupSignal;
            _quantityOfRegistersAckSignal = ioSystem.GetSignal(signalsNames[1]) as GroupSignal;
            _readValue1Signal = ioSystem.GetSignal(signalsNames[2]) as GroupSignal;
            _readValue2Signal = ioSystem.GetSignal(signalsNames[3]) as GroupSignal;
            _readValue3Signal = ioSystem.GetSignal(signalsNames[4]) as GroupSignal;
            _readValue4Signal = ioSystem.GetSignal(signalsNames[5]) as GroupSignal;
            _readValue5Signal = ioSystem.GetSignal(signalsNames[6]) as GroupSignal;
            _readValue6Signal = ioSystem.GetSignal(signalsNames[7]) as GroupSignal;
            _readValue7Signal = ioSystem.GetSignal(signalsNames[8]) as GroupSignal;
            _readValue8Signal = ioSystem.GetSignal(signalsNames[9]) as GroupSignal;

            if (_readSemaphoreSignal == null || _writeSemaphoreSignal == null || _readSignal == null || _writeSignal == null ||
                _startingAddressSignal == null || _quantityOfRegistersSignal == null || _writeValue1Signal == null || _writeValue2Signal == null || _writeValue3Signal == null || _writeValue4Signal == null ||
                _readStatusSignal == null || _writeStatusSignal == null || _readyNewDataSignal == null ||
                _startingAddressAckSignal == null || _quantityOfRegistersAckSignal == null || _readValue1Signal == null || _readValue2Signal == null || _readValue3Signal == null || _readValue4Signal == null || _readValue5Signal == null || _readValue6Signal == null || _readValue7Signal == null || _readValue8Signal == null)
            {
                return false;
            }


            // Array order fixes register order: data[0] goes to WriteValue1, and read index 0
            // comes from ReadValue1.
            _writeValueSignals = new GroupSignal[] { _writeValue1Signal, _writeValue2Signal, _writeValue3Signal, _writeValue4Signal };
            _readValueSignals = new GroupSignal[] { _readValue1Signal, _readValue2Signal, _readValue3Signal, _readValue4Signal, _readValue5Signal, _readValue6Signal, _readValue7Signal, _readValue8Signal };

            return true;
        }

        /// <summary>
        /// Disposes and nulls each field on its own, so it works after a partial CreateSignals and
        /// on repeat calls.
        /// </summary>
        private void DisposeSignals()
        {
            if (_readSemaphoreSignal != null)
            {
                _readSemaphoreSignal.Dispose();
                _readSemaphoreSignal = null;
            }
            if (_writeSemaphoreSignal != null)
            {
                _writeSemaphoreSignal.Dispose();
                _writeSemaphoreSignal = null;
            }
            if (_readSignal != null)
            {
                _readSignal.Dispose();
                _readSignal = null;
            }
            if (_writeSignal != null)
            {
                _writeSignal.Dispose();
                _writeSignal = null;
            }
            if (_startingAddressSignal != null)
            {
                _startingAddressSignal.Dispose();
                _startingAddressSignal = null;
            }
            if (_quantityOfRegistersSignal != null)
            {
                _quantityOfRegistersSignal.Dispose();
                _quantityOfRegistersSignal = null;
            }
            if (_writeValue1Signal != null)
            {
                _writeValue1Signal.Dispose();
                _writeValue1Signal = null;
            }
            if (_writeValue2Signal != null)
            {
                _writeValue2Signal.Dispose();
                _writeValue2Signal = null;
            }
            if (_writeValue3Signal != null)
            {
                _writeValue3Signal.Dispose();
                _writeValue3Signal = null;
            }
            if (_writeValue4Signal != null)
            {
                _writeValue4Signal.Dispose();
                _writeValue4Signal = null;
            }
            if (_readStatusSignal != null)
            {
                _readStatusSignal.Dispose();
                _readStatusSignal = null;
            }
            if (_writeStatusSignal != null)
            {
                _writeStatusSignal.Dispose();
                _writeStatusSignal = null;
            }
            if (_readyNewDataSignal != null)
            {
                _readyNewDataSignal.Dispose();
                _readyNewDataSignal = null;
            }
            if (_startingAddressAckSignal != null)
            {
                _startingAddressAckSignal.Dispose();
                _startingAddressAckSignal = null;
            }
            if (_quantityOfRegistersAckSignal != null)
            {
                _quantityOfRegistersAckSignal.Dispose();
                _quantityOfRegistersAckSignal = null;
            }
            if (_readValue1Signal != null)
            {
                _readValue1Signal.Dispose();
                _readValue1Signal = null;
            }
            if (_readValue2Signal != null)
            {
                _readValue2Signal.Dispose();
                _readValue2Signal = null;
            }
            if (_readValue3Signal != null)
            {
                _readValue3Signal.Dispose();
                _readValue3Signal = null;
            }
            if (_readValue4Signal != null)
            {
                _readValue4Signal.Dispose();
                _readValue4Signal = null;
            }
            if (_readValue5Signal != null)
            {
                _readValue5Signal.Dispose();
                _readValue5Signal = null;
            }
            if (_readValue6Signal != null)
            {
                _readValue6Signal.Dispose();
                _readValue6Signal = null;
            }
            if (_readValue7Signal != null)
            {
                _readValue7Signal.Dispose();
                _readValue7Signal = null;
            }
            if (_readValue8Signal != null)
            {
                _readValue8Signal.Dispose();
                _readValue8Signal = null;
            }
        }

        /// <summary>
        /// SuppressFinalize stops the finalizer from repeating the cleanup after this call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Signals, SDK helpers, wait events and workers are released on both paths, including from
        /// the finalizer; the flag makes a second call do nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Signals are released before the controller and helpers they came from.
            if (!this._disposed)
            {
                DisposeSignals();

                if (_controller != null)
                {
                    _controller.Dispose();
                    _controller = null;
                }
                if (_configHelper != null)
                {
                    _configHelper.Dispose();
                    _configHelper = null;
                }
                if (_powerSourceConfig != null)
                {
                    _powerSourceConfig.Dispose();
                    _powerSourceConfig = null;
                }
                if (_ioHelper != null)
                {
                    _ioHelper.Dispose();
                    _ioHelper = null;
                }
                if (_newDataReadyEvent != null)
                {
                    _newDataReadyEvent.Close();
                    _newDataReadyEvent = null;
                }
                if (_writeEvent != null)
                {
                    _writeEvent.Close();
                    _writeEvent = null;
                }
                if (_readBackgroundWorker != null)
                {
                    _readBackgroundWorker.Dispose();
                    _readBackgroundWorker = null;
                }
                if (_writeBackgroundWorker != null)
                {
                    _writeBackgroundWorker.Dispose();
                    _writeBackgroundWorker = null;
                }
                this._disposed = true;
            }
        }
    }
}
