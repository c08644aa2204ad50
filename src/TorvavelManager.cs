using System;
using ABB.Robotics.AW.AMPL;
using ABB.Robotics.AW.Diagnostics;
using ABB.Robotics.AW.ProcessData;

namespace ABB.Robotics.AW.PowerSources.Torvavel
{
	///<summary>
	///The Torvavel JobManager class.
	///</summary>
	internal class TorvavelManager : IDisposable
	{
		///<summary>
		///Constructor.
		///</summary>
		public TorvavelManager()
		{
			// The manager owns these three instances and releases them in Dispose.
			_process			= new Process();
			_torvavelIOCommunication = new TorvavelIOCommunication();
			_torvavelSetup		= new TorvavelSetup();
		}

		#region IDisponse Members

		///<summary>
		///Destructor.
		///</summary>
		~TorvavelManager()
		{
			// Runs the same release path when Dispose was never called, with disposing set to
			// false.
			Dispose(false);
		}

		///<summary>
		///Implement IDisposable.
		///</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		///<summary>
		///Dispose.
		///</summary>
		protected virtual void Dispose(bool disposing)
		{
			// A failure while releasing one member is logged and stops the remaining releases, but
			// it is never rethrown to the caller.
			try
			{
				if (_process != null)
				{
					_process.Dispose();
					_process = null;
				}
				if (_torvavelIOCommunication != null)
				{
					_torvavelIOCommunication.Dispose();
					_torvavelIOCommunication = null;
				}
				if (_torvavelSetup != null)
				{
					_torvavelSetup.Dispose();
					_torvavelSetup = null;
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "Dispose");
			}
		}

		#endregion

		#region Properties

		///<summary>
		///The first valid schedule number.
		///</summary>
		public int MinScheduleNumber
		{
			get { return _minScheduleNumber; }
		}

		///<summary>
		///The last valid schedule number.
		///</summary>
		public int MaxScheduleNumber
		{
			get { return _maxScheduleNumber; }
		}
	
		#endregion

		#region Public Methods

		///<summary>
		///Open the connection to the IO unit.
		///</summary>
		public IOState Open(string ioUnitName) 
		{
			// Any exception raised while opening is reported as IOUnavailable, so callers only
			// have to check the returned state.
			try
			{
				return _torvavelIOCommunication.Open(ioUnitName);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "ConnectIO");
				return IOState.IOUnavailable;
			}
		}

		///<summary>
		///Load a job.
		///</summary>
		///<returns>True if succesfull</returns>
		public bool LoadJob(int jobNo)
		{
			// Find returns a default tag with address 0 when the constant is absent, so a missing
			// entry in the tag file makes this write go to address 0.
			USTTag refTag = _torvavelSetup.USTTags.Find("HOST_TAG_JOB_COMMAND_JOBNUMBER");
			try 
			{
				// Writes two consecutive registers starting at the job-number tag: the job number
				// first, then the command word.
				return _torvavelIOCommunication.Write((uint)refTag.Address, new uint[] { (uint)jobNo, 0x3279 });
			}
			catch (Exception ex) 
			{
				Debug.WriteLine(ex, this, "LoadJob");
			}
			return false;
		}

		///<summary>
		///Check if there is a job stored for the selected schedule number.
		/// When positiv get the description for the selected schedule number.
		///</summary>
		///<returns>
		///The function returns an instance of the TorvavelJobType enumeration.
		///</returns>
		public TorvavelJobType GetJobType( out string description) 
		{
			// The job-type register is followed by seven registers that hold the description text,
			// so one read of 8 registers returns both.
			USTTag refTag = _torvavelSetup.USTTags.Find("HOST_TAG_JOB_COMMON_PSMODE");
			uint[] registers;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			description = String.Empty;
			try 
			{
				if (_torvavelIOCommunication.Read((uint)refTag.Address, 8, out registers)) {
					// Each register carries two ASCII characters with the low byte first, so the
					// seven registers give a 14 character description.
					for (int i = 1; i < 8; i++) {
						sb.Append(System.Text.Encoding.ASCII.GetChars(new byte[] { (byte)(registers[i] & 0x00FF)}));
						sb.Append(System.Text.Encoding.ASCII.GetChars(new byte[] { (byte)((registers[i] & 0xFF00) >> 8) }));
					}
					description = sb.ToString();
					// The raw register value is cast to the enum without a range check, so an
					// unlisted value passes through as a number.
					return (TorvavelJobType)registers[0];
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "GetJobType");
			}
			// Returned when the read fails or throws, and the caller treats it the same as an
			// unused schedule.
			return TorvavelJobType.Invalid;
		}

