/*
 * A GMap marker that draws a filled circle with a coloured outline, four diagonal corner ticks and
 * a caption at its map position. The caption is rendered once in the constructor into a 100x40
 * transparent bitmap in white default-font text, and OnRender draws that bitmap unscaled on every
 * paint.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using GMap.NET;
using GMap.NET.WindowsForms;
using gdGCS;
using gdGCS.MissionStorage;

namespace InspireClientPlugin.MapItems
{
    public class GMapMarkerInspireInfo : GMap.NET.WindowsForms.GMapMarker
    {
        private readonly string m_caption = "";

        public string Caption { get { return m_caption; } }

        private readonly int m_wprad = 24;  //waypoint radius
        private readonly System.Drawing.Color m_wpcolor = Color.DarkBlue; //waypoint color
        /// <summary>
        /// Keyed by caption, but since it belongs to each instance it only ever holds this marker's
        /// own caption.
        /// </summary>
        private Dictionary<string, System.Drawing.Bitmap> m_fontBitmaps = new Dictionary<string, System.Drawing.Bitmap>();

        public GMapMarkerInspireInfo(
            PointLatLng p,
            string caption,
            string toolTipText,
            Color? color)
            : base(p)
        {
            this.m_caption = caption;
            base.ToolTipText = toolTipText;
            if (base.ToolTipText.Length > 0)
                base.ToolTipMode = MarkerTooltipMode.Always; //Without this, the wp will not have a tooltip
            else
                base.ToolTipMode = MarkerTooltipMode.Never;


            // The colour changes only the outline and ticks; the fill in OnRender is always
            // DarkBlue.
            if (color.HasValue)
                m_wpcolor = (Color)color;

            System.Drawing.Font textfont = System.Drawing.SystemFonts.DefaultFont;

            if (!this.m_fontBitmaps.ContainsKey(m_caption))
            {
                // Text that does not fit in 100x40 pixels is clipped.
                var textbitmap = new System.Drawing.Bitmap(100, 40, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                using (Graphics graphics = Graphics.FromImage(textbitmap))
                {
                    graphics.MeasureString(caption, textfont);
                    graphics.DrawString(m_caption, textfont, Brushes.White, new PointF(0, 0));
                }
                m_fontBitmaps[caption] = textbitmap;
            }
        }

        public override void OnRender(Graphics g)
        {
            base.OnRender(g);
            //Draw a waypoint marker
            if (m_wprad == 0 || base.Overlay.Control == null)
                return;

            // With m_wprad 24 this is 12, so the circle's bounding box spans from X-12 to X+12 and
            // from Y-12 to Y+12.
            int wpmarkerRadiusPixels = m_wprad / 2;
            g.FillEllipse(Brushes.DarkBlue, this.LocalPosition.X - wpmarkerRadiusPixels, this.LocalPosition.Y - wpmarkerRadiusPixels, m_wprad, m_wprad);
            Pen pen = new Pen(m_wpcolor, 2);
            g.DrawArc(pen, this.LocalPosition.X - wpmarkerRadiusPixels, this.LocalPosition.Y - wpmarkerRadiusPixels, m_wprad, m_wprad, 0, 360);
            ushort length = 15;
            // 12 + 15 = 27: each tick starts at a corner (±27, ±27) and runs 15 px toward the
            // centre, ending at (±12, ±12), the circle's bounding-box corner.
            wpmarkerRadiusPixels += length;
            g.DrawLine(pen, this.LocalPosition.X - wpmarkerRadiusPixels, this.LocalPosition.Y - wpmarkerRadiusPixels, this.LocalPosition.X - wpmarkerRadiusPixels + length, this.LocalPosition.Y - wpmarkerRadiusPixels + length);
            g.DrawLine(pen, this.LocalPosition.X + wpmarkerRadiusPixels, this.LocalPosition.Y - wpmarkerRadiusPixels, this.LocalPosition.X + wpmarkerRadiusPixels - length, this.LocalPosition.Y - wpmarkerRadiusPixels + length);
            g.DrawLine(pen, this.LocalPosition.X - wpmarkerRadiusPixels, this.LocalPosition.Y + wpmarkerRadiusPixels, this.LocalPosition.X - wpmarkerRadiusPixels + length, this.LocalPosition.Y + wpmarkerRadiusPixels - length);
            g.DrawLine(pen, this.LocalPosition.X + wpmarkerRadiusPixels, this.LocalPosition.Y + wpmarkerRadiusPixels, this.LocalPosition.X + wpmarkerRadiusPixels - length, this.LocalPosition.Y + wpmarkerRadiusPixels - length);
            pen.Dispose();


            // Offsets the caption left 5 px and up 6 px to sit over the centre; captions longer
            // than one character move a further 2 px left.
            int x = this.LocalPosition.X - 5;
            int y = this.LocalPosition.Y - 6;
            if (this.m_caption.Length > 1) x -= 2;
            g.DrawImageUnscaled(this.m_fontBitmaps[m_caption], x, y);
        }

    }
}
