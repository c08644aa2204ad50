/*
 * Extends IntegratedPowerSourceBaseDialog with a single TpsResourceManager that is created in the
 * constructor and exposed to subclasses through a read-only property.
 */
using ABB.Robotics.AW.PowerSources.Controls;
using ABB.Robotics.Tps.Resources;

namespace ABB.Robotics.AW.PowerSources.Torvavel
{
    ///<summary>
    /// The IntegratedPSTorvavelBaseDialog class.
    ///</summary>
    public class IntegratedPSTorvavelBaseDialog : IntegratedPowerSourceBaseDialog
    {
        ///<summary>
        /// Constructor.
        ///</summary>
        public IntegratedPSTorvavelBaseDialog()
        {
            // Created once per dialog, so every read of ResourceManager returns this same
            // instance.
            this._tpsResMan = new TpsResourceManager();
        }

		///<summary>
		///Get the resourcemanager.
		///</summary>
        protected TpsResourceManager ResourceManager
        {
            get { return this._tpsResMan; }
        }
        private TpsResourceManager _tpsResMan;
    }
}
