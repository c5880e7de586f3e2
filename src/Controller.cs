using System;
using System.Threading;

namespace MelviRex
{
    /// <summary>
    /// This is the connection between the Gui and the Worker classes
    /// </summary>
    internal class Controller
    {
        private Gui myGui;
        private Worker myWorker;
        private ControllerStatus controllerStatus = ControllerStatus.Ok;

        /// <summary>
        /// This event is used to signal the Run method without gui, that the worker is done with the cleanup.
        /// </summary>
        private AutoResetEvent cleanupFinished = new AutoResetEvent(false);
        internal Controller()
        {
            // Every Controller adds its own handler to the shared worker instance.
            myWorker = Worker.GetInstance;
            myWorker.cleanupDone += new EventHandler(CleanupDone);
        }
        internal void SetGui(Gui myGui)
        {
            Logger.WriteLine(string.Empty);
            this.myGui = myGui;
            myWorker.SetGui(myGui);
        }
        internal ControllerStatus GetControllerStatus()
        {
            return controllerStatus;
        }

        internal void Run(InputArguments cmdLineArgs)
        {
            Logger.WriteLine(string.Empty);
            StateWelcomeScreen();
            // A device still attached ends the run with Error_DeviceDetected unless force is set, in
            // which case cleanup runs anyway.
            if (true == StateDeviceCheckScreen() && false == cmdLineArgs.force)
            {
                controllerStatus |= ControllerStatus.Error_DeviceDetected;
                return;
            }
            StateChooseOptionsScreen();
            StateProgressScreen(cmdLineArgs);
            // Blocks until CleanupDone signals; that only happens while no Gui is set, so Run
            // serves the command-line path.
            WaitHandle.WaitAll(new WaitHandle[] { cleanupFinished });
            StateCompleteOrNotScreen();
        }
        internal bool StateWelcomeScreen()
        {
            Logger.WriteLine(string.Empty);
            return myWorker.MisaliaUninstalledCheck();
        }
        internal bool StateDeviceCheckScreen()
        {
            Logger.WriteLine(string.Empty);
            return myWorker.DeviceCheck();
        }
        internal void StateChooseOptionsScreen()
        {
            Logger.WriteLine(string.Empty);
            // currently nothing to do
        }
        internal void StateProgressScreen(InputArguments cmdArgs)
        {
            Logger.WriteLine(string.Empty);
            myWorker.StateProgressScreen(cmdArgs);
        }
        internal bool StateCompleteOrNotScreen()
        {
            Logger.WriteLine(string.Empty);
            if (controllerStatus != ControllerStatus.Ok)
            {
                return false;
            }
            return true;
        }
        private void CleanupDone(object sender, EventArgs args)
        {
            // Flags are OR-ed in, so earlier errors are kept; args must be
            // RunWorkerCompletedEventArgs whose Result converts to ControllerStatus.
            controllerStatus |= (ControllerStatus)(args as System.ComponentModel.RunWorkerCompletedEventArgs).Result;
            if (null != myGui)
            {
	            // With a Gui, completion moves the wizard on instead of signalling the event.
	            myGui.btnNext_Click();
            }
            else
            {
	            cleanupFinished.Set();
            }
        }
    }
}
