namespace RalsaLio
{
    /// <summary> Specifies the level of power the system will use.  Options
    /// defined by system. N.B.: The system may shed devices to turn off based
    /// on CEDEVICE_POWER_STATE - which is not the same as this enum, nor 1:1 with it.
    /// </summary>
    /// <seealso href="http://msdn2.microsoft.com/en-us/library/ms883503.aspx">System Power States and the Device Driver Power Model (Windows CE 5.0)</seealso>
    public enum VideoPowerState : uint {
        /// <summary> VideoPowerOn: The system is fully active. All operating
        /// parameters, services, and devices are available; however, this
        /// state can use the greatest amount of power. This setting is used as
        /// a general rule for programs that can avoid automatically entering
        /// standby or suspend power operating modes that would be detrimental
        /// to a given user, but the developer wants to save power.
        /// </summary>
        VideoPowerOn = 0x1,
        
        /// <summary> VideoPowerStandBy: The display is turned off, a minimal
        /// amount of power is used, and the user should still be able to
        /// resume working faster than if the system had been turned off. All
        /// device contexts are maintained. You should avoid using this setting
        /// and VideoPowerSuspend when running a mission-critical application. 
        /// </summary>
        VideoPowerStandBy = 0x2,
        
        /// <summary> VideoPowerSuspend: The system is turned off and uses less
        /// power than VideoPowerStandBy. The user can resume work more quickly
        /// than if the system were completely off. 
        /// N.B.: This is very approximately
        /// equivalent to pressing the power key on an idle HPC and turning the
        /// screen off and not receiving event notifications. However on CE5/6
        /// it does not allow locked screen. To get that behaviour use
        /// APP_STATE_SUSPENDED_LOCKED instead.
        /// </summary>
        VideoPowerSuspend = 0x3,
        
        /// <summary> VideoPowerOff: The system is off. Use this setting when
        /// you want to conserve power and the user has no need for the system. 
        /// </summary>
        VideoPowerOff = 0x4
    }
}
