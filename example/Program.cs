// The host's part: what the arc-welding application does to load the Torvavel plug-in.
using System;
using System.Windows.Forms;
using ABB.Robotics.AW.PowerSources;
using ABB.Robotics.AW.PowerSources.Torvavel;
using ABB.Robotics.AW.ProcessData;
using Stubs;

static class Program
{
    [STAThread]
    static void Main()
    {
        // The ordinal number 1 becomes the suffix of the simulated device's signal names, and the
        // weld system is registered and made active so that lookups by IO unit name find it.
        WeldSystem weldSystem = new WeldSystem(1, "TorvavelUnit1");
        Process.WeldSystems.Add(weldSystem);
        Process.Active = weldSystem;

        // The power source on the weld system's IO unit, with two jobs programmed on its panel.
        using (TorvavelSetup setup = new TorvavelSetup())
        {
            // The register addresses come from the setup's tag table, so the device acts on the
            // addresses the plug-in writes job commands to. Its signals stay on the shared IO
            // system after the setup is disposed.
            TorvavelPowerSource powerSource = new TorvavelPowerSource(weldSystem.Definition.IoUnitName, weldSystem.OrdinalNumber,
                setup.USTTags.Find("HOST_TAG_JOB_COMMAND_JOBNUMBER").Address, setup.USTTags.Find("HOST_TAG_JOB_COMMAND_CREATEJOB").Address,
                setup.USTTags.Find("HOST_TAG_JOB_COMMAND_DELETEJOB").Address, setup.USTTags.Find("HOST_TAG_JOB_COMMON_PSMODE").Address);
            powerSource.ProgramJob(1, (int)TorvavelJobType.MIGPulse, "Steel 1.2mm");
            powerSource.ProgramJob(3, (int)TorvavelJobType.TIG, "Alu 2mm TIG");
        }

        using (IntegratedPSViewTorvavel view = new IntegratedPSViewTorvavel())
        {
            Console.WriteLine("IsCompatible: " + view.IsCompatible(weldSystem.Definition));
            Form form = new Form();
            form.Text = "Arc host";
            form.Controls.Add(view);
            // Activate before the form runs and Deactivate after it closes bracket the time the
            // view is shown.
            view.Activate();
            Application.Run(form);
            view.Deactivate();
        }
    }
}
