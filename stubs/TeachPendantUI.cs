// Stand-in for the arc-welding application's teach-pendant UI: the base classes the plug-in's
// view and dialog derive from, the schedule sheet (NumberSheetDialog) in a plain Windows Forms
// layout, and the small helpers the plug-in calls. Plain code, so that the plug-in runs without it.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ABB.Robotics.Tps.Resources
{
    public class TpsResourceManager
    {
    }
}

namespace ABB.Robotics.Taf.Base
{
    public interface ITacActivation
    {
        void Activate();
        void Deactivate();
    }
}

namespace ABB.Robotics.TpsArc.Windows.Forms.Helpers
{
    public static class FileSystemHelper
    {
        public static string GetAssemblyDirectory(Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }
    }
}

namespace ABB.Robotics.AW.PowerSources.Controls
{
    public class IntegratedPowerSourceBaseDialog : UserControl
    {
        public virtual void Activate()
        {
        }

        public virtual void Deactivate()
        {
        }
    }

    ///<summary>
    ///Follows the application's program execution for a view; the stand-in has none to follow.
    ///</summary>
    public class ExecutionHelper : IDisposable
    {
        public void Activate()
        {
        }

        public void Deactivate()
        {
        }

        public void Dispose()
        {
        }
    }

    ///<summary>
    ///The schedule sheet: the displayed schedules, a number field and the New, Copy, Delete and
    ///Edit actions, with one line telling the outcome of the last action.
    ///</summary>
    public abstract class NumberSheetDialog : Form
    {
        private readonly ListBox _schedules = new ListBox();
        private readonly NumericUpDown _number = new NumericUpDown();
        private readonly Label _outcome = new Label();

        protected NumberSheetDialog()
        {
            ClientSize = new Size(340, 300);
            _schedules.SetBounds(8, 8, 324, 200);
            _number.SetBounds(8, 216, 60, 24);
            _outcome.SetBounds(8, 250, 324, 40);
            Controls.Add(_schedules);
            Controls.Add(_number);
            Controls.Add(_outcome);
            string[] actions = { "New", "Copy", "Delete", "Edit" };
            for (int i = 0; i < actions.Length; i++)
            {
                Button button = new Button();
                button.Text = actions[i];
                button.SetBounds(76 + i * 64, 214, 60, 26);
                button.Click += Action_Click;
                Controls.Add(button);
            }
        }

        protected int MinScheduleNumber
        {
            get { return (int)_number.Minimum; }
            set { _number.Minimum = value; }
        }

        protected int MaxScheduleNumber
        {
            get { return (int)_number.Maximum; }
            set { _number.Maximum = value; }
        }

        protected abstract bool CreateSchedule(ScheduleInformation scheduleNumber);
        protected abstract bool CopySchedule(ScheduleInformation fromScheduleNumber, ScheduleInformation toScheduleNumber);
        protected abstract bool DeleteSchedule(ScheduleInformation scheduleNumber);
        protected abstract bool EditSchedule(ScheduleInformation scheduleNumber);
        protected abstract bool UpdateSchedules();

        public void DisplaySchedules(ScheduleInformationList schedules)
        {
            _schedules.Items.Clear();
            _schedules.Items.AddRange(schedules.ToArray());
        }

        ///<summary>
        ///Shows the sheet over the parent's form without blocking.
        ///</summary>
        public void ShowMe(Control parent)
        {
            Owner = parent.FindForm();
            Show();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (!UpdateSchedules())
                _outcome.Text = "List: failed";
        }

        private void Action_Click(object sender, EventArgs e)
        {
            string action = ((Button)sender).Text;
            ScheduleInformation selected = _schedules.SelectedItem as ScheduleInformation;
            ScheduleInformation number = new ScheduleInformation((int)_number.Value);
            if (selected == null && action != "New")
            {
                _outcome.Text = action + ": no schedule selected";
                return;
            }
            bool done;
            switch (action)
            {
                case "New":
                    done = CreateSchedule(number);
                    break;
                case "Copy":
                    done = CopySchedule(selected, number);
                    action += " " + selected.StartNumber + " to";
                    break;
                case "Delete":
                    done = DeleteSchedule(selected);
                    number = selected;
                    break;
                default:
                    done = EditSchedule(selected);
                    number = selected;
                    break;
            }
            _outcome.Text = action + " " + number.StartNumber + (done ? ": done" : ": failed");
            if (done)
                UpdateSchedules();
        }
    }
}
