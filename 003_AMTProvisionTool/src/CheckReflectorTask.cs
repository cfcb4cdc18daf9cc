using System;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
    /// <summary>
    /// Makes sure a relay is registered for the local AMT on the given port (16992, or 16993 for
    /// the TLS push of AMT 3) before the tasks that talk to AMT through it.
    /// </summary>
    public class CheckReflectorTask : AmtTask
    {
        int m_port;

        public CheckReflectorTask(object args) : base(args)
        {
            base.Mandotary = true;
            m_port = (int)args;
        }

        public override bool Execute()
        {
            base.Status = enumTaskStatus.inProgress;

            // A change of port registers the relay again for the new target.
            if (m_params.AmtPort != m_port)
            {
                m_params.AmtPort = m_port;
                ReflectorSeekerWrapper.SetRegisteredReflector(string.Empty, 0, false);
            }
            if (!m_wrapper.CheckReflector())
            {
                m_wrapper.StartRegisterReflector();
                // The register thread works in the background: wait for it up to 30 s.
                for (int i = 0; i < 30 && !m_wrapper.CheckReflector(); i++)
                    System.Threading.Thread.Sleep(1000);
            }
            if (m_params.Reflector == null)
            {
                LastErrorMessage = Resources.strCheckReflectorErr;
                Error = enumTaskError.checkReflectorErr;
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return Resources.strCheckReflectorTaskName;
        }
    }
}
