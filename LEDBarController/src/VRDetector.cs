/*
 * Watches for VR device changes on its own thread and reports them through two events. Start runs
 * Run, which does one initial detection, saves it via LEDBarSetting.SetVRDeviceEnable and raises
 * OnStartupDetected, then blocks on an AutoResetEvent. DeviceChanged signals that event only while
 * the state is Running, and ChangeState switches between Running and Idle. Each wake rechecks the
 * state and the helper's change test before detection is reread, saved and reported through
 * OnDetected. Both events are raised on this worker thread rather than the caller's.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using LEDBarController.Helper;
using LEDBarLibrary;

namespace LEDBarController
{
    class VRDetector
    {
        public delegate void dlg_Detected(bool isDetected);
        public event dlg_Detected OnDetected;

        public delegate void dlg_StartupDetected(bool isDetected);
        public event dlg_StartupDetected OnStartupDetected;

        private bool IsTrdRunning = true;
        private Thread TrdRun;
        private AutoResetEvent mResetEvnt = new AutoResetEvent(false);

        enum State
        {
            Running,
            Idle
        }
        /// <summary>
        /// Starts as Running because that is the enum's default value, and is volatile so that the
        /// worker thread reads the latest state set by ChangeState.
        /// </summary>
        private volatile State CurState;

        public void Start()
        {
            StartThread();
        }

        public void Dispose()
        {
            // Clearing the flag ends the loop at its next check, and disposing the event makes a
            // later wait or signal throw ObjectDisposedException, which is caught.
            IsTrdRunning = false;
            mResetEvnt.Dispose();
            CloseThread();
        }

        object LockStateObj = new object();
        public void ChangeState(bool isRunning)
        {
            Monitor.Enter(LockStateObj);
            try
            {
                if (isRunning)
                {
                    CurState = State.Running;
                }
                else
                {
                    CurState = State.Idle;
                }
            }
            finally
            {
                Monitor.Exit(LockStateObj);
            }
        }

        public void DeviceChanged()
        {
            OnDeviceChanged();
        }

        private void Run()
        {
            try
            {
                VRHelper.Initialize();
                bool isDetected = VRHelper.IsDetected();
                LEDBarSetting.SetVRDeviceEnable(isDetected);

                if (OnStartupDetected != null)
                {
                    OnStartupDetected(isDetected);
                }

                while (IsTrdRunning)
                {
                    // Repeated signals before a wake merge into one pass. A state change to Idle
                    // made after the signal but before this test means the pass reports nothing.
                    mResetEvnt.WaitOne();
                    if ((CurState == State.Running) && (VRHelper.CheckDeviceChanged()))
                    {
                        isDetected = VRHelper.IsDetected();
                        LEDBarSetting.SetVRDeviceEnable(isDetected);
                        if (OnDetected != null)
                        {
                            OnDetected(isDetected);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                //do nothing
            }
            catch (ObjectDisposedException)
            {
                //do nothing
            }
        }

        object LockObj = new object();

        private void OnDeviceChanged()
        {
            Monitor.Enter(LockObj);
            try
            {
                if (CurState == State.Running)
                {
                    NotifyDeviceChanged();
                }
            }
            finally
            {
                Monitor.Exit(LockObj);
            }
        }

        private void NotifyDeviceChanged()
        {
            try
            {
                mResetEvnt.Set();
            }
            catch (ObjectDisposedException)
            {
                //do nothing
            }
            catch
            {
            }
        }

        private void StartThread()
        {
            IsTrdRunning = true;
            TrdRun = new Thread(this.Run);
            // Not a background thread, so it keeps the process running until Dispose aborts it.
            TrdRun.IsBackground = false;
            TrdRun.Start();
        }

        private void CloseThread()
        {
            IsTrdRunning = false;
            if ((TrdRun != null) && (TrdRun.IsAlive == true))
            {
                try
                {
                    try { TrdRun.Abort(); }
                    catch (Exception) { }
                }
                finally
                {
                    TrdRun = null;
                }
            }
        }
    }

    
}
