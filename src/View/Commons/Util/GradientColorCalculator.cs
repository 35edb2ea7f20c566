using System;

namespace PellaRa.BridaRa.View.Commons.Util
{
    /// <summary>Maps a value between two anchor values onto the straight colour blend of the two anchor colours (clamped at the ends).</summary>
    public class GradientColorCalculator
    {
        private readonly double _value1;
        private readonly double _value2;
        private readonly System.Drawing.Color _color1;
        private readonly System.Drawing.Color _color2;

        public GradientColorCalculator(double value1, System.Drawing.Color color1, double value2, System.Drawing.Color color2)
        {
            _value1 = value1;
            _color1 = color1;
            _value2 = value2;
            _color2 = color2;
        }

        public System.Windows.Media.Color GetMediaColor(double value)
        {
            var t = _value2 == _value1 ? 0 : Math.Max(0, Math.Min(1, (value - _value1) / (_value2 - _value1)));
            byte Mix(byte a, byte b) => (byte)Math.Round(a + (b - a) * t);
            return System.Windows.Media.Color.FromArgb(Mix(_color1.A, _color2.A), Mix(_color1.R, _color2.R), Mix(_color1.G, _color2.G), Mix(_color1.B, _color2.B));
        }
    }
}
