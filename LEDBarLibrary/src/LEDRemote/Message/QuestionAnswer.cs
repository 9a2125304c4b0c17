namespace LEDBarLibrary.LEDRemote.Message
{
    /// <summary>
    /// Kept by Util for the remote's question-and-answer exchange; it holds no state yet.
    /// </summary>
    public class QuestionAnswer
    {
    }
}
