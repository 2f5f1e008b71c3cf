namespace MapWrapper
{
    /// <summary>
    /// The wrapper's native listener. Its engine base comes first, so a Listener* is also the
    /// ngeo.FinderListener* that Finder hands to the engine, which records the results there.
    /// </summary>
    public struct Listener
    {
        public ngeo.FinderListener m_base;

        public bool done
        {
            get { return m_base.done(); }
        }

        public int num_results
        {
            get { return m_base.num_results(); }
        }

        public void reset()
        {
            m_base.reset();
        }

        public void Dispose()
        {
            m_base.Dispose();
        }
    }
}
