namespace LEDBarLibrary.Interface
{
    /// <summary>
    /// Effects the drivers switch to; the names after Pendulum are effects only the Renesas chips
    /// run.
    /// </summary>
    public enum Mode
    {
        Color,
        Audio,
        Breath,
        GradientColor,
        Random,
        Rainbow,
        RGB_Meteor_shower,
        RGB_lightning,
        RGB_Marquee,
        Kaleidoscope,
        Bricks,
        Waterfall,
        Pendulum,

        SC_NoiseLight,
        SC_Music,
        SC_Blink,
        SC_Streamer,
        SC_AudioV2,
        SC_NuTC,
        SC_Ripple,
        SC_Bubble,
        SC_NuTC_V2,
        SC_Bubble_V2,
        SupraColor,
        SC_Wave,
        SC_Breath_V2,
        SC_SweetLife,
        SC_Flash,
        SC_AuroraRGB,
    }
}
