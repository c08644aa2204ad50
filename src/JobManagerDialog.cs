using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ABB.Robotics.AW.Diagnostics;
using ABB.Robotics.AW.PowerSources.Controls;
using ABB.Robotics.Dcl;

namespace ABB.Robotics.AW.PowerSources.Torvavel
{
	///<summary>
	///The Torvavel JobManagerDialog.
	///</summary>
	internal class JobManagerDialog : NumberSheetDialog
	{
		public JobManagerDialog()
		{
			_process			= new Process();
			_torvavelManager		= new TorvavelManager();
			// The dialog's schedule range is copied from the manager, so the UI and the scan cover
			// the same slots.
			MinScheduleNumber	= _torvavelManager.MinScheduleNumber;
			MaxScheduleNumber	= _torvavelManager.MaxScheduleNumber;
			_backgroundWorker	= new BackgroundWorker();
		}

		///<summary>
		///Dispose.
		///</summary>
		protected override void Dispose(bool disposing)
		{
			if (_process != null)
			{
				_process.Dispose();
				_process = null;
			}
			if (_torvavelManager != null)
			{
				_torvavelManager.Dispose();
				_torvavelManager = null;
			}
			if (_backgroundWorker != null)
			{
				_backgroundWorker.Dispose();
				_backgroundWorker = null;
			}
			base.Dispose(disposing);
		}


		#region JobManagerDialog

		///<summary>
		///Create jobdata for schedule.
		///</summary>
		///<returns>
		///True if succesfull.
		///</returns>
		protected override bool CreateSchedule(ScheduleInformation scheduleNumber)
		{
			bool bRetVal;
			try
			{
				// The IO unit is reopened before every operation, using the currently active weld
				// system.
				bRetVal = (_torvavelManager.Open(_process.ActiveWeldSystem.Definition.IoUnitName) == ABB.Robotics.AW.PowerSources.IOState.OK);
				if (bRetVal)
				{
					bRetVal = (_torvavelManager.CreateJob(scheduleNumber.StartNumber));
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "CreateSchedule");
				bRetVal = false;
			}
			return bRetVal;
		}

		///<summary>
		///Duplicate schedule.
		///</summary>
		///<returns>
		///True if succesfull.
		///</returns>
		protected override bool CopySchedule(ScheduleInformation fromScheduleNumber, ScheduleInformation toScheduleNumber)
		{
			bool bRetVal;
			try
			{
				bRetVal = (_torvavelManager.Open(_process.ActiveWeldSystem.Definition.IoUnitName) == ABB.Robotics.AW.PowerSources.IOState.OK);
				if (bRetVal)
				{
					bRetVal = (_torvavelManager.DuplicateJob(fromScheduleNumber.StartNumber, toScheduleNumber.StartNumber));
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "CopySchedule");
				bRetVal = false;
			}
			return bRetVal;
		}

		///<summary>
		///Delete jobdata for the selected schedule number.
		///</summary>
		///<returns>
		///True if succesfull.
		///</returns>
		protected override bool DeleteSchedule(ScheduleInformation scheduleNumber)
		{
			bool bRetVal;
			try
			{
				bRetVal = (_torvavelManager.Open(_process.ActiveWeldSystem.Definition.IoUnitName) == ABB.Robotics.AW.PowerSources.IOState.OK);
				if (bRetVal)
				{
					bRetVal = (_torvavelManager.DeleteJob(scheduleNumber.StartNumber));
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "DeleteSchedule");
				bRetVal = false;
			}
			return bRetVal;
		}

		///<summary>
		///Edit jobdata for selected schedule.
		///</summary>
		///<returns>
		///True if sucessfull.
		///</returns>
		///<remarks>
		///Editing jobs is not possible all jobdata are managed by the system cards.
		///To get access to the parameters select the "Weld" button in the "Welding" tab page.
		///</remarks>
		protected override bool EditSchedule(ScheduleInformation scheduleNumber)
		{
			// Always returns false, because editing is not supported here.
			return false;
		}

