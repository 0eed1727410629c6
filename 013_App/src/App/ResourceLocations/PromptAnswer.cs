namespace App.ResourceLocations
{
    /// <summary>
    /// The answer a prompt gave during one edit, kept in the edit's prompt decision cache so that
    /// a change spread over several cells asks only once and the other cells reuse the answer.
    /// </summary>
    internal sealed class PromptAnswer
    {
        /// <summary>The kept answer; null while none was given.</summary>
        public bool? csb;

        public PromptAnswer(bool answer)
        {
            csb = answer;
        }
    }
}
