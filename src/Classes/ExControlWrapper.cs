/*
 * Extends the base wrapper so a control's value is kept in the program settings under the
 * control's unique id. Each wrapper subscribes to three static events when it is built and
 * unsubscribes when its control is disposed, so one Fire...Event call reaches every live wrapped
 * control. Each handler then asks its control to load, save or reset itself, but only if that
 * control has saving or resetting turned on. A control can instead load once, the first time it
 * becomes visible. While the settings are not loaded, reads return the default and writes are
 * dropped.
 */
using System;
using System.Windows.Forms;

using IxlaNex.Controls;

namespace MusicManager.Classes
{
    /// <summary>
    /// Adds to BaseControlWrapper the settings of an IExControl: its value is loaded, saved and reset
    /// (under pUniqueID in the settings DB) when the main window fires the matching event.
    /// </summary>
    internal class ExControlWrapper : BaseControlWrapper
    {
        #region Events

        internal delegate void OnLoadSettingsEventHandler();
        internal delegate void OnSaveSettingsEventHandler();
        internal delegate void OnResetSettingsEventHandler();

        /// <summary>
        /// Static and shared by all wrappers, so the invocation lists hold one handler per live
        /// wrapped control.
        /// </summary>
        internal static event OnLoadSettingsEventHandler OnLoadSettings;
        internal static event OnSaveSettingsEventHandler OnSaveSettings;
        internal static event OnResetSettingsEventHandler OnResetSettings;

        #endregion

        #region Fields

        /// <summary>
        /// Set when the first load on becoming visible runs and never cleared, so that load happens
        /// at most once per wrapper.
        /// </summary>
        private bool LoadedOnVisibilityChange = false;

        #endregion

        #region Constructor

        internal ExControlWrapper(Control ctrl)
            : base(ctrl)
        {
            try
            {
                // An empty string means no default; GetSettings turns it into null.
                pDefaultValue = string.Empty;

                OnLoadSettings += new OnLoadSettingsEventHandler(Wrapper_OnLoadSettings);
                OnSaveSettings += new OnSaveSettingsEventHandler(Wrapper_OnSaveSettings);
                OnResetSettings += new OnResetSettingsEventHandler(Wrapper_OnResetSettings);

                // Disposed removes this wrapper from the static events. Without that, the events
                // would keep the wrapper and its control alive and keep calling into a disposed
                // control.
                Ctrl.Disposed += new EventHandler(Ctrl_Disposed);
                Ctrl.VisibleChanged += new EventHandler(Ctrl_VisibleChanged);
            }
            catch (Exception Ex)
            {
                Logger.LogException("0a5f00a9-c099-4691-8162-a883c7198eb4", Ex);
            }
        }

        #endregion

        #region Properties

        internal object pDefaultValue { get; set; }

        internal bool pSaveSettings { get; set; }

        internal bool pCanResetSettings { get; set; }

        /// <summary>
        /// Load the value when the control is first shown (for values that need the control's size).
        /// </summary>
        internal bool pLoadSettingsOnVisibilityChange { get; set; }

        #endregion

        #region Static methods

        internal static void FireLoadSettingsEvent()
        {
            Fire(OnLoadSettings);
        }

        internal static void FireSaveSettingsEvent()
        {
            Fire(OnSaveSettings);
        }

        internal static void FireResetSettingsEvent()
        {
            Fire(OnResetSettings);
        }

