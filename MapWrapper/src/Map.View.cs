namespace MapWrapper
{
    public partial class Map
    {
        /// <summary>
        /// Centres the map on the point. IGNORE_SCALE and IGNORE_ORIENTATION keep the current
        /// values.
        /// </summary>
        public unsafe void move_to(GeoCoordinates center, Movement animate, uint scale, int orientation)
        {
            m_map->move_to(center.geoCoordinates, (ngeo.Map.MOVEMENT)animate, scale, orientation);
        }

        /// <summary>
        /// Centres the map on the place under the view pixel.
        /// </summary>
        public void move_to(PixelCoordinates pixel, Movement animate, uint scale, int orientation)
        {
            using (GeoCoordinates center = to_geo(pixel))
            {
                move_to(center, animate, scale, orientation);
            }
        }

        /// <summary>
        /// The view pixel of a place at the current centre and scale; the view's top-left pixel is
        /// (0, 0). The caller owns the result.
        /// </summary>
        public unsafe PixelCoordinates to_pixel(GeoCoordinates geo)
        {
            ngeo.PixelCoordinates pixel = m_map->to_pixel(geo.geoCoordinates);
            return new PixelCoordinates(&pixel);
        }

        /// <summary>
        /// The place under a view pixel. The caller owns the result.
        /// </summary>
        public unsafe GeoCoordinates to_geo(PixelCoordinates pixel)
        {
            ngeo.GeoCoordinates geo = m_map->to_geo(pixel.pixelCoordinates);
            return new GeoCoordinates(&geo);
        }

        public unsafe GeoCoordinates center
        {
            get
            {
                ngeo.GeoCoordinates geo = m_map->center();
                return new GeoCoordinates(&geo);
            }
        }

        public unsafe string view_copyright
        {
            get { return EncodingHelpers.DefaultBytesToString(m_map->view_copyright()); }
        }

        /// <summary>
        /// Shows or hides one category of places (a PlaceCategories value).
        /// </summary>
        public unsafe void display_pois(bool show, int category)
        {
            m_map->display_pois(show, category);
        }

        /// <summary>
        /// Renders the current view into the render buffer, which also gives the engine the view
        /// size for to_pixel and to_geo.
        /// </summary>
        public unsafe void draw()
        {
            fixed (byte* pixels = m_pixbuf)
            {
                ngeo.RenderBuffer buffer = new ngeo.RenderBuffer(pixels, (uint)m_nWidth, (uint)m_nHeight,
                    (uint)(m_BPP * m_nWidth), ngeo.RenderBuffer.PixelFormat.PIXEL_BGRA);
                m_map->draw(&buffer);
            }
        }
    }
}
