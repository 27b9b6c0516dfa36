/*
 * Draws two overlay kinds on a WPF Canvas in image-pixel coordinates, a text note and an implant
 * outline, both built on OverlayBase's point list, brush, thickness and selection state. Each Draw
 * adds new elements to the canvas and divides sizes by the view scale so text and strokes keep
 * their on-screen size at any zoom; an exception inside Draw is logged, not thrown. ToXml extends
 * the base element with each overlay's own fields, and the implant can be rebuilt from that XML
 * through its XElement constructor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using Ray.Aproject.ImageViewModule.Imaging;
using Ray.Aproject.ImageViewModule.Objects;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImageViewModule.ViewModels.Overlay
{
    /// <summary>
    /// A text note at one point; it is edited in place while selected.
    /// </summary>
    public class TextOverlay : OverlayBase
    {
        /// <summary>
        /// Kept in step with the text box while editing, so ToXml and hit testing use the typed
        /// text.
        /// </summary>
        protected string _text;

        public TextOverlay(string text)
            : base(OverlayTypes.Text)
        {
            _text = text;
        }

        public override int RequiredPoints
        {
            get { return 1; }
        }

        public override void Draw(Canvas canvas, double pixelSpacing, double scale)
        {
            try
            {
                if (_points.Count == 0)
                {
                    return;
                }
                Control box;
                // While selected the note is an editable TextBox wired to TextChanged; otherwise
                // it is a Label that ignores hit tests, so clicks go to whatever lies beneath it.
                if (_isSelected)
                {
                    TextBox textBox = new TextBox();
                    textBox.Text = _text;
                    textBox.TextChanged += TextBox_TextChanged;
                    // Dividing by scale keeps the box about 60 screen pixels wide at any zoom,
                    // e.g. 30 image pixels at scale 2.
                    textBox.MinWidth = 60 / scale;
                    textBox.Background = Brushes.Transparent;
                    box = textBox;
                }
                else
                {
                    Label label = new Label();
                    label.Content = _text;
                    label.IsHitTestVisible = false;
                    box = label;
                }
                box.Foreground = _objectBrush;
                // Font size is seven times the thickness, at least 1, before scaling: thickness 2
                // at scale 0.5 gives 14 / 0.5 = 28 image pixels, which shows as 14 on screen.
                box.FontSize = Math.Max(1, _objectThickness * 7) / scale;
                Canvas.SetLeft(box, _points[0].X);
                Canvas.SetTop(box, _points[0].Y);
                canvas.Children.Add(box);
                if (_isSelected)
                {
                    box.Focus();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        /// <summary>
        /// Each edit copies the box's text back into _text, and the next Draw builds its element
        /// from it.
        /// </summary>
        protected void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _text = ((TextBox)sender).Text;
        }

        public override double DistanceTo(Point point)
        {
            // The text lies right of and below its point.
            if (_points.Count == 0)
            {
                // With no point placed, the note reports itself as infinitely far from any point.
                return double.MaxValue;
            }
            double dx = point.X - _points[0].X;
            double dy = point.Y - _points[0].Y;
            // The hit box is 24 high and 20 + 8 per character wide, measured from the point;
            // inside it the distance is 0, otherwise the base distance applies. For a 5-character
            // note at (100,100), the point (150,110) is a hit: dx 50 < 60 and dy 10 < 24.
            return (dx >= 0 && dy >= 0 && dx < 20 + _text.Length * 8 && dy < 24) ? 0 : base.DistanceTo(point);
        }

        public override XElement ToXml()
        {
            XElement element = base.ToXml();
            element.Add(new XElement("Text", _text));
            return element;
        }
    }

    /// <summary>
    /// An implant model placed on the image: its axis runs from the first point towards the
    /// second, drawn with the model's length and diameter in mm (scaled by the pixel spacing;
    /// without one, the drawn axis is the length). ToString gives the XML with Manufacture,
    /// TypeName, Length and Diameter that the main window reads back.
    /// </summary>
    public class ImplantOverlay : OverlayBase
    {
        protected string _manufacture;
        protected string _typeName;
        protected double _length;
        protected double _diameter;

        public ImplantOverlay(ImplantObject implant)
            : base(OverlayTypes.Implant)
        {
            _manufacture = implant.ManufacturerName;
            _typeName = implant.TypeName;
            _length = implant.Length;
            _diameter = implant.Diameter;
        }

        public ImplantOverlay(XElement element)
            : base(OverlayTypes.Implant)
        {
            // Missing name elements become empty strings; a missing or unparsable Length or
            // Diameter leaves 0, as TryParse sets on failure.
            _manufacture = (string)element.Element("Manufacture") ?? string.Empty;
            _typeName = (string)element.Element("TypeName") ?? string.Empty;
            // Length and diameter are written and read in the current culture, as the main
            // window reads them back.
            double.TryParse((string)element.Element("Length"), out _length);
            double.TryParse((string)element.Element("Diameter"), out _diameter);
        }

        public override string GetLabel(double pixelSpacing)
        {
            // Invariant culture with one decimal, diameter before length: diameter 4 and length 10
            // give "<maker> <type> 4.0x10.0".
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2:0.0}x{3:0.0}", _manufacture, _typeName, _diameter, _length);
        }

        /// <summary>
        /// The four corners of the implant outline in image pixels.
        /// </summary>
        public Point[] GetOutline(double pixelSpacing)
        {
            Point start = _points[0];
            // With only one point, a point one pixel below it gives a downward axis.
            Point end = _points.Count > 1 ? _points[1] : new Point(start.X, start.Y + 1);
            // The clicked axis length, at least 1, so the unit vector below never divides by zero.
            double drawn = Math.Max(1, MeasureGeometry.Distance(start.X, start.Y, end.X, end.Y));
            // With a pixel spacing, the model length in mm becomes pixels (10 mm at 0.1 mm per
            // pixel is 100 px); without one, the clicked length is used.
            double length = pixelSpacing > 0 ? _length / pixelSpacing : drawn;
            // Without spacing, the width keeps the model's diameter-to-length ratio on the clicked
            // axis, or a quarter of it when the length is 0: an 80 px axis with a 4x10 model gives
            // 32 px.
            double width = pixelSpacing > 0 ? _diameter / pixelSpacing : (_length > 0 ? drawn * _diameter / _length : drawn / 4);
            // (ux, uy) is the unit axis direction; (nx, ny) is that direction turned a quarter
            // turn and scaled to half the width.
            double ux = (end.X - start.X) / drawn;
            double uy = (end.Y - start.Y) / drawn;
            double nx = -uy * width / 2;
            double ny = ux * width / 2;
            // The tip lies at the model length along the axis, so it can fall past or short of the
            // second point.
            Point tip = new Point(start.X + ux * length, start.Y + uy * length);
            // Corners go start+n, tip+n, tip−n, start−n, so the polygon runs round the rectangle
            // without crossing itself.
            return new Point[]
            {
                new Point(start.X + nx, start.Y + ny), new Point(tip.X + nx, tip.Y + ny),
                new Point(tip.X - nx, tip.Y - ny), new Point(start.X - nx, start.Y - ny)
            };
        }

        public override void Draw(Canvas canvas, double pixelSpacing, double scale)
        {
            try
            {
                if (_points.Count == 0)
                {
                    return;
                }
                Polygon outline = new Polygon();
                outline.Points = new PointCollection(GetOutline(pixelSpacing));
                outline.Stroke = _objectBrush;
                // A selected implant is drawn one unit thicker; dividing by scale keeps the stroke
                // width constant on screen.
                outline.StrokeThickness = (_isSelected ? _objectThickness + 1 : _objectThickness) / scale;
                outline.IsHitTestVisible = false;
                canvas.Children.Add(outline);
                AddText(canvas, GetLabel(pixelSpacing), _points[0], scale);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        public override XElement ToXml()
        {
            XElement element = base.ToXml();
            element.Add(new XElement("Manufacture", _manufacture));
            element.Add(new XElement("TypeName", _typeName));
            element.Add(new XElement("Length", _length.ToString()));
            element.Add(new XElement("Diameter", _diameter.ToString()));
            return element;
        }
    }
}