        private static void Fire(Delegate handlers)
        {
            try
            {
                if (handlers != null)
                {
                    // Invokes the whole list in order. Each handler catches its own errors in
                    // CallControl, so one failing control does not stop the others.
                    handlers.DynamicInvoke();
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException("4153c626-4d52-4390-b896-6f6b8342ab81", Ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The saved value, else pDefaultValue (null when the default value is empty).
        /// </summary>
        internal object GetSettings()
        {
            object defaultValue = pDefaultValue;

            // For example, the "" set in the constructor reaches GetValue as null. A non-empty or
            // non-string default is passed on as it is.
            if (defaultValue is string && ((string)defaultValue).Length == 0)
            {
                defaultValue = null;
            }

            return GetSettings(defaultValue);
        }

        internal object GetSettings(object defaultValue)
        {
            try
            {
                // Before the settings are loaded, the default is returned without reading the
                // store.
                if (!MusicManager.Settings.pLoaded)
                {
                    return defaultValue;
                }

                return MusicManager.Settings.GetValue(pUniqueID, defaultValue);
            }
            catch (Exception Ex)
            {
                Logger.LogException("8cf7ff47-7222-4c10-99d0-292fccef2aa3", Ex);
            }

            return defaultValue;
        }

        internal void SaveSettings()
        {
            try
            {
                if (Ctrl is IExControl)
                {
                    // Saves the control's current pValue. A control that is not an IExControl
                    // saves nothing.
                    SaveSettings(((IExControl)Ctrl).pValue);
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException("1dfed23e-db6c-4a82-8ebf-7120eb1b3a07", Ex);
            }
        }

        internal void SaveSettings(object value)
        {
            try
            {
                // Writes made before the settings are loaded are dropped, not queued.
                if (!MusicManager.Settings.pLoaded)
                {
                    return;
                }

                MusicManager.Settings.SetValue(pUniqueID, value);
            }
            catch (Exception Ex)
            {
                Logger.LogException("d33eb973-7e78-4734-b140-6524c4c2559e", Ex);
            }
        }

        /// <summary>
        /// Sets the control back to its default value.
        /// </summary>
        internal void ResetSettings()
        {
            try
            {
                // Unlike GetSettings, this sets the raw pDefaultValue, so an empty-string default
                // gives the control "" rather than null.
                if (!pCanResetSettings || !(Ctrl is IExControl))
                {
                    return;
                }

                ((IExControl)Ctrl).pValue = pDefaultValue;
            }
            catch (Exception Ex)
            {
                Logger.LogException("1ac9c273-6189-41b7-bde7-fce6872333e5", Ex);
            }
        }

        internal override Control Clone(Control ctrlTo)
        {
            ctrlTo = base.Clone(ctrlTo);

            if (ctrlTo is IExControl)
            {
                ((IExControl)ctrlTo).pDefaultValue = pDefaultValue;
                ((IExControl)ctrlTo).pSaveSettings = pSaveSettings;
                ((IExControl)ctrlTo).pCanResetSettings = pCanResetSettings;
            }

            return ctrlTo;
        }

        private void Wrapper_OnLoadSettings()
        {
            // Loading also depends on pSaveSettings: a control whose value is not saved is not
            // loaded either.
            CallControl(pSaveSettings, delegate(IExControl control) { control.LoadSettings(); });
        }

        private void Wrapper_OnSaveSettings()
        {
            CallControl(pSaveSettings, delegate(IExControl control) { control.SaveSettings(); });
        }

        private void Wrapper_OnResetSettings()
        {
            CallControl(pCanResetSettings, delegate(IExControl control) { control.ResetSettings(); });
        }

        /// <summary>
        /// Calls the wrapped control when it is an IExControl and the call is enabled for it.
        /// </summary>
        private void CallControl(bool enabled, Action<IExControl> call)
        {
            try
            {
                if (enabled && Ctrl is IExControl)
                {
                    call((IExControl)Ctrl);
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException("66ad99f1-1a00-44d1-8ec2-fd8a0d7ba7e5", Ex);
            }
        }

        private void Ctrl_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                // Loads only when loading on visibility is on, it has not run yet, the control has
                // just become visible, and saving is enabled.
                if (!pLoadSettingsOnVisibilityChange || LoadedOnVisibilityChange || !Ctrl.Visible || !pSaveSettings)
                {
                    return;
                }

                // Set before LoadSettings, so a VisibleChanged raised during loading does not load
                // again.
                LoadedOnVisibilityChange = true;
                ((IExControl)Ctrl).LoadSettings();
            }
            catch (Exception Ex)
            {
                Logger.LogException("b37e7958-b6ee-4af2-ab22-a426b593eb95", Ex);
            }
        }

        private void Ctrl_Disposed(object sender, EventArgs e)
        {
            // A new delegate with the same target and method removes the one added in the
            // constructor, because delegate equality compares both.
            OnLoadSettings -= new OnLoadSettingsEventHandler(Wrapper_OnLoadSettings);
            OnSaveSettings -= new OnSaveSettingsEventHandler(Wrapper_OnSaveSettings);
            OnResetSettings -= new OnResetSettingsEventHandler(Wrapper_OnResetSettings);
        }

        #endregion
    }
}
