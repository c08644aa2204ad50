/*
 * Tests job handling against a simulated power source. Most tests connect a weld system through
 * TestDevice, which programs job 1 as MIGPulse "Steel" and job 3 as TIG "Aluminium 2mm", then open
 * a TorvavelManager on that unit or drive the view's dialog. Each test uses its own unit name and
 * weld system number.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ABB.Robotics.AW.PowerSources;
using ABB.Robotics.AW.PowerSources.Torvavel;
using ABB.Robotics.Controllers;
using Xunit;

public class JobManagerTests
{
    /// <summary>
    /// Connects the test device before opening the manager and requires Open to report OK. The
    /// caller disposes the returned manager, as each test does with using.
    /// </summary>
    private static TorvavelManager Open(string unitName, int weldSystemNumber)
    {
        TestDevice.Connect(unitName, weldSystemNumber);
        TorvavelManager manager = new TorvavelManager();
        Assert.Equal(IOState.OK, manager.Open(unitName));
        return manager;
    }

    /// <summary>
    /// Loads the job first, because GetJobType reads whichever job is loaded. Trailing whitespace
    /// is trimmed from the name so it can be compared with the programmed text.
    /// </summary>
    private static TorvavelJobType Job(TorvavelManager manager, int jobNo, out string name)
    {
        Assert.True(manager.LoadJob(jobNo));
        TorvavelJobType type = manager.GetJobType(out name);
        name = name.TrimEnd();
        return type;
    }

    [Fact]
    public void SheetListsTheProgrammedJobsAndRefusesEdit()
    {
        // Process.Active is set before the view is created, so the dialog it opens works on this
        // weld system.
        Process.Active = TestDevice.Connect("ListUnit", 11);
        using (Form host = new Form())
        using (IntegratedPSViewTorvavel view = new IntegratedPSViewTorvavel())
        {
            // Parenting the view makes it open its dialog as a form owned by the host.
            host.Controls.Add(view);
            Form dialog = host.OwnedForms.Single();
            System.Diagnostics.Stopwatch wait = System.Diagnostics.Stopwatch.StartNew();
            // Pumps the message loop for up to 10 s until the title starts with this prefix; a
            // timeout fails nothing here, only the asserts below.
            while (!dialog.Text.StartsWith("DclTimer [ ") && wait.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // One more pump handles messages queued after the title changed.
            Application.DoEvents();

            ListBox list = dialog.Controls.OfType<ListBox>().Single();
            ScheduleInformation[] shown = list.Items.Cast<ScheduleInformation>().ToArray();
            // Only programmed jobs are listed, so job numbers 1 and 3 appear, in that order.
            Assert.Equal(new[] { 1, 3 }, shown.Select(s => s.StartNumber));
            Assert.Equal("Aluminium 2mm", shown[1].Description.TrimEnd());

            list.SelectedIndex = 0;
            dialog.Controls.OfType<Button>().Single(b => b.Text == "Edit").PerformClick();
            // Editing job 1 reports failure in the dialog's single label.
            Assert.Equal("Edit 1: failed", dialog.Controls.OfType<Label>().Single().Text);
        }
    }

    [Fact]
    public void CreateJobStoresTheCurrentSettingsUnderTheNumber()
    {
        using (TorvavelManager manager = Open("CreateUnit", 12))
        {
            // Loading job 3 first makes its settings current, so job 5 reads back as TIG
            // "Aluminium 2mm".
            Assert.True(manager.LoadJob(3));
            Assert.True(manager.CreateJob(5));
            string name;
            Assert.Equal(TorvavelJobType.TIG, Job(manager, 5, out name));
            Assert.Equal("Aluminium 2mm", name);
        }
    }

    [Fact]
    public void DuplicateJobCopiesTheJobToTheNewNumber()
    {
        using (TorvavelManager manager = Open("CopyUnit", 13))
        {
            Assert.True(manager.DuplicateJob(1, 7));
            string name;
            Assert.Equal(TorvavelJobType.MIGPulse, Job(manager, 7, out name));
            Assert.Equal("Steel", name);
            // Job 3 is reloaded to check that copying job 1 left other jobs unchanged.
            Assert.Equal(TorvavelJobType.TIG, Job(manager, 3, out name));
        }
    }

    [Fact]
    public void DeleteJobLeavesTheNumberNotProgrammed()
    {
        using (TorvavelManager manager = Open("DeleteUnit", 14))
        {
            Assert.True(manager.DeleteJob(1));
            string name;
            // Loading a deleted number still succeeds; only its type becomes NotProgrammed.
            Assert.Equal(TorvavelJobType.NotProgrammed, Job(manager, 1, out name));
            Assert.Equal(TorvavelJobType.TIG, Job(manager, 3, out name));
        }
    }

    [Fact]
    public void IsCompatibleAnswersOkThenNotRunningOnceTheUnitStops()
    {
        var weldSystem = TestDevice.Connect("CompatibleUnit", 15);
        using (IntegratedPSViewTorvavel view = new IntegratedPSViewTorvavel())
        {
            Assert.Equal(IOState.OK, view.IsCompatible(weldSystem.Definition));
            // A new Controller is used to reach the same named unit and stop it.
            new Controller().IOSystem.GetUnit("CompatibleUnit").Running = false;
            Assert.Equal(IOState.NotRunning, view.IsCompatible(weldSystem.Definition));
        }
    }

    [Fact]
    public void TagTableFindIgnoresCaseAndGivesTheDefaultTagForAMissingConstant()
    {
        using (TorvavelSetup setup = new TorvavelSetup())
        {
            // The lookup name is lower case yet matches, and the address comes out as 57344 + 24.
            Assert.Equal(57344 + 24, setup.USTTags.Find("host_tag_job_common_psmode").Address);
            Assert.Equal("Power source mode", setup.USTTags.Find("HOST_TAG_JOB_COMMON_PSMODE").ValueName);
            // A name missing from the table yields default(USTTag) instead of throwing.
            Assert.Equal(default(USTTag), setup.USTTags.Find("HOST_TAG_NOT_IN_FILE"));
        }
    }
}
