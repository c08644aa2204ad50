using System;
using System.Windows.Forms;
using ABB.Robotics.AW.Diagnostics;
using ABB.Robotics.AW.PowerSources.Controls;
using ABB.Robotics.Processes.Arc;
using ABB.Robotics.Taf.Base;
using ABB.Robotics.Tps.Resources;

namespace ABB.Robotics.AW.PowerSources.Torvavel
{
	///<summary>
	///The Torvavel view class.
	///</summary>
	public class IntegratedPSViewTorvavel : IntegratedPSTorvavelBaseDialog, IIntegratedPSView, ITacActivation
	{
		///<summary>
		///Constructor.
		///</summary>
		public IntegratedPSViewTorvavel()
		{
			_torvavelIOCommunication = new TorvavelIOCommunication();
		}

		///<summary>
		///Check compatibility for currently selected data file and welder.
		///</summary>
        public IOState IsCompatible(WeldSystemDefinition weldSystem)
		{
			// Compatibility means only that the weld system's IO unit opens; no job data is
			// checked.
			return (_torvavelIOCommunication.Open(weldSystem.IoUnitName));
		}

		///<summary>
		///Create tuning plugin for manual jobdata tuning.
		///</summary>
		public ITune CreateTuningPlugin()
		{
			// Returning null means this power source offers no manual tuning.
			return null; 
		}

		///<summary>
		///Activate the view.
		///</summary>
		public override void Activate()
		{
			base.Activate();
			// _executionHelper is created only in LazyInitialize, so activating before the view
			// gets a parent would dereference null.
			_executionHelper.Activate();
		}

		///<summary>
		///Deactivate the view.
		///</summary>
		public override void Deactivate()
		{
			base.Deactivate();
			_executionHelper.Deactivate();
		}


		///<summary>
		///Lazy Initialize.
		///</summary>
		private void LazyInitialize()
		{
			try
			{
				// The dialog and helper are created once, the first time the view receives a
				// parent.
				if (_initialized)
				{
					return;
				}

				_jobManagerDialog = new JobManagerDialog();

				_executionHelper = new ExecutionHelper();

				_initialized = true;
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "LazyInitialize");
			}
		}

		///<summary>
		///Dispose.
		///</summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// The IsDisposed guard keeps a repeated Dispose from releasing the members again.
				if (!IsDisposed)
				{
					if (_executionHelper != null)
					{
						_executionHelper.Dispose();
						_executionHelper = null;
					}
					if (_jobManagerDialog != null)
					{
						_jobManagerDialog.Dispose();
						_jobManagerDialog = null;
					}
					base.Dispose(disposing);
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "Dispose");
			}
		}

		///<summary>
		///On OnParentChanged (!!VisualForms!!).
		///</summary>
		protected override void OnParentChanged(EventArgs ee)
		{
			try
			{
				if (Parent != null)
				{
					LazyInitialize();

					// The job manager dialog is shown each time the view is attached to a new
					// parent.
					_jobManagerDialog.ShowMe(this);
				}
				base.OnParentChanged(ee);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex, this, "OnParentChanged");
			}
		}

		#region Private Members
		private bool								_initialized;	// lazy init

		private ExecutionHelper						_executionHelper;

		private TorvavelIOCommunication				_torvavelIOCommunication;
		private JobManagerDialog					_jobManagerDialog;
		#endregion
	}
}
