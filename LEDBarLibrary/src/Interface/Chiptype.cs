namespace LEDBarLibrary.Interface
{
    /// <summary>
    /// Renesas chips; Renesas_R5F104 is the one fitted where the model names no other.
    /// </summary>
    public enum Chiptype
    {
        Renesas_R5F104,
        Renesas_B909,
        Renesas_B910,
    }
}
