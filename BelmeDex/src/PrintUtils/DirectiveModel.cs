/*
 * Plain settable model holding the parameters of one drawing directive: its kind, position, size,
 * source field and trim characters, alignment, wrap flag, font, line width, spans, length and dash
 * settings, orientation, circle diameter and barcode field. Only wrap, fontFamily and fontSize
 * have explicit defaults (false, a fixed family name, size 7); every other member starts at its
 * type's default.
 */
namespace BelmeDex.PrintUtils
{
    public class DirectiveModel
    {
        public TypeEnum type { get; set; }

        public float x { get; set; }
        public float y { get; set; }

        public string field { get; set; }

        public string trimChars { get; set; }

        public float textHeight { get; set; }

        public System.Drawing.ContentAlignment align { get; set; }

        public int maxLength { get; set; }

        public float width { get; set; }
        public float height { get; set; }

        private bool _wrap = false;
        public bool wrap
        {
            get { return _wrap; }
            set { _wrap = value; }
        }

        private string _fontFamily = "微软雅黑";

        public string fontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily = value; }
        }

        /// <summary>
        /// Default size when none is set; the unit depends on how a Font is later built from it.
        /// </summary>
        private float _fontSize = 7;

        public float fontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }

        public System.Drawing.FontStyle fontStyle { get; set; }

        public float lineWidth { get; set; }

        public float[] lineSpan { get; set; }

        public float lineLength { get; set; }

        public System.Drawing.Drawing2D.DashStyle dashStyle { get; set; }

        public float[] dashPattern { get; set; }

        public bool vertical { get; set; }

        public float diameter { get; set; }

        public string barcodeField { get; set; }
    }
}
