// Stand-in Eto platform over Mono's System.Windows.Forms: images, icons, fonts, pens, brushes, system
// colours, screens and the Graphics that drawables paint with, over System.Drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.StandIn.WinForms
{
    public class BitmapHandler : WidgetHandler<sd.Bitmap, Bitmap>, Bitmap.IHandler
    {
        public sd.Bitmap Native => Control;
        public void Create(string fileName) => Control = new sd.Bitmap(fileName);
        public void Create(Stream stream) => Control = new sd.Bitmap(stream);
        /// <summary>
        /// The pixel format is ignored and System.Drawing's default is used, whereas Eto creates
        /// the bitmap in the format asked for.
        /// </summary>
        public void Create(int width, int height, PixelFormat pixelFormat) => Control = new sd.Bitmap(width, height);
        public void Create(int width, int height, Graphics graphics) => Control = new sd.Bitmap(width, height);
        public void Create(Image image, int width, int height, ImageInterpolation interpolation) => Control = new sd.Bitmap(image.ToSD(), width, height);
        /// <summary>
        /// Both Save overloads ignore the format argument and always write PNG, unlike Eto, which
        /// writes the format asked for.
        /// </summary>
        public void Save(Stream stream, ImageFormat format) => Control.Save(stream, sd.Imaging.ImageFormat.Png);
        public void Save(string fileName, ImageFormat format) => Control.Save(fileName, sd.Imaging.ImageFormat.Png);
        public Bitmap Clone(Rectangle? rectangle = null)
        {
            var r = rectangle ?? new Rectangle(0, 0, Control.Width, Control.Height);
            return new Bitmap(new BitmapHandler { Control = Control.Clone(new sd.Rectangle(r.X, r.Y, r.Width, r.Height), Control.PixelFormat) });
        }
        public Color GetPixel(int x, int y) => Control.GetPixel(x, y).ToEto();
        public Size Size => Control.Size.ToEto();
        /// <summary>
        /// Lock and Unlock throw here, whereas Eto gives direct access to the bitmap's pixel data.
        /// </summary>
        public BitmapData Lock() => throw new NotSupportedException();
        public void Unlock(BitmapData bitmapData) => throw new NotSupportedException();
    }

    public class IconFrameHandler : IconFrame.IHandler
    {
        public object Create(IconFrame frame, Stream stream) => new sd.Bitmap(stream);
        public object Create(IconFrame frame, Func<Stream> load) { using (var s = load()) return new sd.Bitmap(s); }
        public object Create(IconFrame frame, Bitmap bitmap) => bitmap.ToSD();
        public Bitmap GetBitmap(IconFrame frame) => new Bitmap(new BitmapHandler { Control = (sd.Bitmap)frame.ControlObject });
        public Size GetPixelSize(IconFrame frame) => ((sd.Bitmap)frame.ControlObject).Size.ToEto();
    }

    /// <summary>An icon: its frames, of which the one nearest a wanted size is drawn.</summary>
    public class IconHandler : WidgetHandler<List<IconFrame>, Icon>, Icon.IHandler
    {
        public void Create(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            buffer.Position = 0;
            var isIco = buffer.Length > 4 && buffer.GetBuffer()[0] == 0 && buffer.GetBuffer()[2] == 1;
            var bitmap = isIco ? new sd.Icon(buffer).ToBitmap() : new sd.Bitmap(buffer);
            Control = new List<IconFrame> { IconFrame.FromControlObject(1, bitmap) };
        }
        public void Create(string fileName) { using (var s = File.OpenRead(fileName)) Create(s); }
        public void Create(IEnumerable<IconFrame> frames) => Control = frames.ToList();
        public IEnumerable<IconFrame> Frames => Control;
        public Size Size => Control.Count > 0 ? Control[0].Size : Size.Empty;
        public sd.Image Best(int size) =>
            (sd.Image)(size < 0 ? Control.FirstOrDefault() : Control.OrderBy(f => Math.Abs(f.PixelSize.Width - size)).FirstOrDefault())?.ControlObject;
    }

    public class FontHandler : WidgetHandler<sd.Font, Font>, Font.IHandler
    {
        public FontHandler() { }
        public FontHandler(sd.Font font) { Control = font; }
        public sd.Font Native => Control;

        static sd.FontStyle Style(FontStyle style, FontDecoration decoration) =>
            ((style & FontStyle.Bold) != 0 ? sd.FontStyle.Bold : 0) | ((style & FontStyle.Italic) != 0 ? sd.FontStyle.Italic : 0)
            | ((decoration & FontDecoration.Underline) != 0 ? sd.FontStyle.Underline : 0) | ((decoration & FontDecoration.Strikethrough) != 0 ? sd.FontStyle.Strikeout : 0);

        public void Create(FontFamily family, float size, FontStyle style, FontDecoration decoration) =>
            Control = new sd.Font(family?.Name ?? sd.SystemFonts.DefaultFont.FontFamily.Name, size, Style(style, decoration), sd.GraphicsUnit.Point);
        public void Create(SystemFont systemFont, float? size, FontDecoration decoration)
        {
            var font = sd.SystemFonts.DefaultFont;
            Control = new sd.Font(font.FontFamily, size ?? font.SizeInPoints, Style(systemFont == SystemFont.Bold ? FontStyle.Bold : FontStyle.None, decoration), sd.GraphicsUnit.Point);
        }
        public void Create(FontTypeface typeface, float size, FontDecoration decoration) => Create(typeface.Family, size, typeface.FontStyle, decoration);
        public SizeF MeasureString(string text) { var s = swf.TextRenderer.MeasureText(text, Control); return new SizeF(s.Width, s.Height); }
        /// <summary>
        /// XHeight, Ascent and Descent are fixed fractions of the em size rather than the font's
        /// real metrics as in Eto: a 10 pt font gives 5, 8 and 2.
        /// </summary>
        public float XHeight => Control.Size * 0.5f;
        public float Ascent => Control.Size * 0.8f;
        public float Descent => Control.Size * 0.2f;
        public float LineHeight => Control.Height;
        public float Leading => 0;
        public float Baseline => Ascent;
        public float UnderlinePosition => 1;
        public float UnderlineThickness => 1;
        public float Size => Control.SizeInPoints;
        public string FamilyName => Control.FontFamily.Name;
        public FontStyle FontStyle => (Control.Bold ? FontStyle.Bold : FontStyle.None) | (Control.Italic ? FontStyle.Italic : FontStyle.None);
        public FontDecoration FontDecoration => (Control.Underline ? FontDecoration.Underline : FontDecoration.None) | (Control.Strikeout ? FontDecoration.Strikethrough : FontDecoration.None);
        public FontFamily Family => new FontFamily(Control.FontFamily.Name);
        /// <summary>
        /// Typeface throws here, whereas Eto returns the font's typeface.
        /// </summary>
        public FontTypeface Typeface => throw new NotSupportedException();
    }

    public class FontFamilyHandler : WidgetHandler<string, FontFamily>, FontFamily.IHandler
    {
        public void Create(string familyName) => Control = familyName;
        /// <summary>
        /// Loading a family from files or streams throws, and Typefaces is always empty, whereas
        /// Eto supports both.
        /// </summary>
        public void CreateFromFiles(IEnumerable<string> fileNames) => throw new NotSupportedException();
        public void CreateFromStreams(IEnumerable<Stream> streams) => throw new NotSupportedException();
        public string LocalizedName => Control;
        public string Name => Control;
        public IEnumerable<FontTypeface> Typefaces => Enumerable.Empty<FontTypeface>();
    }

    public class PenHandler : Pen.IHandler
    {
        public object Create(Brush brush, float thickness) => new sd.Pen(((SolidBrush)brush).Color.ToSD(), thickness);
        public Brush GetBrush(Pen widget) => new SolidBrush(((sd.Pen)widget.ControlObject).Color.ToEto());
        public float GetThickness(Pen widget) => ((sd.Pen)widget.ControlObject).Width;
        public void SetThickness(Pen widget, float thickness) => ((sd.Pen)widget.ControlObject).Width = thickness;
        /// <summary>
        /// The line join, cap, miter limit and dash style setters do nothing, and the getters give
        /// fixed values, whereas Eto applies these settings to the pen.
        /// </summary>
        public PenLineJoin GetLineJoin(Pen widget) => PenLineJoin.Miter;
        public void SetLineJoin(Pen widget, PenLineJoin lineJoin) { }
        public PenLineCap GetLineCap(Pen widget) => PenLineCap.Square;
        public void SetLineCap(Pen widget, PenLineCap lineCap) { }
        public float GetMiterLimit(Pen widget) => 10;
        public void SetMiterLimit(Pen widget, float miterLimit) { }
        public void SetDashStyle(Pen widget, DashStyle dashStyle) { }
    }

    public class SolidBrushHandler : SolidBrush.IHandler
    {
        public object Create(Color color) => new sd.SolidBrush(color.ToSD());
        public Color GetColor(SolidBrush widget) => ((sd.SolidBrush)widget.ControlObject).Color.ToEto();
        public void SetColor(SolidBrush widget, Color color) => ((sd.SolidBrush)widget.ControlObject).Color = color.ToSD();
        /// <summary>
        /// A brush transform is dropped and GetTransform gives null, whereas Eto keeps the
        /// transform.
        /// </summary>
        public void SetTransform(Brush widget, IMatrix transform) { }
        public IMatrix GetTransform(Brush widget) => null;
    }

    public class SystemColorsHandler : SystemColors.IHandler
    {
        public Color DisabledText => sd.SystemColors.GrayText.ToEto();
        public Color ControlText => sd.SystemColors.ControlText.ToEto();
        public Color HighlightText => sd.SystemColors.HighlightText.ToEto();
        public Color Control => sd.SystemColors.Control.ToEto();
        public Color ControlBackground => sd.SystemColors.Window.ToEto();
        public Color Highlight => sd.SystemColors.Highlight.ToEto();
        public Color WindowBackground => sd.SystemColors.Window.ToEto();
        public Color SelectionText => sd.SystemColors.HighlightText.ToEto();
        public Color Selection => sd.SystemColors.Highlight.ToEto();
        /// <summary>
        /// Link text is always plain blue rather than a colour taken from the system.
        /// </summary>
        public Color LinkText => sd.Color.Blue.ToEto();
    }

    public class FontsHandler : Fonts.IHandler
    {
        public bool FontFamilyAvailable(string fontFamily) => sd.FontFamily.Families.Any(f => f.Name == fontFamily);
        public IEnumerable<FontFamily> AvailableFontFamilies => sd.FontFamily.Families.Select(f => new FontFamily(f.Name));
    }

    public class ScreensHandler : Screen.IScreensHandler
    {
        /// <summary>
        /// Only the primary screen is reported, whereas Eto lists every attached screen.
        /// </summary>
        public IEnumerable<Screen> Screens => new[] { PrimaryScreen };
        public Screen PrimaryScreen => new Screen(new ScreenHandler());
    }

    public class ScreenHandler : WidgetHandler<swf.Screen, Screen>, Screen.IHandler
    {
        protected override swf.Screen CreateControl() => swf.Screen.PrimaryScreen;
        public Image GetImage(RectangleF rect) => throw new NotSupportedException();
        /// <summary>
        /// Scale and RealScale are fixed at 1 whatever the display's scaling, unlike Eto.
        /// </summary>
        public float Scale => 1;
        public float RealScale => 1;
        public int BitsPerPixel => Control.BitsPerPixel;
        public RectangleF Bounds => new RectangleF(Control.Bounds.X, Control.Bounds.Y, Control.Bounds.Width, Control.Bounds.Height);
        public RectangleF WorkingArea => new RectangleF(Control.WorkingArea.X, Control.WorkingArea.Y, Control.WorkingArea.Width, Control.WorkingArea.Height);
        public bool IsPrimary => true;
    }

    /// <summary>Drawing on a System.Drawing surface: lines, rectangles, ellipses, images and text.</summary>
    public class GraphicsHandler : WidgetHandler<sd.Graphics, Graphics>, Graphics.IHandler
    {
        readonly Stack<sd.Drawing2D.Matrix> _transforms = new Stack<sd.Drawing2D.Matrix>();
        public GraphicsHandler() { }
        public GraphicsHandler(sd.Graphics graphics) { Control = graphics; }

        static sd.Pen P(Pen pen) => (sd.Pen)pen.ControlObject;
        static sd.Brush B(Brush brush) => brush.ControlObject as sd.Brush ?? sd.Brushes.Black;
        public void CreateFromImage(Bitmap image) => Control = sd.Graphics.FromImage(image.ToSD());
        public void DrawLine(Pen pen, float startx, float starty, float endx, float endy) => Control.DrawLine(P(pen), startx, starty, endx, endy);
        public void DrawLines(Pen pen, IEnumerable<PointF> points) => Control.DrawLines(P(pen), points.Select(p => new sd.PointF(p.X, p.Y)).ToArray());
        public void DrawPolygon(Pen pen, IEnumerable<PointF> points) => Control.DrawPolygon(P(pen), points.Select(p => new sd.PointF(p.X, p.Y)).ToArray());
        public void DrawRectangle(Pen pen, float x, float y, float width, float height) => Control.DrawRectangle(P(pen), x, y, width, height);
        public void FillRectangle(Brush brush, float x, float y, float width, float height) => Control.FillRectangle(B(brush), x, y, width, height);
        public void FillEllipse(Brush brush, float x, float y, float width, float height) => Control.FillEllipse(B(brush), x, y, width, height);
        public void DrawEllipse(Pen pen, float x, float y, float width, float height) => Control.DrawEllipse(P(pen), x, y, width, height);
        public void DrawArc(Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle) => Control.DrawArc(P(pen), x, y, width, height, startAngle, sweepAngle);
        public void FillPie(Brush brush, float x, float y, float width, float height, float startAngle, float sweepAngle) => Control.FillPie(B(brush), x, y, width, height, startAngle, sweepAngle);
        /// <summary>
        /// Filling, drawing and clipping with paths throws, as do formatted text, MultiplyTransform
        /// and CurrentTransform, whereas Eto supports all of them.
        /// </summary>
        public void FillPath(Brush brush, IGraphicsPath path) => throw new NotSupportedException();
        public void DrawPath(Pen pen, IGraphicsPath path) => throw new NotSupportedException();
        public void DrawImage(Image image, float x, float y) { var i = image.ToSD(); if (i != null) Control.DrawImage(i, x, y, i.Width, i.Height); }
        public void DrawImage(Image image, float x, float y, float width, float height) { var i = image.ToSD((int)width); if (i != null) Control.DrawImage(i, x, y, width, height); }
        public void DrawImage(Image image, RectangleF source, RectangleF destination)
        {
            var i = image.ToSD();
            if (i != null) Control.DrawImage(i, new sd.RectangleF(destination.X, destination.Y, destination.Width, destination.Height), new sd.RectangleF(source.X, source.Y, source.Width, source.Height), sd.GraphicsUnit.Pixel);
        }
        public void DrawText(Font font, Brush brush, float x, float y, string text) => Control.DrawString(text, font.ToSD(), B(brush), x, y);
        public void DrawText(FormattedText formattedText, PointF location) => throw new NotSupportedException();
        public SizeF MeasureString(Font font, string text) { var s = Control.MeasureString(text, font.ToSD()); return new SizeF(s.Width, s.Height); }
        public void Flush() => Control.Flush();
        public void TranslateTransform(float offsetX, float offsetY) => Control.TranslateTransform(offsetX, offsetY);
        public void RotateTransform(float angle) => Control.RotateTransform(angle);
        public void ScaleTransform(float scaleX, float scaleY) => Control.ScaleTransform(scaleX, scaleY);
        public void MultiplyTransform(IMatrix matrix) => throw new NotSupportedException();
        public void SaveTransform() => _transforms.Push(Control.Transform);
        public void RestoreTransform() => Control.Transform = _transforms.Pop();
        public void SetClip(RectangleF rectangle) => Control.SetClip(new sd.RectangleF(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
        public void SetClip(IGraphicsPath path) => throw new NotSupportedException();
        public void ResetClip() => Control.ResetClip();
        public void Clear(SolidBrush brush) => Control.Clear(brush?.Color.ToSD() ?? sd.Color.Transparent);
        public float PointsPerPixel => 72f / Control.DpiX;
        /// <summary>
        /// PixelOffsetMode and ImageInterpolation are only stored and never applied to the drawing,
        /// unlike Eto.
        /// </summary>
        public PixelOffsetMode PixelOffsetMode { get; set; }
        public bool AntiAlias { get => Control.SmoothingMode == sd.Drawing2D.SmoothingMode.AntiAlias; set => Control.SmoothingMode = value ? sd.Drawing2D.SmoothingMode.AntiAlias : sd.Drawing2D.SmoothingMode.None; }
        public ImageInterpolation ImageInterpolation { get; set; }
        public bool IsRetained => false;
        public IMatrix CurrentTransform => throw new NotSupportedException();
        public RectangleF ClipBounds { get { var c = Control.ClipBounds; return new RectangleF(c.X, c.Y, c.Width, c.Height); } }
    }
}

namespace Eto.StandIn.WinForms
{
    public class CursorHandler : WidgetHandler<swf.Cursor, Cursor>, Cursor.IHandler
    {
        public void Create(CursorType cursor)
        {
            switch (cursor)
            {
                case CursorType.VerticalSplit: Control = swf.Cursors.VSplit; break;
                case CursorType.HorizontalSplit: Control = swf.Cursors.HSplit; break;
                case CursorType.Pointer: Control = swf.Cursors.Hand; break;
                case CursorType.IBeam: Control = swf.Cursors.IBeam; break;
                case CursorType.Crosshair: Control = swf.Cursors.Cross; break;
                default: Control = swf.Cursors.Default; break;
            }
        }
        /// <summary>
        /// The image and hotspot are ignored and the default arrow is used, whereas Eto builds a
        /// cursor from the image.
        /// </summary>
        public void Create(Image image, PointF hotspot) => Control = swf.Cursors.Default;
        public void Create(string fileName) => Control = new swf.Cursor(fileName);
        public void Create(System.IO.Stream stream) => Control = new swf.Cursor(stream);
    }
}

namespace Eto.StandIn.WinForms
{
    /// <summary>System icons drawn plainly: a coloured disc for each kind of message.</summary>
    public class SystemIconsHandler : SystemIcons.IHandler
    {
        /// <summary>
        /// The file name is ignored, so every file gets the same icon, whereas Eto asks the system
        /// for that file's icon.
        /// </summary>
        public Icon GetFileIcon(string fileName, SystemIconSize size) => Get(SystemIconType.OpenDirectory, size);
        public Icon Get(SystemIconType type, SystemIconSize size)
        {
            var pixels = size == SystemIconSize.Small ? 16 : 32;
            var bitmap = new sd.Bitmap(pixels, pixels);
            var colour = type == SystemIconType.Error ? sd.Color.Firebrick : type == SystemIconType.Warning ? sd.Color.Goldenrod
                : type == SystemIconType.Question ? sd.Color.SteelBlue : sd.Color.SlateGray;
            using (var g = sd.Graphics.FromImage(bitmap))
            using (var brush = new sd.SolidBrush(colour))
            {
                g.SmoothingMode = sd.Drawing2D.SmoothingMode.AntiAlias;
                g.FillEllipse(brush, 1, 1, pixels - 2, pixels - 2);
            }
            return new Icon(new IconHandler { Control = new List<IconFrame> { IconFrame.FromControlObject(1, bitmap) } });
        }
    }
}