		///<summary>
		///Read all schedulenumbers.
		///</summary>
		///<returns>
		///True if succesfull.
		///</returns>
		protected override bool UpdateSchedules()
		{
			bool bRetVal;
			try 
			{
				bRetVal = (_torvavelManager.Open(_process.ActiveWeldSystem.Definition.IoUnitName) == ABB.Robotics.AW.PowerSources.IOState.OK);
				if (bRetVal)
				{
					// The list is cleared at once and then filled in as the background scan finds
					// jobs.
					DisplaySchedules(new ScheduleInformationList());
					// Handlers are attached on each refresh and each one detaches itself when it
					// runs, so a single run never fires them twice.
					_backgroundWorker.DoWork += _backgroundWorker_DoWork;
					_backgroundWorker.RunWorkerCompleted += _backgroundWorker_RunWorkerCompleted;
					_backgroundWorker.RunWorkerAsync(null);
				}
			}
			catch (Exception ex) 
			{
				Debug.WriteLine(ex, this, "ReadSchedules");
				// A scan that could not start, because the previous one still runs, takes its
				// handlers off again, so they are not fired twice later.
				_backgroundWorker.DoWork -= _backgroundWorker_DoWork;
				_backgroundWorker.RunWorkerCompleted -= _backgroundWorker_RunWorkerCompleted;
				bRetVal = false;
			}
			return bRetVal;
		}

		///<summary>
		///BackgroundWorker. 
		///All functionalitys that are done on a backgroundthred (asynchron).
		///</summary>
		private void _backgroundWorker_DoWork(object sender, DoWorkEventArgs de)
		{
			try
			{
				(sender as BackgroundWorker).DoWork -= _backgroundWorker_DoWork;

				TorvavelJobType refJobType;
				ScheduleInformationList refScheduleInformationList = new ScheduleInformationList();
				RunWorkerCompletedEventArgs e = new RunWorkerCompletedEventArgs(refScheduleInformationList, null, false);
				DclTimer.Start();

				for (int scheduleNumber = MinScheduleNumber; scheduleNumber <= MaxScheduleNumber; scheduleNumber++)
				{
					// The load result is ignored; a failed select then shows up through GetJobType
					// as Invalid.
					_torvavelManager.LoadJob(scheduleNumber);		// Select
					string jobDescription;
					refJobType = _torvavelManager.GetJobType(out jobDescription);
					switch (refJobType) 
					{ // check jobtype
						case TorvavelJobType.NotProgrammed: // not programmed
						case TorvavelJobType.Invalid: // not valid schedule number
							continue;
					}
					refScheduleInformationList.Add(new ScheduleInformation(scheduleNumber, jobDescription));
					// The growing list is pushed to the UI after each job found, so results appear
					// while the scan is still running.
					FillListGui(this, e);

				}
				DclTimer.Stop();
				// The timer result is scaled by 0.001 and shown in the title; for example, 4200
				// becomes 4.
				int end = (int)(DclTimer.TimerResult * 0.001);
				SetText("DclTimer [ " + end.ToString() + " ]", EventArgs.Empty);

				de.Result = refScheduleInformationList;
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "_backgroundWorker_DoWork");
			}
		}

		///<summary>
		///InvokeControl, update form.Text from any thread.
		///</summary>
		private void SetText(object sender, EventArgs e) 
		{
			// Control members must be touched on the UI thread, so calls from the worker are
			// marshalled with BeginInvoke.
			if (this.InvokeRequired)
				BeginInvoke(new EventHandler(SetText), sender, e);
			else
				Text = sender as string;
		}

		///<summary>
		///RunWorkerCompleted. 
		///Private Method.
		///</summary>
		private void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs re)
		{
			try
			{
				(sender as BackgroundWorker).RunWorkerCompleted -= _backgroundWorker_RunWorkerCompleted;
				FillListGui(sender, re);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "_backgroundWorker_RunWorkerCompleted");
			}
		}

		///<summary>
		///InvokeControl, AddRange from any thread.
		///</summary>
		private void FillListGui(object sender, EventArgs e) 
		{
			try 
			{
				if (this.InvokeRequired) 
				{
					// A copy is marshalled because BeginInvoke runs later while the worker keeps
					// adding to the original list.
					ScheduleInformationList refScheduleInformationList = new ScheduleInformationList();
					refScheduleInformationList.AddRange((ScheduleInformationList)(e as RunWorkerCompletedEventArgs).Result);
					RunWorkerCompletedEventArgs copyArgs = new RunWorkerCompletedEventArgs(refScheduleInformationList, null, false);
					BeginInvoke(new EventHandler(FillListGui), sender, copyArgs);
				}
				else 
				{
					DisplaySchedules((ScheduleInformationList)(e as RunWorkerCompletedEventArgs).Result);
				}
			}
			catch (Exception ex) 
			{
				Debug.WriteLine(ex, this, "FillListGui");
			}
		}
		#endregion

		#region Private Members
		private Process						_process;
		private TorvavelManager				_torvavelManager;
		private BackgroundWorker			_backgroundWorker;
		#endregion
	}
}
