/*
 * Declares a message ID constant and an Off/On command type, where Off is 0 and On is 1.
 */
namespace LEDBarLibrary
{
    public class HDDLEDMsg
    {
        public const int CmdMessageID = 0x4ac;

        public enum CmdType
        {
            Off,
            On
        }
    }
}
