namespace BelteTix
{
    /// <summary>
    /// Result codes of applying a configuration; providers return them from SetConfiguration.
    /// </summary>
    public class ISBNHUWorkflowExecutor
    {
        public enum VerifyFailCode
        {
            /// <summary>
            /// Zero, as SetConfiguration returns 0 on success.
            /// </summary>
            VerifySuccess = 0,
            ProfileInvalid,
            GeneralError
        }
    }
}