		///<summary>
		///TorvavelJobManager.GetAvailableJobs check all schedules for programmed jobs.
		///</summary>
		///<returns>
		///The function returns an instance of the ScheduleInformationList.
		///</returns>
		public ScheduleInformationList GetAvailableJobs() 
		{
			ScheduleInformationList scheduleInformationList = new ScheduleInformationList();
			try 
			{
				// Every schedule from Min to Max is selected one after another, which is a load
				// and a read per slot on the IO bus.
				for (int scheduleNumber = MinScheduleNumber; scheduleNumber <= MaxScheduleNumber; scheduleNumber++)
				{
					// A schedule whose load write fails is skipped without any entry in the list.
					if (LoadJob(scheduleNumber))		// Select
					{
						string jobDescription;
						TorvavelJobType jobType = GetJobType(out jobDescription);
						switch (jobType) 
						{ // check jobtype
							case TorvavelJobType.NotProgrammed: // not programmed
							case TorvavelJobType.Invalid: // not valid schedule number
								continue;
						}
						scheduleInformationList.Add(new ScheduleInformation(scheduleNumber));
					}
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "GetAvailableJobs");
			}
			return scheduleInformationList;
		}

		///<summary>
		///Create the job on the specified schedule number.
		///</summary>
		///<returns>
		/// Returns true if succesfull.
		///</returns>
		public bool CreateJob(int jobNo) 
		{
			try 
			{
				// The target number must be set before the create command is written.
				if (SetJobNumber(jobNo)) 
				{
					// The create command is written only when setting the number succeeded;
					// otherwise the method returns false.
					return CreateAndStoreJob();
				}	
			}
			catch (Exception ex) 
			{
				Debug.WriteLine(ex, this, "CreateJob(..)");
			}
			return false;
		}

		///<summary>
		///Duplicate a job. 
		///</summary>
		///<returns>
		///True if succesfull.
		///</returns>
		public bool DuplicateJob(int jobNo, int toJobNo) 
		{
			try 
			{
				// The source job is loaded first, so the create that follows stores a copy of it
				// under the new number.
				if (LoadJob(jobNo)) 
				{
					return CreateJob(toJobNo);
				}
			}
			catch (Exception ex) 
			{
				Debug.WriteLine(ex, this, "DuplicateJob(..)");
			}
			return false;
		}

		///<summary>
		///Delete the job from the specified schedule number.
		///</summary>
		///<returns>True if succesfull.</returns>
		public bool DeleteJob(int jobNo)
		{
			try
			{
				// load job to main memory.
				if (LoadJob(jobNo)) 
				{
					// Deletes whatever job was loaded just before this call, so the load must
					// succeed first.
					return DeleteJob();
				}
			}
			catch (Exception ex) 
			{
				Debug.WriteLine(ex, this, "DeleteJob(..)");
			}
			return false;
		}
		#endregion

		#region Private Methods

		///<summary>
		///Create job from loaded job.
		///</summary>
		///<returns>
		/// Returns true if succesfull.
		///</returns>
		private bool CreateJob() 
		{
			USTTag refTag = _torvavelSetup.USTTags.Find("HOST_TAG_JOB_COMMAND_CREATEJOB");
			try 
			{
				// Writes one command word to the create-job register.
				return _torvavelIOCommunication.Write((uint)refTag.Address, new uint[] { 0x43BF });
			}
			catch (Exception ex) 
			{
				Debug.WriteLine(ex, this, "CreateJob()");
			}
			return false;
		}

		///<summary>
		///Set the job number for the job to create.
		///</summary>
		///<returns>
		/// Returns true if succesfull.
		///</returns>
		private bool SetJobNumber(int jobNo) 
		{
			USTTag refTag = _torvavelSetup.USTTags.Find("HOST_TAG_JOB_COMMAND_JOBNUMBER");
			try 
			{
				return _torvavelIOCommunication.Write((uint)refTag.Address, new uint[] { (uint)jobNo });
			}
			catch (Exception ex) 
			{
				Debug.WriteLine(ex, this, "SetJobNumber(..)");
			}
			return false;
		}

		///<summary>
		///Create and store the loaded job.
		///</summary>
		///<returns>
		///Returns true if succesfull.
		///</returns>
		private bool CreateAndStoreJob() 
		{
			USTTag refTag = _torvavelSetup.USTTags.Find("HOST_TAG_JOB_COMMAND_CREATEJOB");
			try 
			{
				// Writes two command words in a single call to consecutive registers starting at
				// the create-job tag.
				return _torvavelIOCommunication.Write((uint)refTag.Address, new uint[] { 0x43BF , 0xFA48 });
			}
			catch (Exception ex) 
			{
				Debug.WriteLine(ex, this, "CreateAndStoreJob()");
			}
			return false;
		}

		///<summary>
		///Delete job from memory.
		///</summary>
		///<returns>
		///Returns true if succesfull.</returns>
		private bool DeleteJob() 
		{
			USTTag refTag = _torvavelSetup.USTTags.Find("HOST_TAG_JOB_COMMAND_DELETEJOB");
			try 
			{
				// Writes one command word to the delete-job register.
				return _torvavelIOCommunication.Write((uint)refTag.Address, new uint[] { 0x8FB1 });
			}
			catch (Exception ex) 
			{
				Debug.WriteLine(ex, this, "DeleteJob()");
			}
			return false;
		}

		#endregion

		#region Private Members
		private Process						_process;
		private TorvavelIOCommunication		_torvavelIOCommunication;
		private TorvavelSetup				_torvavelSetup;
		/// <summary>
		/// Left at 0, so schedules 0 to 99 are scanned, which is 100 slots.
		/// </summary>
		private int							_minScheduleNumber;
		private int							_maxScheduleNumber = 99;
		#endregion
	}

}
