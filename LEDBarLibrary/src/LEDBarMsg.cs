/*
 * Holds two parallel numberings of LED bar effects and a pair of switch-based Convert overloads
 * that map each effect in one to its counterpart in the other. CmdType mixes effect codes with
 * control codes and has gaps, while Mode lists only effects. The overloads are static functions
 * with no shared state, so they can be called in any order. Each direction starts from its None
 * value and replaces it only on an explicit case, so anything unlisted comes back as None. The 38
 * effects map one to one, so converting an effect there and back returns the original value.
 */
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
            /// <summary>
            /// Zero is what Convert(Mode) returns for Mode.None and for any mode without a case. It
            /// is also the value of default(CmdType).
            /// </summary>
            None = 0,

            Color = 1,
            Audio = 2,
            Breath = 3,
            GradientColor = 4,
            CPUTemp = 5,
            Random = 6,
            Rainbow = 7,
            RGB_Meteor_shower = 8,
            RGB_lightning = 9,
            /// <summary>
            /// This member is declared before the control codes but numbered after them. Every
            /// value in this block is explicit, so declaration order does not change any number.
            /// </summary>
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

            /// <summary>
            /// Effect codes resume here after the control codes 14 to 16. From this member through
            /// Pendulum, each CmdType value is its Mode value plus 6, for example 17 and 11.
            /// </summary>
            WaterDrop = 17,
            AudioPop = 18,
            AudioRap = 19,
            AudioJazz = 20,
            AudioPlay = 21,
            AudioMovie = 22,
            Flashing = 23,
            DoubleFlashing = 24,

            /// <summary>
            /// UserDefine is 25 here but 19 in Mode, the same offset of 6.
            /// </summary>
            UserDefine = 25,

            Kaleidoscope = 26,
            Bricks = 27,

            Waterfall = 28,
            Pendulum = 29,

            /// <summary>
            /// From here on the values are implicit and count up from Pendulum's 29: NOISE is 30,
            /// AURARGB is 44 and INIT is 45. Inserting a member above or giving one an explicit
            /// value shifts every later code.
            /// </summary>
            NOISE,
            MUSIC,
            BLINK,
            AUDIOV2,
            NUTC,
            RIPPLE,
            BUBBLE,
            NUTC_V2,
            BUBBLE_V2,
            STREAMER,
            SUPRACOLOR,
            WAVE,
            BREATH_V2,
            SWEETLIFE,
            AURARGB,
            /// <summary>
            /// Control code: re-initialises the MCU and reapplies the stored mode; maps to
            /// Mode.None.
            /// </summary>
            INIT,
        }

        /// <summary>
        /// Effect modes numbered without gaps from 1 to 38. A cast between Mode and CmdType agrees
        /// only up to 9; from RGB_Marquee on the values differ, for example Mode.WaterDrop is 11
        /// but CmdType.WaterDrop is 17.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// Zero is what Convert(CmdType) yields for control codes such as S3ModeEnable,
            /// LEDRemoteOn and INIT. It is also the value of default(Mode).
            /// </summary>
            None = 0,

            Color = 1,
            Audio = 2,
            Breath = 3,
            GradientColor = 4,
            CPUTemp = 5,
            Random = 6,
            Rainbow = 7,
            RGB_Meteor_shower = 8,
            RGB_lightning = 9,
            /// <summary>
            /// Ten here, against 13 for CmdType.RGB_Marquee, so this is the first member where a
            /// plain cast between the enums picks the wrong effect.
            /// </summary>
            RGB_Marquee = 10,
            WaterDrop = 11,
            AudioPop = 12,
            AudioRap = 13,
            AudioJazz = 14,
            AudioPlay = 15,
            AudioMovie = 16,
            Flashing = 17,
            DoubleFlashing = 18,

            /// <summary>
            /// Mode has no gaps at all, so 19 follows DoubleFlashing's 18 directly.
            /// </summary>
            UserDefine = 19,
            Kaleidoscope = 20,
            Bricks = 21,
            Waterfall = 22,
            Pendulum = 23,

            /// <summary>
            /// From here the values are implicit and continue from Pendulum's 23: NoiseLight is 24
            /// and AuroraRGB is 38. Inserting a member above shifts them, so any integer already
            /// stored for these modes would read back as a different mode.
            /// </summary>
            NoiseLight,
            Music,
            Blink,
            AudioV2,
            NuTC,
            Ripple,
            Bubble,
            NuTC_v2,
            Bubble_v2,
            Streamer,
            SupraColor,
            Wave,
            BreathV2,
            SweetLife,
            AuroraRGB,
        }

        /// <summary>
        /// Any command without an effect, including values outside the enum, yields Mode.None. A
        /// new effect must be added to both switches or it silently becomes None.
        /// </summary>
        public static Mode Convert(CmdType cmd)
        {
            // Starting from None with no default branch means control codes, and integers cast to
            // CmdType with no matching member, all return Mode.None.
            var result = Mode.None;
            // The switch compares underlying values, so an integer taken from a message and cast,
            // such as (CmdType)30, matches the NOISE case.
            switch (cmd)
            {
                // The cases are disjoint constants, so listing Audio before Color has no effect on
                // the result.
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
                case CmdType.Rainbow:
                    result = Mode.Rainbow;
                    break;
                case CmdType.RGB_Meteor_shower:
                    result = Mode.RGB_Meteor_shower;
                    break;
                case CmdType.RGB_lightning:
                    result = Mode.RGB_lightning;
                    break;
                // Example: command code 13 becomes Mode value 10.
                case CmdType.RGB_Marquee:
                    result = Mode.RGB_Marquee;
                    break;
                // Example: command code 17 becomes Mode value 11.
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
                // The names differ between the enums from here on (NOISE and NoiseLight, AURARGB
                // and AuroraRGB), so converting by enum name would fail. Only this explicit table
                // works. Example: 30 becomes 24.
                case CmdType.NOISE:
                    result = Mode.NoiseLight;
                    break;
                case CmdType.MUSIC:
                    result = Mode.Music;
                    break;
                case CmdType.BLINK:
                    result = Mode.Blink;
                    break;
                case CmdType.AUDIOV2:
                    result = Mode.AudioV2;
                    break;
                case CmdType.NUTC:
                    result = Mode.NuTC;
                    break;
                case CmdType.RIPPLE:
                    result = Mode.Ripple;
                    break;
                case CmdType.BUBBLE:
                    result = Mode.Bubble;
                    break;
                case CmdType.NUTC_V2:
                    result = Mode.NuTC_v2;
                    break;
                case CmdType.BUBBLE_V2:
                    result = Mode.Bubble_v2;
                    break;
                case CmdType.STREAMER:
                    result = Mode.Streamer;
                    break;
                case CmdType.SUPRACOLOR:
                    result = Mode.SupraColor;
                    break;
                case CmdType.WAVE:
                    result = Mode.Wave;
                    break;
                case CmdType.BREATH_V2:
                    result = Mode.BreathV2;
                    break;
                case CmdType.SWEETLIFE:
                    result = Mode.SweetLife;
                    break;
                // Example: the last effect code, 44, becomes Mode value 38.
                case CmdType.AURARGB:
                    result = Mode.AuroraRGB;
                    break;
            }
            // INIT (45) and DynamicColorSetting (14) reach this point unchanged as Mode.None,
            // along with the S3 and remote codes.
            return result;
        }
        /// <summary>
        /// Reverse of the mapping above; Mode.None and unknown values yield CmdType.None.
        /// </summary>
        public static CmdType Convert(Mode mode)
        {
            // Mode.None has no case, so it stays CmdType.None. A settings value of zero therefore
            // never produces a control code.
            var result = CmdType.None;
            // Example: a stored integer 24 cast to Mode matches NoiseLight and yields CmdType code
            // 30.
            switch (mode)
            {
                // Each of the 38 Mode values has exactly one case here, and each matches the
                // reverse case above. Converting a mode to a command and back therefore returns
                // the same mode.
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
                case Mode.Rainbow:
                    result = CmdType.Rainbow;
                    break;
                case Mode.RGB_Meteor_shower:
                    result = CmdType.RGB_Meteor_shower;
                    break;
                case Mode.RGB_lightning:
                    result = CmdType.RGB_lightning;
                    break;
                // Example: Mode value 10 becomes command code 13, skipping the control codes 10 to
                // 12.
                case Mode.RGB_Marquee:
                    result = CmdType.RGB_Marquee;
                    break;
                // Example: Mode value 11 becomes command code 17, past the S3, turn-off,
                // dynamic-colour and remote codes.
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
                // Example: Mode value 24 becomes command code 30.
                case Mode.NoiseLight:
                    result = CmdType.NOISE;
                    break;
                case Mode.Music:
                    result = CmdType.MUSIC;
                    break;
                case Mode.Blink:
                    result = CmdType.BLINK;
                    break;
                case Mode.AudioV2:
                    result = CmdType.AUDIOV2;
                    break;
                case Mode.NuTC:
                    result = CmdType.NUTC;
                    break;
                case Mode.Ripple:
                    result = CmdType.RIPPLE;
                    break;
                case Mode.Bubble:
                    result = CmdType.BUBBLE;
                    break;
                case Mode.NuTC_v2:
                    result = CmdType.NUTC_V2;
                    break;
                case Mode.Bubble_v2:
                    result = CmdType.BUBBLE_V2;
                    break;
                case Mode.Streamer:
                    result = CmdType.STREAMER;
                    break;
                case Mode.SupraColor:
                    result = CmdType.SUPRACOLOR;
                    break;
                case Mode.Wave:
                    result = CmdType.WAVE;
                    break;
                case Mode.BreathV2:
                    result = CmdType.BREATH_V2;
                    break;
                case Mode.SweetLife:
                    result = CmdType.SWEETLIFE;
                    break;
                // Example: Mode value 38 becomes command code 44, the highest effect code. INIT at
                // 45 is never produced.
                case Mode.AuroraRGB:
                    result = CmdType.AURARGB;
                    break;
            }
            // No Mode value maps to a control code, so callers cannot obtain S3, turn-off, remote
            // or INIT commands through this method.
            return result;
        }
    }
}
