using System;

namespace LEDBarLibrary
{
    /// <summary>
    /// Translates between the numeric effect codes carried in command messages and the Mode values
    /// kept in settings. The two enums do not share numbering, so values must always pass through
    /// Convert rather than a cast.
    /// </summary>
    public class LEDBarMsg
    {
        public const int CmdMessageID = 1195;
        /// <summary>
        /// Command codes as sent in a message. The numbering is not contiguous by effect:
        /// RGB_Marquee is 13 because 10 to 12 are taken by S3 and turn-off commands.
        /// </summary>
        public enum CmdType
        {
            None = 0,

            Color = 1,
            Audio = 2,
            Breath = 3,
            GradientColor = 4,
            CPUTemp = 5,
            Random = 6,
            Ranbow = 7,
            RGB_Meteor_shower = 8,
            RGB_lightning = 9,
            RGB_Marquee = 13,

            /// <summary>
            /// These control codes have no Mode counterpart, so Convert(CmdType) maps them to
            /// Mode.None.
            /// </summary>
            S3ModeEnable = 10,
            S3ModeDisable = 11,
            LEDBarTurnOff = 12,

            /// <summary>
            /// DynamicColorSetting and the remote on/off codes also map to Mode.None.
            /// </summary>
            DynamicColorSetting = 14,


            LEDRemoteOn = 15,
            LEDRemoteOff = 16,

            WaterDrop = 17,
            AudioPop = 18,
            AudioRap = 19,
            AudioJazz = 20,
            AudioPlay = 21,
            AudioMovie = 22,
            Flashing = 23,
            DoubleFlashing = 24,

            UserDefine = 25,

            Kaleidoscope = 26,
            Bricks = 27,

            Waterfall = 28,
            Pendulum = 29,
        }

        /// <summary>
        /// Effect modes numbered without gaps from 1 to 23. A cast between Mode and CmdType agrees
        /// only up to 9; from RGB_Marquee on the values differ, for example Mode.WaterDrop is 11
        /// but CmdType.WaterDrop is 17.
        /// </summary>
        public enum Mode
        {
            None = 0,

            Color = 1,
            Audio = 2,
            Breath = 3,
            GradientColor = 4,
            CPUTemp = 5,
            Random = 6,
            Ranbow = 7,
            RGB_Meteor_shower = 8,
            RGB_lightning = 9,
            RGB_Marquee = 10,
            WaterDrop = 11,
            AudioPop = 12,
            AudioRap = 13,
            AudioJazz = 14,
            AudioPlay = 15,
            AudioMovie = 16,
            Flashing = 17,
            DoubleFlashing = 18,

            UserDefine = 19,
            Kaleidoscope = 20,
            Bricks = 21,
            Waterfall = 22,
            Pendulum = 23,
        }

        /// <summary>
        /// Any command without an effect, including values outside the enum, yields Mode.None. A
        /// new effect must be added to both switches or it silently becomes None.
        /// </summary>
        public static Mode Convert(CmdType cmd)
        {
            var result = Mode.None;
            switch (cmd)
            {
                case CmdType.Audio:
                    result = Mode.Audio;
                    break;
                case CmdType.Breath:
                    result = Mode.Breath;
                    break;
                case CmdType.Color:
                    result = Mode.Color;
                    break;
                case CmdType.GradientColor:
                    result = Mode.GradientColor;
                    break;
                case CmdType.CPUTemp:
                    result = Mode.CPUTemp;
                    break;
                case CmdType.Random:
                    result = Mode.Random;
                    break;
                case CmdType.Ranbow:
                    result = Mode.Ranbow;
                    break;
                case CmdType.RGB_Meteor_shower:
                    result = Mode.RGB_Meteor_shower;
                    break;
                case CmdType.RGB_lightning:
                    result = Mode.RGB_lightning;
                    break;
                case CmdType.RGB_Marquee:
                    result = Mode.RGB_Marquee;
                    break;
                case CmdType.WaterDrop:
                    result = Mode.WaterDrop;
                    break;
                case CmdType.AudioPop:
                    result = Mode.AudioPop;
                    break;
                case CmdType.AudioRap:
                    result = Mode.AudioRap;
                    break;
                case CmdType.AudioJazz:
                    result = Mode.AudioJazz;
                    break;
                case CmdType.AudioPlay:
                    result = Mode.AudioPlay;
                    break;
                case CmdType.AudioMovie:
                    result = Mode.AudioMovie;
                    break;
                case CmdType.Flashing:
                    result = Mode.Flashing;
                    break;
                case CmdType.DoubleFlashing:
                    result = Mode.DoubleFlashing;
                    break;
                case CmdType.UserDefine:
                    result = Mode.UserDefine;
                    break;
                case CmdType.Kaleidoscope:
                    result = Mode.Kaleidoscope;
                    break;
                case CmdType.Bricks:
                    result = Mode.Bricks;
                    break;
                case CmdType.Waterfall:
                    result = Mode.Waterfall;
                    break;
                case CmdType.Pendulum:
                    result = Mode.Pendulum;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Reverse of the mapping above; Mode.None and unknown values yield CmdType.None.
        /// </summary>
        public static CmdType Convert(Mode mode)
        {
            var result = CmdType.None;
            switch (mode)
            {
                case Mode.Audio:
                    result = CmdType.Audio;
                    break;
                case Mode.Breath:
                    result = CmdType.Breath;
                    break;
                case Mode.Color:
                    result = CmdType.Color;
                    break;
                case Mode.GradientColor:
                    result = CmdType.GradientColor;
                    break;
                case Mode.CPUTemp:
                    result = CmdType.CPUTemp;
                    break;
                case Mode.Random:
                    result = CmdType.Random;
                    break;
                case Mode.Ranbow:
                    result = CmdType.Ranbow;
                    break;
                case Mode.RGB_Meteor_shower:
                    result = CmdType.RGB_Meteor_shower;
                    break;
                case Mode.RGB_lightning:
                    result = CmdType.RGB_lightning;
                    break;
                case Mode.RGB_Marquee:
                    result = CmdType.RGB_Marquee;
                    break;
                case Mode.WaterDrop:
                    result = CmdType.WaterDrop;
                    break;
                case Mode.AudioPop:
                    result = CmdType.AudioPop;
                    break;
                case Mode.AudioRap:
                    result = CmdType.AudioRap;
                    break;
                case Mode.AudioJazz:
                    result = CmdType.AudioJazz;
                    break;
                case Mode.AudioPlay:
                    result = CmdType.AudioPlay;
                    break;
                case Mode.AudioMovie:
                    result = CmdType.AudioMovie;
                    break;
                case Mode.Flashing:
                    result = CmdType.Flashing;
                    break;
                case Mode.DoubleFlashing:
                    result = CmdType.DoubleFlashing;
                    break;
                case Mode.UserDefine:
                    result = CmdType.UserDefine;
                    break;
                case Mode.Kaleidoscope:
                    result = CmdType.Kaleidoscope;
                    break;
                case Mode.Bricks:
                    result = CmdType.Bricks;
                    break;
                case Mode.Waterfall:
                    result = CmdType.Waterfall;
                    break;
                case Mode.Pendulum:
                    result = CmdType.Pendulum;
                    break;
            }
            return result;
        }
    }
}
