/*
 * Supplies UFE_USB with a device list, always by constructing the Windows wrapper
 * UFE_USBDeviceList around the CyUSB device list.
 */
using System;
using System.Collections.Generic;
using UFE_DramedorFrontEnd.USB.Win;

namespace UFE_DramedorFrontEnd.USB
{
    public static class UFE_USBDeviceListFactory
    {
        public static UFE_IUsbDeviceList CreateDeviceList(IEnumerable<Int16> x_vendorIdFilter)
        {
            return new Win.UFE_USBDeviceList();
        }
    }
}
