using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using NationalInstruments.Internal.MAX.ObjectModel;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.MAX.Interop
{
    /// <summary>
    /// Extends wpf/native exposer for UIItem to give wrapper for most commonly used remote device helper and item methods
    /// </summary>
    /// <remarks>
    /// Construct a UIItem given the uixml versioned target item and the view ID this
    /// corresponds to (this is not available from the Initialize method).
    /// </remarks>
    public class UIItem : Disposable
    {
        private readonly IntPtr _unknownItem;
        private readonly ImxRemoteDeviceHelper2 _remoteDeviceHelper;
        private readonly ImxWpfItem _wpfItem;
        private readonly IUixmlItem _uixmlItem;
        private readonly Guid _viewId;
        
        /// <summary>
        /// Initializes a new instance of the UIItem class. 
        /// </summary>
        /// <param name="item">The uixml versioned target item that the UI Item represents.</param>
        /// <param name="viewId">The view id for UIXMLItem which holds the uixml versioned item.</param>
        public UIItem(object item, Guid viewId)
        {
            // The raw IUnknown pointer is kept so background threads can build their own wrapper
            // instead of using the UI thread's wrappers.
            _unknownItem = Marshal.GetIUnknownForObject(item);
            _wpfItem = (ImxWpfItem)item;
            // All three casts target the same object; construction throws InvalidCastException if
            // the item does not implement every interface.
            _remoteDeviceHelper = (ImxRemoteDeviceHelper2)item;
            _uixmlItem = (IUixmlItem)item;
            _viewId = viewId;
        }

       
        /// <summary>
        /// Release managed resources.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // One release covers the shared wrapper behind all three interface fields, since they
            // are casts of the same object. The raw pointer holds its own reference.
            Marshal.ReleaseComObject(_wpfItem);
            Marshal.Release(_unknownItem);
        }

        /// <summary>
        /// This method fills out the permissions by reference for the current item.
        /// </summary>
        /// <param name="canRead">This must be marked with the out keyword. Default value must be false. Set to true if actor has read-only permission.</param>
        /// <param name="canWrite">This must be marked with the out keyword. Default value must be false. Set to true if actor has read/write permission.</param>
        /// <returns>When false, canRead and canWrite should be ignored. Permissions were not retrieved due to error or system didn't support call to ImxRemoteDeviceHelper2.GetAuthenticatorPermissions.</returns>
        public bool TryGetPermissions(out bool canRead, out bool canWrite)
        {
            canRead = false;
            canWrite = false;
            try
            {
                string permissions;
                _remoteDeviceHelper.GetAuthenticatorPermissions(out permissions);

                // Permissions are matched by substring, and a null permissions string throws
                // inside the try and makes the method return false.
                canRead = permissions.Contains("GetSystemConfiguration");
                canWrite = permissions.Contains("SetSystemConfiguration");

                return true;
            }
            catch (NotImplementedException)
            {
                // don't assert for this case, callers should handle when there are no methods
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure calling GetAuthenticatorPermissions.");
            }

            return false;
        }

        /// <summary>
        /// A convenient wrapper for ImxRemoteDeviceHelper.GetUixmlStatus
        /// </summary>
        /// <returns>status</returns>
        public bool IsTargetConnected()
        {
            var nStatus = 0;
            try
            {
                string bstrDescription;
                _remoteDeviceHelper.GetUixmlStatus(out nStatus, out bstrDescription);
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure calling GetUixmlStatus.");
            }
            // Any failure leaves nStatus at 0 and reports the target as not connected; only a
            // positive status counts as connected.
            return nStatus > 0;
        }

        /// <summary>
        /// A convenient wrapper for ImxRemoteDeviceHelper2.GetLastWorkingTargetHost
        /// </summary>
        /// <returns>string host</returns>
        public string GetLastWorkingTargetHost()
        {
            // On failure the empty string is returned, so callers cannot tell a failed call from
            // an empty host.
            string host = string.Empty;
            try
            {
                _remoteDeviceHelper.GetLastWorkingTargetHost(out host);
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure in GetLastWorkingTargetHost.");
            }
            return host;
        }

        /// <summary>
        /// A convenient wrapper for ImxRemoteDeviceHelper2.BeginRestart
        /// </summary>
        public void BeginRestart(bool showUI)
        {
            try
            {
                _remoteDeviceHelper.BeginRestart(showUI, string.Empty, null);
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure in BeginRestart.");
            }
        }

        /// <summary>
        /// Gets the current system web server status
        /// </summary>
        /// <returns>The system web server status, an SystemWebServerStatus value, Unknown if not applicable.</returns>
        public SystemWebServerStatus GetSystemWebServerStatus()
        {
            var status = SystemWebServerStatus.Unknown;

            try
            {
                status = _wpfItem.GetSystemWebServerStatus();
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure getting system web server status.");
            }

            return status;
        }

        /// <summary>
        /// Populates or refreshes the given propertybag with the values specified on a background thread.
        /// Invoke the given callback on the ui thread after a completion.
        /// </summary>
        /// <param name="tags">The tags to be populated or refreshed</param>
        /// <param name="bag">The propertybag in which to gather populated/refreshed sections in</param>
        /// <param name="completionCallback">A callback with one parameter which is true if the sections were populated/refreshed successfully and false if not</param>
        public void PopulateOrRefreshPropertiesOnBackground(PropertyBag bag, AttributeTag[] tags, Action<bool> completionCallback)
        {
            // A delay of 0 makes Thread.Sleep only yield the time slice, so the work proceeds at
            // once.
            PopulateOrRefreshPropertiesOnBackground(bag, 0, tags, completionCallback);
        }

        /// <summary>
        /// Populates or refreshes the given propertybag with the values specified on a background thread, optionally with a delay.
        /// Invoke the given callback on the ui thread after a completion.
        /// </summary>
        /// <param name="tags">The tags to be populated or refreshed</param>
        /// <param name="bag">The propertybag in which to gather populated/refreshed sections in</param>
        /// <param name="delayMilliseconds">Number of milliseconds to wait before processing the call in the background</param>
        /// <param name="completionCallback">A callback with one parameter which is true if the sections were populated/refreshed successfully and false if not</param>
        public void PopulateOrRefreshPropertiesOnBackground(PropertyBag bag, int delayMilliseconds, AttributeTag[] tags, Action<bool> completionCallback)
        {
            // Capture the calling thread's dispatcher to report completion on it.
            Dispatcher ui = Dispatcher.CurrentDispatcher;

            // The work runs on a pool thread so the native populate call does not block the UI;
            // completion is marshalled back through the captured dispatcher.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // sleep for the delay time, if any specified
                Thread.Sleep(delayMilliseconds);

                // Obtain an object for the native pointer on this background thread.
                object concreteThis = Marshal.GetUniqueObjectForIUnknown(_unknownItem);
                try
                {
                    var nativeWpfItem = (ImxWpfItem)concreteThis;
                    var success = PopulateOrRefreshProperties(nativeWpfItem, bag, tags);   
                    // Posted asynchronously, so the callback runs after this work item ends and
                    // after the wrapper is released. If the populate throws past its own handler,
                    // the callback is never posted.
                    ui.BeginInvoke(completionCallback, success);
                }
                finally 
                {  
                    Marshal.ReleaseComObject(concreteThis);
                }
            });
        }

        /// <summary>
        /// A convenient wrapper for ImxWpfItem.PopulateOrRefreshProperties
        /// </summary>
        private bool PopulateOrRefreshProperties(ImxWpfItem wpfItem, PropertyBag bag, AttributeTag[] tags)
        {
            // The item URI must already be in the bag; a missing value becomes null and is passed
            // through to the native call.
            var urlString = (string)bag.GetProperty(AttributeTag.ItemURI);
            var tagsIntArray = tags.Select(t => (int)t).ToArray();

            try
            {
                IntPtr bagPtr = wpfItem.PopulateOrRefreshProperties(urlString, tagsIntArray.Length, tagsIntArray);
                // A zero pointer means nothing was returned, and the method reports failure
                // without touching the bag.
                if (bagPtr != IntPtr.Zero)
                {
                    bag.CopyFromNativeBag(bagPtr, false);
                    return true;
                }
            }
            catch (Exception e)
            {
                AssertException(e, "Failure calling PopulateOrRefreshProperties.");
            }
            return false;
        }

        /// <summary>
        /// A convenient wrapper for ImxWpfItem.IsRefreshInProgress
        /// </summary>
        /// <returns>bool a true or false if refreshing</returns>
        public bool IsRefreshInProgress()
        {
            try
            {
                return _wpfItem.IsRefreshInProgress();
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure calling IsRefreshInProgress.");
                return false;
            }
        }

        /// <summary>
        /// A convenient wrapper for SetViewIsDirty passing in the stored view id
        /// </summary>
        public void SetViewIsDirty(bool isDirty)
        {
            try
            {
                _uixmlItem.SetViewIsDirty(isDirty, _viewId);
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure in SetViewIsDirty.");
            }
        }

        /// <summary>
        /// A convenient wrapper for SetViewIsValid passing in the stored view id
        /// </summary>
        public void SetViewIsValid(bool isValid)
        {
            try
            {
                _uixmlItem.SetViewIsValid(isValid, _viewId);
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure in SetViewIsValid.");
            }
        }

        /// <summary>
        /// A convenient wrapper for item.GetItemPropertyBag
        /// </summary>
        public PropertyBag GetItemPropertyBag()
        {
            PropertyBag bag = new PropertyBag();
            try
            {
                IntPtr bagPtr = _uixmlItem.GetItemPropertyBag();
                // force is true here so the full item bag overwrites whatever the new empty bag
                // holds; on failure an empty bag is returned rather than null.
                bag.CopyFromNativeBag(bagPtr, force: true);
            }
            catch (Exception e)
            {
                AssertException(e, "Failure in GetItemPropertyBag");
            }

            return bag;
        }

        /// <summary>
        /// A convenient wrapper on item.GetBagForSave to apply a changes made to a propertybag to the item
        /// </summary>
        public void ApplySystemPropertyChanges(PropertyBag propertyBag)
        {
            try
            {
                // Changes go into the bag the item supplies for saving; they are not persisted
                // until a save is triggered.
                IntPtr bagPtr = _uixmlItem.GetBagForSave();
                propertyBag.CopyToNativeBag(bagPtr);
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure in ApplySystemPropertyChanges");
            }
        }

        /// <summary>
        /// A convenient wrapper for ImxWpfItem.UpdateContextHelp
        /// </summary>
        public void UpdateContextHelp(string relativeHelpPath)
        {
            try
            {
                _wpfItem.UpdateContextHelp(relativeHelpPath);
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure in UpdateHoverContextHelp.");
            }
        }

        /// <summary>
        /// A convenient wrapper for ImxWpfItem.TriggerSave
        /// </summary>
        public void TriggerSave()
        {
            try
            {
                _wpfItem.TriggerSave();
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure in TriggerSave.");
            }
        }

        /// <summary>
        /// A convenient wrapper for ImxWpfItem.TriggerRefresh
        /// </summary>
        public void TriggerRefresh()
        {
            try
            {
                _wpfItem.TriggerRefresh();
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure in TriggerRefresh.");
            }
        }

        /// <summary>
        /// A convenient wrapper for ImxWpfItem.IsDirtyRebootPending
        /// </summary>
        /// <returns>bool a true or false if rebooting</returns>
        public bool IsDirtyRebootPending()
        {
            try
            {
                return _wpfItem.IsDirtyRebootPending();
            }
            catch (Exception ex)
            {
                AssertException(ex, "Failure calling IsDirtyRebootPending.");
                return false;
            }
        }

        /// <summary>
        /// Centralized handling of failures in the wrapped calls.
        /// Builds the failure message from the details and the exception.
        /// </summary>
        protected void AssertException(Exception e, string details)
        {
            // The message is built but nothing is done with it, so every wrapped failure is
            // silently swallowed by the callers above.
            string assertMsg = details + Environment.NewLine + e.ToString();
        }

        /// <summary>
        /// A convenient wrapper for the legacy locking system
        /// </summary>
        public bool SupportsLegacyLocking()
        {
            var propertyBag = GetItemPropertyBag();
            // The default is an empty string, so a failed or missing architecture read yields
            // false.
            SysProperty prop = propertyBag.GetPropertyOrDefault(AttributeTag.OperatingSystemArch, string.Empty);
            return ((prop == "PharLap") || (prop == "VxWorks-PPC603"));
        }
    }
}
