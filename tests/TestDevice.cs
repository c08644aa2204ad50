/*
 * Builds a simulated weld setup for tests. It registers a weld system for the unit in
 * Process.WeldSystems, then creates a power source on it. The power source uses job command
 * addresses read from the tag table and has jobs 1 and 3 programmed.
 */
using ABB.Robotics.AW.PowerSources;
using ABB.Robotics.AW.PowerSources.Torvavel;
using ABB.Robotics.AW.ProcessData;
using Stubs;

internal static class TestDevice
{
    ///<summary>
    ///Configures a weld system on the unit and puts a power source with jobs 1 and 3 on it.
    ///</summary>
    public static WeldSystem Connect(string unitName, int weldSystemNumber)
    {
        WeldSystem weldSystem = new WeldSystem(weldSystemNumber, unitName);
        Process.WeldSystems.Add(weldSystem);
        using (TorvavelSetup setup = new TorvavelSetup())
        {
            // The four register addresses are looked up by tag name; setup is disposed once they
            // are read.
            TorvavelPowerSource powerSource = new TorvavelPowerSource(unitName, weldSystemNumber,
                setup.USTTags.Find("HOST_TAG_JOB_COMMAND_JOBNUMBER").Address, setup.USTTags.Find("HOST_TAG_JOB_COMMAND_CREATEJOB").Address,
                setup.USTTags.Find("HOST_TAG_JOB_COMMAND_DELETEJOB").Address, setup.USTTags.Find("HOST_TAG_JOB_COMMON_PSMODE").Address);
            powerSource.ProgramJob(1, (int)TorvavelJobType.MIGPulse, "Steel");
            // Only jobs 1 and 3 are programmed; every other number stays unprogrammed.
            powerSource.ProgramJob(3, (int)TorvavelJobType.TIG, "Aluminium 2mm");
        }
        return weldSystem;
    }
}
