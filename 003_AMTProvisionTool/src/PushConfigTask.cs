using System;
using ManageabilityStack;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
    /// <summary>
    /// AMT 3 in its pristine state: opens the TLS session keyed by the PID/PPS pair that the USB
    /// key placed in the firmware (through the relay on 16993), which moves it into the
    /// configured state; records PushConfigOk.
    /// </summary>
    public class PushConfigTask : AmtTask
    {
        public PushConfigTask(object args) : base(args)
        {
            base.Mandotary = true;
        }

        public override bool Execute()
        {
            base.Status = enumTaskStatus.inProgress;

            ReflectorParam reflector = m_params.Reflector;
            AmtPidPpsParam pidPps = m_params.PidPps;
            bool ok = false;
            if (reflector != null && pidPps != null)
            {
                try
                {
                    using (AmtSystem amt = new AmtSystem(reflector.Url, reflector.Port, pidPps.Pid, pidPps.Pps, false, false))
                    {
                        amt.UseTls = true;
                        amt.Connect();
                        // The session connects in the background: wait while it is connecting, as ConnectToAmt does.
                        for (int i = 0; i < 20 && amt.State == AmtSystemObjState.Connecting; i++)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                        ok = (amt.State == AmtSystemObjState.Connected);
                    }
                }
                catch (Exception exp)
                {
                    MelsaVex.Helper.Logger.ISBNHULogger.GetLogger().Log(MelsaVex.Helper.Logger.ISBNHULogLevel.Error,
                        "PushConfig", "exception : {0}", exp.Message);
                }
            }
            if (!ok)
            {
                LastErrorMessage = Resources.strPushConfigErr;
                Error = enumTaskError.pushConfigErr;
                return false;
            }
            AmtProvisionWrapper.PushConfigOk = true;
            return true;
        }

        public override string ToString()
        {
            return Resources.strPushConfigTaskName;
        }
    }
}
