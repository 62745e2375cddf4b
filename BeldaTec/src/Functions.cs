using System;

namespace BeldaTec
{
    /// <summary>
    /// This class is all the factored comman logic used by the user interface and or scheduler library functions
    /// </summary>
    public static class Functions
    {
        /// <summary>
        /// Derive the job status from a group of child normalized indicator states
        /// </summary>
        /// <param name="draftInd">State of the draft status primary or custom rule indicator</param>
        /// <param name="buildFailedInd">State of build failed, automatic from build process</param>
        /// <param name="completedInd">State of completed, using function or workflow UI</param>
        /// <param name="suspendedInd">State of suspended, using function or workflow UI</param>
        /// <param name="disabledInd">State of disabled, using function or workflow UI</param>
        /// <returns>One of the following states: "Build Failed", "Draft", "Suspended", "Disabled", "Completed", or empty string</returns>
        public static String DeriveJobStatus(
            bool draftInd, bool buildFailedInd, bool completedInd, bool suspendedInd, bool disabledInd)
        {
            // The check order sets precedence when several flags are true: build failed, then
            // draft, suspended, disabled and completed. For example, a job that is both disabled
            // and completed gives "Disabled".
            if (buildFailedInd)
                return "Build Failed";
            if (draftInd)
                return "Draft";
            if (suspendedInd)
                return "Suspended";
            if (disabledInd)
                return "Disabled";
            if (completedInd)
                return "Completed";
            // An empty string means none of the five flags is set.
            return "";
        }
    }
}
