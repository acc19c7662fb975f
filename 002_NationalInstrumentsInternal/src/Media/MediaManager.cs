/*
 * Picks an image id string for a device from the attributes in its PropertyBag, and turns a GDI
 * bitmap into a WPF BitmapSource. GetDeviceImageId reads the bus types, sync flag, slot number and
 * device class first, then walks an ordered if/else chain where the first test that matches wins.
 * The private BagHasService extension scans the bag's numbered service-type attributes for one
 * service. GetBitmapSourceFromBitmap gets a GDI handle from the bitmap, builds the source from it
 * and releases the handle through the gdi32 DeleteObject import.
 */
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using NationalInstruments.Internal.SystemApi;

namespace NationalInstruments.Internal.Media
{
    /// <summary>Provides information about various media types.</summary>
    public static class MediaManager
    {
        /// <summary>Returns the appropriate image id for a device.</summary>
        /// <param name="bag">The bag that contains the device info.</param>
        /// <returns>The image id to use for the specified device.</returns>
        public static string GetDeviceImageId(PropertyBag bag)
        {
            // The defaults are written as 0U, so the cast to uint matches the default's type when
            // the attribute is absent; a missing bus type becomes AttrBusType value 0.
            AttrBusType connectsToBus = (AttrBusType)((uint)bag.GetPropertyOrDefault(AttributeTag.ConnectsToBusType, 0U));
            AttrBusType providesBus = (AttrBusType)((uint)bag.GetPropertyOrDefault(AttributeTag.ProvidesBusType, 0U));
            // ContainsProperty is checked before the indexer is read, so a bag without the
            // attribute gives false; only a value of exactly 1 marks a sync module.
            bool isSyncModule =
                bag.ContainsProperty(AttributeTag.ProvidesSyncType) &&
                (uint)bag[AttributeTag.ProvidesSyncType] == 1U;
            // -1 stands for no slot; the PxiDac branch below counts only slot numbers above 0.
            int slotNumber = (int)bag.GetPropertyOrDefault(AttributeTag.SlotNumber, -1);
            // The empty default keeps the VirtualBench comparisons below working when the class
            // attribute is absent.
            string deviceClass = (string)bag.GetPropertyOrDefault(AttributeTag.SystemDeviceClass, string.Empty);

            string imageId;
            // Order matters here: a bag with the system-information service is classed by its
            // connected bus before any provided-bus test, so a cRIO device with that service gets
            // cRIOController rather than cRIOBackplane or cSeries.
            if (bag.BagHasService(ServiceType.SystemInformation))
            {
                if (connectsToBus == AttrBusType.cRIO)
                {
                    imageId = "cRIOController";
                }
                else if (connectsToBus == AttrBusType.PxiDac)
                {
                    imageId = "PXIController";
                }
                else if (deviceClass == "VirtualBench")
                {
                    imageId = "VirtualBench";
                }
                else
                {
                    imageId = "System";
                }
            }
            else if (bag.BagHasService(ServiceType.FpgaTarget))
            {
                imageId = "FPGA";
            }
            else if (providesBus == AttrBusType.cDAQ)
            {
                // A cDAQ provider with exactly one slot is a single-module device: 1 slot on the
                // Network bus gives cDAQ9191, 1 slot on any other bus gives cDAQSingle, and 0 (or
                // absent) or 4 slots give cDAQChassis.
                if ((int)bag.GetPropertyOrDefault(AttributeTag.ProvidesNumSlots, 0) == 1)
                {
                    imageId = connectsToBus == AttrBusType.Network ? "cDAQ9191" : "cDAQSingle";
                }
                else
                {
                    imageId = "cDAQChassis";
                }
            }
            else if (providesBus == AttrBusType.SCExpress && (bool)bag.GetPropertyOrDefault(AttributeTag.ItemIsChassis, false))
            {
                // SCExpress providers count as a chassis only when ItemIsChassis is true;
                // otherwise they fall through to the later tests.
                imageId = "SwitchBlockChassis";
            }
            else if (providesBus == AttrBusType.cRIO)
            {
                imageId = "cRIOBackplane";
            }
            else if (providesBus == AttrBusType.PxiDac && (bool)bag.GetPropertyOrDefault(AttributeTag.ItemIsChassis, false))
            {
                // As with SCExpress, a PxiDac provider without ItemIsChassis set drops to the
                // connected-bus tests and can end up as PXI or PCI.
                imageId = "PXIChassis";
            }
            else if (providesBus == AttrBusType.Gpib)
            {
                imageId = "GPIB";
            }
            else if (providesBus == AttrBusType.SerialInterface)
            {
                imageId = "Serial";
            }
            else if (isSyncModule)
            {
                // Tested only after every provided-bus case, so a sync module that also provides
                // one of those buses takes that bus's image instead.
                imageId = "RTSICable";
            }
            else if (connectsToBus == AttrBusType.PxiDac)
            {
                string modelName = (string)bag.GetPropertyOrDefault(AttributeTag.ModelName, string.Empty);
                // The ordinal, case-sensitive Contains check means slot 3 gives PXI, while slot -1
                // with a model name lacking "PXI" gives PCI.
                imageId = slotNumber > 0 || modelName.Contains("PXI") ? "PXI" : "PCI";
            }
            else if (connectsToBus == AttrBusType.Usb)
            {
                string modelName = (string)bag.GetPropertyOrDefault(AttributeTag.ModelName, string.Empty);
                if (modelName.Contains("myDAQ"))
                {
                    imageId = "myDAQ";
                }
                else if (deviceClass == "VirtualBench")
                {
                    imageId = "VirtualBenchUSB";
                }
                else
                {
                    imageId = "USB";
                }
            }
            else if (connectsToBus == AttrBusType.Network)
            {
                imageId = deviceClass == "VirtualBench" ? "VirtualBenchWLS" : "Network";
            }
            else if (connectsToBus == AttrBusType.Serial)
            {
                string portBinding = (string)bag.GetPropertyOrDefault(AttributeTag.SerialPortBinding, string.Empty);
                // A binding such as "LPT1" is shown as Parallel; an empty, missing or other
                // binding stays Serial.
                imageId = !string.IsNullOrEmpty(portBinding) && portBinding.StartsWith("LPT")
                    ? "Parallel"
                    : "Serial";
            }
            else if (connectsToBus == AttrBusType.cRIO || connectsToBus == AttrBusType.cDAQ)
            {
                imageId = "cSeries";
            }
            else if (connectsToBus == AttrBusType.SCExpress || connectsToBus == AttrBusType.SWExpress)
            {
                imageId = "SwitchBlockCard";
            }
            else if (connectsToBus == AttrBusType.Gpib)
            {
                imageId = "GPIBDevice";
            }
            else if (connectsToBus == AttrBusType.Firewire)
            {
                imageId = "Firewire";
            }
            else if (connectsToBus == AttrBusType.FlexRIOAdapterModule)
            {
                imageId = "FlexRIOModule";
            }
            else
            {
                // The fallback when no bus matched: IsProductNI true gives NIDevice, and false or
                // absent gives UnknownDevice.
                imageId = (bool)bag.GetPropertyOrDefault(AttributeTag.IsProductNI, false) ? "NIDevice" : "UnknownDevice";
            }

            return imageId;
        }

