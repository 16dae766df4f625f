// Stand-in for the touch panel's tone output (a device): the tones are the system's own sounds.
using System.Media;

namespace MaterialDesignThemesBase
{
    /// <summary>The UI's tones. Callers check UserConfig.IsEnableButtonTone / IsEnablePromptTone first.</summary>
    public static class SoundHelper
    {
        /// <summary>The touch (key) tone.</summary>
        public static void PlayKeyTone()
        {
            SystemSounds.Beep.Play();
        }

        /// <summary>The tone of a dialog that opens.</summary>
        public static void PlayShowDialog()
        {
            SystemSounds.Asterisk.Play();
        }
    }
}
