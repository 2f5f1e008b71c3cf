using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace Nokia.NokiaPhotos.Utilities
{
    /// <summary>
    /// Turns the old content away in 3D and the new content in, as two faces of a solid seen
    /// through a camera with FieldOfView: Angle is the angle between the faces (90 a cube, 0 the
    /// two sides of a card, which turns by 180 degrees), Direction the way the old face leaves.
    /// Contained keeps the turning faces within the presenter's bounds by turning about an edge
    /// while sliding.
    /// </summary>
    public class RotateTransition : Transition
    {
        private double _angle = 90.0;
        private double _fieldOfView = 40.0;
        private ENPRotateDirection _direction = ENPRotateDirection.Left;

        public double Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }

        public double FieldOfView
        {
            get { return _fieldOfView; }
            set { _fieldOfView = value; }
        }

        public bool Contained { get; set; }

        public ENPRotateDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        protected internal override void BeginTransition(TransitionPresenter presenter, ContentPresenter oldContent, ContentPresenter newContent)
        {
            double angle = _angle;
            double fieldOfView = _fieldOfView;
            bool contained = Contained;
            ENPRotateDirection direction = _direction;
            bool horizontal = direction == ENPRotateDirection.Left || direction == ENPRotateDirection.Right;

            Viewport3D viewport = new Viewport3D();
            viewport.IsHitTestVisible = false;
            // Not contained, the turning faces may reach out of the presenter's bounds.
            viewport.ClipToBounds = contained;
            ModelVisual3D light = new ModelVisual3D { Content = new AmbientLight(Colors.White) };
            Model3DGroup faces = new Model3DGroup();
            viewport.Children.Add(light);
            viewport.Children.Add(new ModelVisual3D { Content = faces });

            AxisAngleRotation3D rotation = new AxisAngleRotation3D(horizontal ? new Vector3D(0, 1, 0) : new Vector3D(1, 0, 0), 0);
            RotateTransform3D rotate = new RotateTransform3D(rotation);
            TranslateTransform3D slide = new TranslateTransform3D();
            Transform3DGroup transform = new Transform3DGroup();
            transform.Children.Add(rotate);
            transform.Children.Add(slide);
            faces.Transform = transform;

            Brush oldBrush = oldContent == null ? null : new VisualBrush(oldContent);
            Brush newBrush = new VisualBrush(newContent);

            // The scene is laid out in pixels, x to the right and y downwards, the old face on
            // z = 0; it is (re)built whenever the presenter's size is known or changes.
            Action<Size> build = delegate(Size size)
            {
                double w = size.Width;
                double h = size.Height;
                if (w <= 0 || h <= 0)
                {
                    return;
                }
                double a = angle * Math.PI / 180;
                Point3D origin = new Point3D();
                Vector3D u = new Vector3D(w, 0, 0);
                Vector3D v = new Vector3D(0, h, 0);
                Point3D center;
                if (horizontal)
                {
                    u = direction == ENPRotateDirection.Left
                        ? new Vector3D(-w * Math.Cos(a), 0, w * Math.Sin(a))
                        : new Vector3D(-w * Math.Cos(a), 0, -w * Math.Sin(a));
                    origin = direction == ENPRotateDirection.Left ? new Point3D(w, 0, 0) : new Point3D(-u.X, 0, -u.Z);
                    center = contained
                        ? new Point3D(direction == ENPRotateDirection.Left ? w : 0, 0, 0)
                        : new Point3D(w / 2, 0, w / 2 * Math.Tan(a / 2));
                }
                else
                {
                    v = direction == ENPRotateDirection.Up
                        ? new Vector3D(0, -h * Math.Cos(a), h * Math.Sin(a))
                        : new Vector3D(0, -h * Math.Cos(a), -h * Math.Sin(a));
                    origin = direction == ENPRotateDirection.Up ? new Point3D(0, h, 0) : new Point3D(0, -v.Y, -v.Z);
                    center = contained
                        ? new Point3D(0, direction == ENPRotateDirection.Up ? h : 0, 0)
                        : new Point3D(0, h / 2, h / 2 * Math.Tan(a / 2));
                }
                rotate.CenterX = center.X;
                rotate.CenterY = center.Y;
                rotate.CenterZ = center.Z;

                faces.Children.Clear();
                if (oldBrush != null)
                {
                    faces.Children.Add(Face(new Point3D(), new Vector3D(w, 0, 0), new Vector3D(0, h, 0), oldBrush));
                }
                faces.Children.Add(Face(origin, u, v, newBrush));

                // The camera looks along +z with y pointing down, from where the z = 0 plane
                // just fills the view.
                double distance = w / 2 / Math.Tan(fieldOfView / 2 * Math.PI / 180);
                viewport.Camera = new PerspectiveCamera(new Point3D(w / 2, h / 2, -distance), new Vector3D(0, 0, 1), new Vector3D(0, -1, 0), fieldOfView);
            };
            viewport.SizeChanged += delegate(object sender, SizeChangedEventArgs e) { build(e.NewSize); };
            build(presenter.RenderSize);
            presenter.ShowOverlay(viewport);

            // Left and Down turn positively about their axis, Right and Up negatively.
            double turn = 180 - angle;
            if (direction == ENPRotateDirection.Right || direction == ENPRotateDirection.Up)
            {
                turn = -turn;
            }
            DoubleAnimation animation = new DoubleAnimation(0, turn, Duration);
            animation.AccelerationRatio = AccelerationRatio;
            animation.DecelerationRatio = DecelerationRatio;
            animation.Completed += delegate { EndTransition(presenter, viewport); };
            rotation.BeginAnimation(AxisAngleRotation3D.AngleProperty, animation);

            if (contained)
            {
                Size size = presenter.RenderSize;
                DoubleAnimation move = new DoubleAnimation(0, 0, Duration);
                move.AccelerationRatio = AccelerationRatio;
                move.DecelerationRatio = DecelerationRatio;
                switch (direction)
                {
                    case ENPRotateDirection.Left: move.To = -size.Width; break;
                    case ENPRotateDirection.Right: move.To = size.Width; break;
                    case ENPRotateDirection.Up: move.To = -size.Height; break;
                    default: move.To = size.Height; break;
                }
                slide.BeginAnimation(horizontal ? TranslateTransform3D.OffsetXProperty : TranslateTransform3D.OffsetYProperty, move);
            }
        }

        /// <summary>
        /// A face from origin along u (the content's width) and v (its height), seen from the
        /// side of v x u.
        /// </summary>
        private static GeometryModel3D Face(Point3D origin, Vector3D u, Vector3D v, Brush brush)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            mesh.Positions.Add(origin);
            mesh.Positions.Add(origin + u);
            mesh.Positions.Add(origin + u + v);
            mesh.Positions.Add(origin + v);
            mesh.TextureCoordinates.Add(new Point(0, 0));
            mesh.TextureCoordinates.Add(new Point(1, 0));
            mesh.TextureCoordinates.Add(new Point(1, 1));
            mesh.TextureCoordinates.Add(new Point(0, 1));
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(3);
            mesh.TriangleIndices.Add(2);
            return new GeometryModel3D(mesh, new DiffuseMaterial(brush));
        }
    }
}
