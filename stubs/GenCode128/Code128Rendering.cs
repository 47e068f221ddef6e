// Stand-in for GenCode128's Code128Rendering: draws the Code 128 modules that ZXing.Net's Code128Writer encodes.
using System.Drawing;
using ZXing.OneD;

namespace GenCode128
{
    public static class Code128Rendering
    {
        private const int QuietZoneModules = 10;
        private const int BarHeight = 50;

        public static Image MakeBarcodeImage(string InputData, int BarWeight, bool AddQuietZone)
        {
            bool[] modules = new Code128Writer().encode(InputData);
            int left = AddQuietZone ? QuietZoneModules * BarWeight : 0;
            var image = new Bitmap(modules.Length * BarWeight + 2 * left, BarHeight);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                for (int i = 0; i < modules.Length; i++)
                {
                    if (modules[i])
                    {
                        g.FillRectangle(Brushes.Black, left + i * BarWeight, 0, BarWeight, BarHeight);
                    }
                }
            }
            return image;
        }
    }
}
