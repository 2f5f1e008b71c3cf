// Stand-in for the native DirectX slideshow view CLBSlideshowView, its window and the Win32 window
// calls that NPSlideshowLib (034) makes on it. Plain: the view keeps the play order and steps to the
// next picture on idle once a picture has been up for its time; nothing is drawn. The view is an
// unmanaged struct (the wrapper holds a CLBSlideshowView*); its window state lives in a managed
// table keyed by the window handle.
using System;
using System.Collections.Generic;

internal sealed class SlideshowWindow
{
    public static readonly Dictionary<IntPtr, SlideshowWindow> Windows = new Dictionary<IntPtr, SlideshowWindow>();
    private static int s_next;

    public List<string> Order = new List<string>();
    public int Current;
    public bool Visible;
    public DateTime Since;

    public static IntPtr Create()
    {
        lock (Windows)
        {
            IntPtr hwnd = (IntPtr)(++s_next);
            Windows[hwnd] = new SlideshowWindow();
            return hwnd;
        }
    }

    /// <summary>A destroyed window is no longer found.</summary>
    public static SlideshowWindow Find(IntPtr hwnd)
    {
        lock (Windows)
        {
            SlideshowWindow window;
            return Windows.TryGetValue(hwnd, out window) ? window : null;
        }
    }
}

public struct CLBSlideshowView
{
    /// <summary>How long one picture stays up.</summary>
    public static readonly TimeSpan PictureTime = TimeSpan.FromSeconds(5);

    public IntPtr m_hwnd;

    /// <summary>Creates the view's window, hidden.</summary>
    public CLBSlideshowView()
    {
        m_hwnd = SlideshowWindow.Create();
    }

    /// <summary>
    /// Sets the play order: the items in the given order, or shuffled; the show starts at
    /// startGuid when it is one of them. The stand-in loads no pictures and knows no events.
    /// </summary>
    public void Init(List<string> guids, bool startAtCurrentEvent, string startGuid, bool shuffle)
    {
        SlideshowWindow window = SlideshowWindow.Find(m_hwnd);
        List<string> order = new List<string>(guids);
        if (shuffle)
        {
            Random random = new Random();
            for (int i = order.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                string swap = order[i];
                order[i] = order[j];
                order[j] = swap;
            }
        }
        window.Order = order;
        window.Current = Math.Max(0, order.IndexOf(startGuid));
        window.Since = DateTime.Now;
    }

    /// <summary>
    /// While the window is shown: moves to the next picture when the current one's time is up and
    /// asks to be called again; after the last picture the show ends and the window is hidden.
    /// </summary>
    public bool OnIdle()
    {
        SlideshowWindow window = SlideshowWindow.Find(m_hwnd);
        if (window == null || !window.Visible)
            return false;
        if (DateTime.Now - window.Since >= PictureTime)
        {
            window.Current++;
            window.Since = DateTime.Now;
        }
        if (window.Current >= window.Order.Count)
        {
            window.Visible = false;
            return false;
        }
        return true;
    }

    /// <summary>Lets go of the items the view holds; the window stays.</summary>
    public void Clear()
    {
        SlideshowWindow window = SlideshowWindow.Find(m_hwnd);
        if (window != null)
        {
            window.Order = new List<string>();
            window.Current = 0;
        }
    }

    public void Dispose()
    {
        lock (SlideshowWindow.Windows)
            SlideshowWindow.Windows.Remove(m_hwnd);
    }
}

public static class TASlideshowViewHelper
{
    public static unsafe bool OnIdle(CLBSlideshowView* view)
    {
        return view->OnIdle();
    }
}

/// <summary>The Win32 window calls, on the view's window.</summary>
public static class Native
{
    public const int SW_HIDE = 0;

    /// <summary>Showing the window (re)starts the current picture's time.</summary>
    public static void ShowWindow(IntPtr hwnd, int nCmdShow)
    {
        SlideshowWindow window = SlideshowWindow.Find(hwnd);
        if (window != null)
        {
            window.Visible = nCmdShow != SW_HIDE;
            window.Since = DateTime.Now;
        }
    }

    /// <summary>The stand-in window takes no keyboard input, so focus changes nothing.</summary>
    public static void SetFocus(IntPtr hwnd)
    {
    }

    public static void DestroyWindow(IntPtr hwnd)
    {
        lock (SlideshowWindow.Windows)
            SlideshowWindow.Windows.Remove(hwnd);
    }
}
