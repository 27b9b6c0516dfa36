/*
 * Turns off WPF stylus handling through reflection by reading the non-public StylusLogic property
 * of the current InputManager and calling its non-public OnTabletRemoved once for each tablet that
 * Tablet.TabletDevices reports. Nothing is done when no tablets are present, and any failure, such
 * as a private member not being found, is logged rather than thrown.
 */
using System;
using System.Reflection;
using System.Windows.Ink;
using System.Windows.Input;

using Ray.Aproject.LogModule;

namespace Ray.Aproject.SmartDent
{
    public static class InkInputHelper
    {
        public static void DisableWPFTabletSupport() 
        {
            try
            {
                //get a collection of all devices
                TabletDeviceCollection devices = Tablet.TabletDevices;

                if (devices.Count > 0)
                {
                    //through reflection, get the StylusLogic property of the InputManager
                    Type inputType = typeof(InputManager);

                    // A null result skips the removal loop entirely.
                    object stylusLogic = inputType.InvokeMember("StylusLogic", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null, InputManager.Current, null);

                    if (stylusLogic != null)
                    {

                        //get the type of the StylusLogic
                        Type stylusLogicType = stylusLogic.GetType();

                        // Every call in the loop below passes index 0, so it removes whichever
                        // device is currently first; with 2 devices it makes two calls, both with
                        // 0.
                        LogWriter.WriteLog(LogWriter.LOG_TYPE.LOG_DEBUG, String.Format("Device Count - {0}", devices.Count));

                        //loop through all devices
                        for (int i = devices.Count; i > 0; i--)
                        {
                            //"remove" each device
                            stylusLogicType.InvokeMember("OnTabletRemoved", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, stylusLogic, new object[] { 0u });
                        }

                        LogWriter.WriteLog(LogWriter.LOG_TYPE.LOG_DEBUG, String.Format("DisableWPFTabletSupport() - InvokeMember End"));
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteException(e);
            }
        }
    }
}
