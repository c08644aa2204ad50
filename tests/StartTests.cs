/*
 * Tests the view's start-up and how IsCompatible rejects units. The tests in this assembly share
 * static state such as Process.Active, Process.WeldSystems and the controller's units, so the
 * attribute below turns off parallel test runs.
 */
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.AW.PowerSources;
using ABB.Robotics.AW.PowerSources.Torvavel;
using ABB.Robotics.Controllers;
using ABB.Robotics.Controllers.IOSystemDomain;
using ABB.Robotics.Processes.Arc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void ViewGivenAParentOpensTheJobManagerDialog()
    {
        using (Form host = new Form())
        using (IntegratedPSViewTorvavel view = new IntegratedPSViewTorvavel())
        {
            host.Controls.Add(view);
            // Parenting the view opens exactly one owned form, a visible JobManagerDialog.
            Assert.IsType<JobManagerDialog>(host.OwnedForms.Single());
            Assert.True(host.OwnedForms[0].Visible);
        }
    }

    [Fact]
    public void IsCompatibleAnswersErrorWithoutUnitForAnotherVendorAndWithoutWeldSystemEachTime()
    {
        IOUnit otherVendor = new IOUnit("OtherVendorUnit");
        otherVendor.Properties["VendorId"] = "75";
        new Controller().IOSystem.Add(otherVendor);
        // This unit has a vendor id but no weld system is connected to it.
        IOUnit unmapped = new IOUnit("UnmappedTorvavelUnit");
        unmapped.Properties["VendorId"] = "90";
        new Controller().IOSystem.Add(unmapped);
        using (IntegratedPSViewTorvavel view = new IntegratedPSViewTorvavel())
        {
            // An empty unit name gives Error.
            Assert.Equal(IOState.Error, view.IsCompatible(new WeldSystemDefinition("")));
            // Each definition is checked twice to show that a repeated call gives the same answer.
            Assert.Equal(IOState.Error, view.IsCompatible(new WeldSystemDefinition("OtherVendorUnit")));
            Assert.Equal(IOState.Error, view.IsCompatible(new WeldSystemDefinition("OtherVendorUnit")));
            Assert.Equal(IOState.Error, view.IsCompatible(new WeldSystemDefinition("UnmappedTorvavelUnit")));
            Assert.Equal(IOState.Error, view.IsCompatible(new WeldSystemDefinition("UnmappedTorvavelUnit")));
        }
    }
}
