// The host's part: what the arc-welding application does to load the Torvavel plug-in.
using System;
using System.Windows.Forms;
using ABB.Robotics.AW.PowerSources;
using ABB.Robotics.AW.PowerSources.Torvavel;
using ABB.Robotics.AW.ProcessData;

static class Program
{
    [STAThread]
    static void Main()
    {
        WeldSystem weldSystem = new WeldSystem(1, "TorvavelUnit1");
        Process.WeldSystems.Add(weldSystem);
        Process.Active = weldSystem;

        using (IntegratedPSViewTorvavel view = new IntegratedPSViewTorvavel())
        {
            Console.WriteLine("IsCompatible: " + view.IsCompatible(weldSystem.Definition));
            Form form = new Form();
            form.Text = "Arc host";
            form.Controls.Add(view);
            view.Activate();
            Application.Run(form);
            view.Deactivate();
        }
    }
}