        #region Helpers

        /// <summary>Determines if the specified service is the bag's services.</summary>
        /// <param name="bag">PropertyBag to check for the service.</param>
        /// <param name="service">The service to check for.</param>
        /// <returns>True if the service is found, false otherwise.</returns>
        private static bool BagHasService(this PropertyBag bag, ServiceType service)
        {
            // The services are stored under consecutive tags starting at ServiceType0; with a
            // count of 2, only ServiceType0 and ServiceType0 + 1 are compared, and a count of 0 or
            // absent returns false without reading any tag.
            int numServices = (int)bag.GetPropertyOrDefault(AttributeTag.NumberOfServices, 0);
            for (int i = 0; i < numServices; i++)
            {
                // The service enum is cast through uint to SysProperty so it can be compared with
                // the stored attribute value.
                if (bag[AttributeTag.ServiceType0 + i] == (SysProperty)(uint)service)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Create a bitmap source from a bitmap.</summary>
        /// <param name="bitmap">Bitmap to use to create the bitmap source from.</param>
        /// <returns>The created bitmap source.</returns>
        public static BitmapSource GetBitmapSourceFromBitmap(Bitmap bitmap)
        {
            // An empty rect and empty size options convert the whole bitmap at its own size. The
            // source copies the pixels, so the GDI handle is deleted afterwards.
            System.IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        System.IntPtr.Zero,
                        System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // This runs even when CreateBitmapSourceFromHBitmap throws, so the handle from
                // GetHbitmap is released in both cases.
                DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Frees the GDI object behind the handle; the bool result is not checked by the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(System.IntPtr hObject);

        #endregion
    }
}
