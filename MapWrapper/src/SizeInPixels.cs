/*
 * Holds a width and height as plain managed ints, copied from unsigned values or from a native
 * size, so it needs no disposal.
 */
using System.Runtime.InteropServices;

namespace MapWrapper {
    public class SizeInPixels {
        
        public int m_width;
        public int m_height;
        
        public SizeInPixels(SizeInPixels siz) {
            m_width = siz.m_width;
            m_height = siz.m_height;
        }
        
        public SizeInPixels(uint w, uint h) {
            m_width = (int)w;
            m_height = (int)h;
        }
        
        public unsafe SizeInPixels(ngeo.SizeInPixels* s) {
            m_width = (int)s->m_width;
            m_height = (int)s->m_height;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        public bool op_Equality(SizeInPixels anotherSize) {
            return m_width == anotherSize.m_width && m_height == anotherSize.m_height;
        }
    }
    
}
