using System;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;

namespace NationalInstruments.Web.ServerConfiguration.ViewModels
{
    /// <summary>
    /// A view model of settings that a commit stores; changing one raises <see cref="SettingChanged"/>.
    /// </summary>
    public abstract class SettingsViewModelBase : ObservableObject
    {
        /// <summary>Occurs when a stored setting changes.</summary>
        public event EventHandler SettingChanged;

        /// <summary>Sets a stored setting, raising PropertyChanged and SettingChanged when it changes.</summary>
        protected bool SetSetting<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!Set(ref field, value, propertyName))
            {
                return false;
            }
            OnSettingChanged();
            return true;
        }

        protected void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>How cross-origin requests are allowed.</summary>
    public enum CorsMode
    {
        Disabled,
        Enabled,
        Global,
        Local
    }

    /// <summary>The main summary of a configuration.</summary>
    public sealed class MainConfigurationSummary
    {
        public MainConfigurationSummary(string serverUri)
        {
            ServerUri = serverUri;
        }

        /// <summary>Gets the address clients use: scheme, preferred host and port.</summary>
        public string ServerUri { get; }
    }
}
