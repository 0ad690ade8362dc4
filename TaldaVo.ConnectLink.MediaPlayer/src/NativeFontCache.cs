using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace TaldaVo.ConnectLink.MediaPlayer
{
    /// <summary>
    /// GDI fonts for the capture's text overlay, created once per family, height and style and
    /// kept for the life of the program (the frame dropper draws with them while text is shown).
    /// </summary>
    public static class NativeFontCache
    {
        public const int MinFontHeight = 8;
        public const int MaxFontHeight = 72;

        private const int FW_NORMAL = 400;
        private const int FW_BOLD = 700;
        private const uint DEFAULT_CHARSET = 1;
        private const uint NONANTIALIASED_QUALITY = 3;
        private const uint ANTIALIASED_QUALITY = 4;

        private static readonly Dictionary<string, IntPtr> s_fonts = new Dictionary<string, IntPtr>();

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFont(int height, int width, int escapement, int orientation, int weight, uint italic,
            uint underline, uint strikeOut, uint charSet, uint outputPrecision, uint clipPrecision, uint quality,
            uint pitchAndFamily, string faceName);

        /// <summary>
        /// The font of the family at the height in pixels, kept within MinFontHeight and
        /// MaxFontHeight.
        /// </summary>
        public static IntPtr GetHFont(FontFamily font, int height, bool isBold, bool isAntiAliased)
        {
            height = Math.Max(MinFontHeight, Math.Min(MaxFontHeight, height));
            string faceName = font.Source;
            string key = string.Format("{0}|{1}|{2}|{3}", faceName, height, isBold, isAntiAliased);
            lock (s_fonts)
            {
                IntPtr hfont;
                if (!s_fonts.TryGetValue(key, out hfont))
                {
                    hfont = CreateFont(-height, 0, 0, 0, isBold ? FW_BOLD : FW_NORMAL, 0, 0, 0, DEFAULT_CHARSET, 0, 0,
                        isAntiAliased ? ANTIALIASED_QUALITY : NONANTIALIASED_QUALITY, 0, faceName);
                    if (hfont != IntPtr.Zero)
                    {
                        s_fonts.Add(key, hfont);
                    }
                }
                return hfont;
            }
        }
    }
}
