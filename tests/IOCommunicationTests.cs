/*
 * Tests TorvavelIOCommunication against a device connected for each test on the controller's IO
 * system, which every Controller shares. Each test opens through Open with its own unit name and
 * weld system number, so that signals named with that number do not replace another test's. The
 * synchronous tests cover register round trips, refused sizes and addresses, held semaphores and a
 * stopped unit. The asynchronous tests wait on ManualResetEvents set from the completion events,
 * and a handler on the command signals holds a command in flight so that cancelling and a second
 * call can be checked.
 */
using System;
using System.Threading;
using ABB.Robotics.AW.PowerSources;
using ABB.Robotics.AW.PowerSources.Torvavel;
using ABB.Robotics.Controllers;
using ABB.Robotics.Controllers.IOSystemDomain;
using Xunit;

public class IOCommunicationTests
{
    private const uint Address = 57344 + 100;
    /// <summary>
    /// The same IO system the device and the object under test use, so tests can reach their
    /// signals and units by name.
    /// </summary>
    private static readonly IOSystem IOSystem = new Controller().IOSystem;

    private static TorvavelIOCommunication Open(string unitName, int weldSystemNumber)
    {
        TestDevice.Connect(unitName, weldSystemNumber);
        TorvavelIOCommunication io = new TorvavelIOCommunication();
        Assert.Equal(IOState.OK, io.Open(unitName));
        return io;
    }

    [Fact]
    public void WriteStoresTheRegistersAndReadReturnsThem()
    {
        using (TorvavelIOCommunication io = Open("RegisterUnit", 21))
        {
            Assert.True(io.Write(Address, new uint[] { 1, 2, 3, 65535 }));
            uint[] data;
            // Starting one register early and reading six shows zeros on both sides, so the write
            // touched exactly the four registers asked.
            Assert.True(io.Read(Address - 1, 6, out data));
            Assert.Equal(new uint[] { 0, 1, 2, 3, 65535, 0 }, data);
        }
    }

    [Fact]
    public void ReadAndWriteRefuseWhatTheSignalsCannotCarry()
    {
        using (TorvavelIOCommunication io = Open("LimitUnit", 22))
        {
            uint[] data;
            // A refused read leaves data null. Nine registers for a read, five for a write,
            // address 65536 (one past 65535) and a null array are all refused.
            Assert.False(io.Read(Address, 9, out data));
            Assert.Null(data);
            Assert.False(io.Write(Address, new uint[5]));
            Assert.False(io.Read(65536, 1, out data));
            Assert.False(io.Write(65536, new uint[1]));
            Assert.False(io.Write(Address, null));
            // The final accepted write shows that the refusals left the object usable.
            Assert.True(io.Write(Address, new uint[1]));
        }
    }

    [Fact]
    public void HeldSemaphoresAnswerFalse()
    {
        using (TorvavelIOCommunication io = Open("SemaphoreUnit", 23))
        {
            ((DigitalSignal)IOSystem.GetSignal("soReadCommandSemaphore23")).Set();
            ((DigitalSignal)IOSystem.GetSignal("soWriteCommandSemaphore23")).Set();
            uint[] data;
            Assert.False(io.Read(Address, 1, out data));
            Assert.False(io.Write(Address, new uint[1]));
        }
    }

    [Fact]
    public void StoppedUnitDoesNotAnswerSoReadTimesOut()
    {
        using (TorvavelIOCommunication io = Open("StoppedUnit", 24))
        {
            IOSystem.GetUnit("StoppedUnit").Running = false;
            // A short Timeout keeps the unanswered read from holding up the test.
            io.Timeout = 100;
            uint[] data;
            Assert.False(io.Read(Address, 1, out data));
        }
    }

    [Fact]
    public void ResetIOOnAClosedObjectThrows()
    {
        using (TorvavelIOCommunication io = new TorvavelIOCommunication())
        {
            // The object was never opened; Dispose still runs on it at the end of the using.
            Assert.ThrowsAny<Exception>(() => io.ResetIO());
        }
    }

    [Fact]
    public void AsyncCallsDeliverTheirResultsThroughTheEvents()
    {
        using (TorvavelIOCommunication io = Open("AsyncUnit", 25))
        {
            WriteAsyncEventArgs written = null;
            ReadAsyncEventArgs read = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            // Both handlers set one event, so it is reset between the write and the read to make
            // the second wait see only the read's completion.
            io.WriteAsyncCompleted += (s, e) => { written = e; completed.Set(); };
            io.ReadAsyncCompleted += (s, e) => { read = e; completed.Set(); };

            Assert.True(io.WriteAsync(Address, new uint[] { 7, 8 }));
            // A true return only means the call was accepted; success and data arrive through the
            // event arguments.
            Assert.True(completed.WaitOne(5000));
            Assert.True(written.Succeeded);
            completed.Reset();
            Assert.True(io.ReadAsync(Address, 2));
            Assert.True(completed.WaitOne(5000));
            Assert.True(read.Succeeded);
            Assert.Equal(new uint[] { 7, 8 }, read.Data);
        }
    }

    [Fact]
    public void CancelReportsFailureAndASecondCallWhileOneRunsAnswersFalse()
    {
        using (TorvavelIOCommunication io = Open("CancelUnit", 26))
        {
            // The device answers at once; a handler after it holds the command until the test lets go.
            ManualResetEvent entered = new ManualResetEvent(false);
            ManualResetEvent release = new ManualResetEvent(false);
            // Only the rising edge is held, so resetting the command passes through. entered tells
            // the test that the call is inside its command.
            SignalChangedEventHandler hold = (s, e) => { if (e.NewSignalState.Value == 1) { entered.Set(); release.WaitOne(); } };
            IOSystem.GetSignal("so26_ReadCommand").Changed += hold;
            IOSystem.GetSignal("so26_WriteCommand").Changed += hold;
            ReadAsyncEventArgs read = null;
            WriteAsyncEventArgs written = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            io.ReadAsyncCompleted += (s, e) => { read = e; completed.Set(); };
            io.WriteAsyncCompleted += (s, e) => { written = e; completed.Set(); };

            Assert.True(io.ReadAsync(Address, 1));
            Assert.True(entered.WaitOne(5000));
            // While the first read is held, a second ReadAsync answers false.
            Assert.False(io.ReadAsync(Address, 1));
            // Cancelled while held, the read reports failure with null data after release, even
            // though the device had answered.
            io.ReadAsyncCancel();
            release.Set();
            Assert.True(completed.WaitOne(5000));
            Assert.False(read.Succeeded);
            Assert.Null(read.Data);

            // All three events start fresh for the write half, which the same handler holds
            // through the write command signal.
            entered.Reset();
            release.Reset();
            completed.Reset();
            Assert.True(io.WriteAsync(Address, new uint[1]));
            Assert.True(entered.WaitOne(5000));
            Assert.False(io.WriteAsync(Address, new uint[1]));
            io.WriteAsyncCancel();
            release.Set();
            Assert.True(completed.WaitOne(5000));
            Assert.False(written.Succeeded);
        }
    }
}
