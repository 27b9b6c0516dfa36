/*
 * Holds one image overlay: a type, a brush, a thickness and a list of points in image pixels. The
 * type decides how many clicks finish the overlay (RequiredPoints), which value it shows
 * (GetLabel, using MeasureGeometry), how it is picked (DistanceTo) and how it is drawn. Draw adds
 * polylines and a text block to the canvas, dividing sizes by the zoom scale so they keep their
 * size on screen. ToXml writes an Overlay element with invariant-culture numbers. FromXml reads
 * one back, building ImplantOverlay and TextOverlay for those types and OverlayBase for the rest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using Ray.Aproject.ImageViewModule.Imaging;
using Ray.Aproject.ImageViewModule.ViewModels.Overlay;
using Ray.Aproject.LogModule;

namespace Ray.Aproject.ImageViewModule.ViewModels
{
    /// <summary>
    /// An object drawn over an image: its points in image pixels, its brush and thickness.
    /// It draws itself as shapes on the overlay canvas (which lies over the image in image
    /// pixels) and writes itself as XML into the instance's Tag.
    /// </summary>
    public class OverlayBase
    {
        #region Fields
        protected OverlayTypes _overlayType;
        protected Brush _objectBrush;
        protected double _objectThickness;
        protected List<Point> _points;
        /// <summary>
        /// Used only by Draw, which makes a selected overlay's lines one unit thicker.
        /// </summary>
        protected bool _isSelected;
        #endregion

        #region Constructor
        public OverlayBase(OverlayTypes overlayType)
        {
            _overlayType = overlayType;
            // Same defaults as the object configuration panel starts with.
            _objectBrush = Brushes.Yellow;
            _objectThickness = 2;
            _points = new List<Point>();
        }
        #endregion

        #region Properties
        public OverlayTypes OverlayType
        {
            get { return _overlayType; }
        }

        public Brush ObjectBrush
        {
            get { return _objectBrush; }
            set { _objectBrush = value; }
        }

        public double ObjectThickness
        {
            get { return _objectThickness; }
            set { _objectThickness = value; }
        }

        /// <summary>
        /// The points in image pixels of the shown (turned and flipped) image.
        /// </summary>
        public List<Point> Points
        {
            get { return _points; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        /// <summary>
        /// Measures show a value and follow the calibration; the others are annotations.
        /// </summary>
        public bool IsMeasure
        {
            get
            {
                // Calibration counts as a measure; arrows, lines, poly lines, free lines and text
                // do not.
                return _overlayType == OverlayTypes.Length || _overlayType == OverlayTypes.MultiLength || _overlayType == OverlayTypes.Angle
                    || _overlayType == OverlayTypes.CobAngle || _overlayType == OverlayTypes.Implant || _overlayType == OverlayTypes.Calibration;
            }
        }

        /// <summary>
        /// How many clicks finish the object; 0 means it ends with a double or right click
        /// (poly lines), -1 that it is dragged out in one stroke (free line).
        /// </summary>
        public virtual int RequiredPoints
        {
            get
            {
                // Length, Calibration, Arrow, Line, Implant, Text and any other type get 2 here,
                // unless a subclass overrides.
                switch (_overlayType)
                {
                    case OverlayTypes.PolyLine:
                    case OverlayTypes.MultiLength:
                        return 0;
                    case OverlayTypes.FreeLine:
                        return -1;
                    case OverlayTypes.Angle:
                        return 3;
                    case OverlayTypes.CobAngle:
                        return 4;
                    default:
                        return 2;
                }
            }
        }
        #endregion

        #region Geometry
        /// <summary>
        /// The points as x0, y0, x1, y1, ...
        /// </summary>
        public double[] GetCoordinates()
        {
            // For points (1,2) and (3,4) the result is [1,2,3,4].
            double[] result = new double[_points.Count * 2];
            for (int i = 0; i < _points.Count; i++)
            {
                result[i * 2] = _points[i].X;
                result[i * 2 + 1] = _points[i].Y;
            }
            return result;
        }

        /// <summary>
        /// The value the object shows (a length or an angle), or null.
        /// </summary>
        public virtual string GetLabel(double pixelSpacing)
        {
            double[] c = GetCoordinates();
            switch (_overlayType)
            {
                case OverlayTypes.Length:
                case OverlayTypes.MultiLength:
                case OverlayTypes.Calibration:
                    return c.Length >= 4 ? MeasureGeometry.FormatLength(MeasureGeometry.PathLength(c), pixelSpacing) : null;
                case OverlayTypes.Angle:
                    return c.Length >= 6 ? MeasureGeometry.FormatAngle(MeasureGeometry.Angle(c[0], c[1], c[2], c[3], c[4], c[5])) : null;
                case OverlayTypes.CobAngle:
                    return c.Length >= 8 ? MeasureGeometry.FormatAngle(MeasureGeometry.LineAngle(c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7])) : null;
            }
            return null;
        }

        /// <summary>
        /// The distance from a point to the drawn lines, for picking with the mouse.
        /// </summary>
        public virtual double DistanceTo(Point point)
        {
            // With no points the loop below does not run and MaxValue is returned, so an empty
            // overlay is never the nearest.
            if (_points.Count == 1)
            {
                return MeasureGeometry.Distance(point.X, point.Y, _points[0].X, _points[0].Y);
            }
            double result = double.MaxValue;
            for (int i = 1; i < _points.Count; i++)
            {
                // The segment from point 1 to point 2 is skipped, because a Cobb angle is two
                // separate lines, as Draw also shows.
                if (_overlayType == OverlayTypes.CobAngle && i == 2)
                {
                    continue;
                }
                result = Math.Min(result, MeasureGeometry.DistanceToSegment(point.X, point.Y, _points[i - 1].X, _points[i - 1].Y, _points[i].X, _points[i].Y));
            }
            return result;
        }

        public void Move(double dx, double dy)
        {
            for (int i = 0; i < _points.Count; i++)
            {
                // Point is a struct, so each entry is replaced with a moved copy.
                _points[i] = new Point(_points[i].X + dx, _points[i].Y + dy);
            }
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Adds the object's shapes to the canvas. scale is the view's zoom, so lines keep
        /// their thickness on screen.
        /// </summary>
        public virtual void Draw(Canvas canvas, double pixelSpacing, double scale)
        {
            try
            {
                if (_points.Count == 0)
                {
                    return;
                }
                // Thickness is converted to image pixels: thickness 2 at zoom 2 gives 1 image
                // pixel, which shows as 2 on screen. A selected overlay gives (2+1)/2 = 1.5.
                double thickness = (_isSelected ? _objectThickness + 1 : _objectThickness) / scale;
                // A Cobb angle is drawn as its first two points and then the rest. With three
                // points during drawing, the second line has a single point.
                if (_overlayType == OverlayTypes.CobAngle && _points.Count > 2)
                {
                    AddLine(canvas, _points.Take(2), thickness);
                    AddLine(canvas, _points.Skip(2), thickness);
                }
                else
                {
                    AddLine(canvas, _points, thickness);
                }
                if (_overlayType == OverlayTypes.Arrow && _points.Count > 1)
                {
                    // The head sits on the first point and points away from the second.
                    AddArrowHead(canvas, _points[1], _points[0], thickness);
                }
                string label = GetLabel(pixelSpacing);
                if (label != null)
                {
                    // The value is placed next to the last point, which follows the pointer while
                    // drawing.
                    AddText(canvas, label, _points[_points.Count - 1], scale);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
            }
        }

        protected void AddLine(Canvas canvas, IEnumerable<Point> points, double thickness)
        {
            Polyline line = new Polyline();
            line.Points = new PointCollection(points);
            line.Stroke = _objectBrush;
            line.StrokeThickness = thickness;
            // Shapes ignore the mouse; picking goes through DistanceTo instead.
            line.IsHitTestVisible = false;
            canvas.Children.Add(line);
        }

        protected void AddArrowHead(Canvas canvas, Point from, Point tip, double thickness)
        {
            // The two wings go back from the tip at plus and minus 0.4 radians, six thicknesses
            // long. For a line from (0,0) to a tip at (10,0) with thickness 1, the angle is 0 and
            // the wings end near (4.47,2.34) and (4.47,-2.34).
            double angle = Math.Atan2(tip.Y - from.Y, tip.X - from.X);
            double size = thickness * 6;
            Point left = new Point(tip.X - size * Math.Cos(angle - 0.4), tip.Y - size * Math.Sin(angle - 0.4));
            Point right = new Point(tip.X - size * Math.Cos(angle + 0.4), tip.Y - size * Math.Sin(angle + 0.4));
            AddLine(canvas, new Point[] { left, tip, right }, thickness);
        }

        protected void AddText(Canvas canvas, string text, Point at, double scale)
        {
            TextBlock block = new TextBlock();
            block.Text = text;
            block.Foreground = _objectBrush;
            // Dividing by scale keeps the text at 14 on screen and the offset at 4 view pixels.
            block.FontSize = 14 / scale;
            block.IsHitTestVisible = false;
            Canvas.SetLeft(block, at.X + 4 / scale);
            Canvas.SetTop(block, at.Y + 4 / scale);
            canvas.Children.Add(block);
        }
        #endregion

        #region XML
        /// <summary>
        /// The object as an XML element (type, colour, thickness and points), stored in the
        /// instance's Tag.
        /// </summary>
        public virtual XElement ToXml()
        {
            // Numbers are written with the invariant culture so the decimal separator does not
            // depend on locale. The brush is written as its string form, which BrushConverter
            // reads back in FromXml.
            XElement element = new XElement("Overlay",
                new XAttribute("Type", _overlayType.ToString()),
                new XAttribute("Brush", _objectBrush == null ? string.Empty : _objectBrush.ToString()),
                new XAttribute("Thickness", _objectThickness.ToString(CultureInfo.InvariantCulture)));
            foreach (Point point in _points)
            {
                element.Add(new XElement("Point",
                    new XAttribute("X", point.X.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("Y", point.Y.ToString(CultureInfo.InvariantCulture))));
            }
            return element;
        }

        /// <summary>
        /// Reads an object written by ToXml; null when the element is not one.
        /// </summary>
        public static OverlayBase FromXml(XElement element)
        {
            try
            {
                // A missing Type attribute or an unknown name throws, and the catch below returns
                // null.
                OverlayTypes type = (OverlayTypes)Enum.Parse(typeof(OverlayTypes), element.Attribute("Type").Value);
                OverlayBase overlay;
                if (type == OverlayTypes.Implant)
                {
                    overlay = new ImplantOverlay(element);
                }
                else if (type == OverlayTypes.Text)
                {
                    // The text comes from a child Text element and is empty when that element is
                    // missing.
                    overlay = new TextOverlay((string)element.Element("Text") ?? string.Empty);
                }
                else
                {
                    overlay = new OverlayBase(type);
                }
                string brush = (string)element.Attribute("Brush");
                if (!string.IsNullOrEmpty(brush))
                {
                    overlay.ObjectBrush = (Brush)new BrushConverter().ConvertFromInvariantString(brush);
                }
                // A missing thickness attribute gives 2.
                overlay.ObjectThickness = double.Parse((string)element.Attribute("Thickness") ?? "2", CultureInfo.InvariantCulture);
                foreach (XElement point in element.Elements("Point"))
                {
                    // A point without X or Y makes the whole element unreadable, so null is
                    // returned.
                    overlay.Points.Add(new Point(double.Parse(point.Attribute("X").Value, CultureInfo.InvariantCulture),
                                                 double.Parse(point.Attribute("Y").Value, CultureInfo.InvariantCulture)));
                }
                return overlay;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(ex);
                return null;
            }
        }

        public override string ToString()
        {
            return ToXml().ToString();
        }
        #endregion
    }
}
