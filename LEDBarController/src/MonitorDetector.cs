/*
 * Watches for monitor changes on a dedicated thread and reports them through events. Start
 * launches the thread, which checks once, saves the result via LEDBarSetting.SetMonitorEnable and
 * raises OnStartupDetected, then sleeps on an AutoResetEvent. DeviceChanged sets that event only
 * while the state is Running. On waking, the thread rechecks the state and asks the helper whether
 * anything changed, then rereads detection, saves it and raises OnDetected. Handlers for both
 * events run on this thread.
 */
using System;
using System.Threading;
using LEDBarController.Helper;
using LEDBarLibrary;

namespace LEDBarController
{
    class MonitorDetector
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
        /// Defaults to Running, the enum's first value, so device changes are acted on before any
        /// ChangeState call. It is volatile so that the worker thread sees writes made from other
        /// threads.
        /// </summary>
        private volatile State CurState;

        public void Start()
        {
            StartThread();
        }

        public void Dispose()
        {
            // The event is disposed before the abort, so a later WaitOne or Set throws
            // ObjectDisposedException, which both Run and NotifyDeviceChanged catch.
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
                MonitorHelper.Initialize();
                bool isDetected = MonitorHelper.IsDetected();
                LEDBarSetting.SetMonitorEnable(isDetected);

                if (OnStartupDetected != null)
                {
                    OnStartupDetected(isDetected);
                }

                while (IsTrdRunning)
                {
                    // Several Set calls made before the thread wakes collapse into a single wake.
                    // Because the state is tested again here, a switch to Idle after the signal
                    // discards that wake.
                    mResetEvnt.WaitOne();
                    if ((CurState == State.Running) && (MonitorHelper.CheckDeviceChanged()))
                    {
                        isDetected = MonitorHelper.IsDetected();
                        LEDBarSetting.SetMonitorEnable(isDetected);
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
            // As a foreground thread, it keeps the process alive until Dispose ends it.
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
