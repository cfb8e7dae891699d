/*
 * Holds a device description and an error container for the concrete protocol classes, and runs
 * two optional periodic timers configured from the description's resource settings. EnableTimers
 * arms a power-up timer, which calls PowerUp when the instance implements IPowerable, and an idle
 * timer, which counts idle ticks and records an Idle error once the count passes the allowed
 * periods. EnableTimers also starts a fresh time provider. DisableTimers stops both timers,
 * detaches their handlers and stops that provider. The constructor and the Description setter both
 * route through the virtual SetDescription.
 */
using System;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    //Операции
    abstract class Protocol_Base
    {   
        private DeviceDescription _description;
        public DeviceDescription Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Assignment goes through the virtual method so that an override sees every change
                // of description, not just the one made in the constructor.
                SetDescription(value);
            }

        }
        public HALErrorContainer HALError = new HALErrorContainer();

        public Protocol_Base(DeviceDescription Description)
        {            
            // This virtual call runs from the base constructor, so a derived override executes
            // before the derived constructor body has run.
            SetDescription(Description);
        }

        public virtual void SetDescription(DeviceDescription Description)
        {
            _description = Description;
        }

        /// <summary>
        /// This is null until EnableTimers first runs, and each call replaces it with a new
        /// instance.
        /// </summary>
        public IndiferentTimeProvider TimeProvider { get; private set; }
        private System.Timers.Timer InternalPowerUpTimer = new System.Timers.Timer();
        private System.Timers.Timer InternalIdleTimer = new System.Timers.Timer();  
        internal void EnableTimers()
        {
            InternalPowerUpTimer.Enabled = false;
            // A zero or negative interval leaves the timer disabled; System.Timers.Timer rejects
            // an Interval that is not positive, and this guard avoids that. The interval is in
            // milliseconds.
            if (Description.Resource.PowerUpInterval > 0)
            {
                //ресурс на запуск
                InternalPowerUpTimer.Interval = Description.Resource.PowerUpInterval;
                InternalPowerUpTimer.Elapsed += new System.Timers.ElapsedEventHandler(PowerUpTimerEvent);
                if (Description.Resource.PowerUpInterval > 0)
                   InternalPowerUpTimer.Start();
            }
          

            InternalIdleTimer.Enabled = false;
            if (Description.Resource.IdleInterval > 0)
            {
                InternalIdleTimer.Interval = Description.Resource.IdleInterval;
                InternalIdleTimer.Elapsed += new System.Timers.ElapsedEventHandler(IdleTimerEvent);
                if (Description.Resource.IdleInterval > 0)
                    InternalIdleTimer.Start();
            }
          

            TimeProvider = new IndiferentTimeProvider();
            TimeProvider.Start(DateTime.Now);
        }

        internal void DisableTimers()
        {
            this.InternalPowerUpTimer.Enabled = false;
            this.InternalPowerUpTimer.Elapsed -= new System.Timers.ElapsedEventHandler(PowerUpTimerEvent);

            this.InternalIdleTimer.Enabled = false;
            this.InternalIdleTimer.Elapsed -= new System.Timers.ElapsedEventHandler(IdleTimerEvent);

            // The null check covers DisableTimers being called before EnableTimers has ever run.
            if (this.TimeProvider != null)
            {
                TimeProvider.Stop();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread and repeats every interval by
        /// default, so PowerUp can run concurrently with other calls.
        /// </summary>
        private void PowerUpTimerEvent(object Obj, EventArgs Args)
        {
            if (this is IPowerable)
            {
                (this as IPowerable).PowerUp();
            }
        }

        private void IdleTimerEvent(object Obj, EventArgs Args)
        {
            // The check happens before the increment. With IdlePeriods 3, ticks at levels 0
            // through 3 pass, and the tick that finds IdleLevel 4 assigns the Idle error. With
            // IdlePeriods 0 no error is ever raised, and nothing here resets the level.
            if ((Description.Resource.IdlePeriods > 0) &&
                (Description.Resource.IdleLevel > Description.Resource.IdlePeriods))
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Idle);
            }
            Description.Resource.IdleLevel++;
        }

        protected AuxiliaryConnectionState AuxState = AuxiliaryConnectionState.Disconnected;
        /// <summary>
        /// The base implementation reports every auxiliary hardware class as connected.
        /// </summary>
        public virtual bool AuxDeviceConnected(HardwareClassID auxHardwareClass)
        {
            return true;
        }

    }
}
