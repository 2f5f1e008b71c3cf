/*
 * Saves a window's maximized flag, position and size when it closes and restores them when it is
 * next initialized, through four abstract storage hooks. Each event handler calls StartPersist,
 * then ReadValue or WriteValue, and finally EndPersist, which runs even after an early return or
 * an exception. One subclass stores the values under a current-user registry key, and the other
 * stores nothing.
 */
using System.Windows;
using Microsoft.Win32;

namespace Nokia.ElneBex.UI
{
    /// <summary>
    /// Provides for remembering last size and position of specified window
    /// </summary>
    public abstract class WindowStartPosController
    {
        /// <summary>
        /// Reading and writing share these value names, so renaming one loses data that was already
        /// saved.
        /// </summary>
        protected const string valX = "X";
        protected const string valY = "Y";
        protected const string valCX = "CX";
        protected const string valCY = "CY";
        protected const string valMax = "Max";
        protected Window wndMain;

        /// <summary>
        /// Returns false to skip the whole pass, and bWrite tells whether the pass saves or
        /// restores.
        /// </summary>
        protected abstract bool StartPersist(bool bWrite);
        protected abstract void EndPersist(bool bWrite);
        protected abstract int? ReadValue(string valName);
        protected abstract void WriteValue(string valName, int value);

        /// <summary>
        /// The controller must be created before the window raises Initialized, or the saved
        /// placement is never applied.
        /// </summary>
        protected WindowStartPosController(Window wndMain)
        {
            this.wndMain = wndMain;
            wndMain.Initialized += 
                new System.EventHandler(wndMain_Initialized);
            wndMain.Closed += new System.EventHandler(wndMain_Closed);
        }

        void wndMain_Initialized(object sender, System.EventArgs e)
        {
            try
            {
                if (false == StartPersist(false))
                    return;

                // A missing Max value means nothing has been saved yet, so the window keeps its
                // own placement.
                int? maximized = ReadValue(valMax);
                if (maximized == null)
                    return;
                // When the window is maximized, the saved position and size are not applied.
                if (maximized.Value != 0)
                {
                    if (wndMain is OviWindowBase)
                    {
                        (wndMain as OviWindowBase).CustomWindowState = WindowState.Maximized;
                    }
                    else
                    {
                        wndMain.WindowState = WindowState.Maximized;
                    }
                    return;
                }

                int? x = ReadValue(valX);
                int? y = ReadValue(valY);
                int? cx = ReadValue(valCX);
                int? cy = ReadValue(valCY);

                // Manual makes the saved Left and Top take effect instead of any startup location
                // set on the window.
                wndMain.WindowStartupLocation = WindowStartupLocation.Manual;
                
                // Each value is applied only if it was stored, so a partial save restores only
                // what it has.
                if (x != null)
                    wndMain.Left = x.Value;
                if (y != null)
                    wndMain.Top = y.Value;
                if (cx != null)
                    wndMain.Width = cx.Value;
                if (cy != null)
                    wndMain.Height = cy.Value;
            }
            finally
            {
                // always close
                EndPersist(false);
            }
        }

        void wndMain_Closed(object sender, System.EventArgs e)
        {
            try
            {

            if (false == StartPersist(true))
                return;

            WindowState? state;
                if (wndMain is OviWindowBase)
                {
                    state = (wndMain as OviWindowBase).CustomWindowState;
                }
                else
                {
                    state = wndMain.WindowState;
                }
            // A minimized window writes nothing, so the values from the last normal or maximized
            // close remain.
            if (state == WindowState.Minimized)
                return;

            // For example, a maximized window writes Max=1 and stops, while a normal one writes
            // Max=0 followed by its bounds.
            int maximized = state == WindowState.Maximized ? 1 : 0;
            WriteValue(valMax, maximized);

            if (maximized != 0)
                return;

            // Left, Top, Width or Height can be NaN if never set, and the casts truncate, so 100.7
            // is stored as 100.
            if (false == double.IsNaN(wndMain.Left))
                WriteValue(valX, (int)wndMain.Left);
            if (false == double.IsNaN(wndMain.Top))
                WriteValue(valY, (int)wndMain.Top);
            if (false == double.IsNaN(wndMain.Width))
                WriteValue(valCX, (int)wndMain.Width);
            if (false == double.IsNaN(wndMain.Height))
                WriteValue(valCY, (int)wndMain.Height);

            }
            finally
            {
                // always close
                EndPersist(true);
            }
        }
    }

    /// <summary>
    /// Remembers in registry
    /// </summary>
    public class WindowStartPosControllerReg : WindowStartPosController
    {
        protected string regKey;
        /// <summary>
        /// Holds the key for the current pass; StartPersist sets it, and ReadValue and WriteValue
        /// assume it is not null.
        /// </summary>
        protected RegistryKey key;

        public WindowStartPosControllerReg(Window wndMain, string regKey)
            : base(wndMain)
        {
            this.regKey = regKey;
        }

        protected override bool StartPersist(bool bWrite)
        {

            key = Registry.CurrentUser.OpenSubKey(regKey, bWrite);
            if (key != null)
                return true;

            // When restoring, an absent key means nothing was saved; when saving, the key is
            // created.
            if (false == bWrite)
            {
                // no key and reading
                return false;
            }

            // write - create key
            key = Registry.CurrentUser.CreateSubKey(regKey);
            return key != null;
        }

        protected override void EndPersist(bool bWrite)
        {
            if (key != null)
            {
                key.Close();
                // Cleared so that a later pass cannot reuse a closed key.
                key = null;
            }
        }

        protected override int? ReadValue(string valName)
        {
            object value = key.GetValue(valName);
            // An absent value yields null, and an int written by WriteValue unboxes back to its
            // number.
            return (int?)value;
        }

        protected override void WriteValue(string valName, int value)
        {
            key.SetValue(valName, value);
        }
    }

    /// <summary>
    /// Placeholder for remembering in XML; persists nothing
    /// </summary>
    public class WindowStartPosControllerXML : WindowStartPosController
    {
        protected string xmlFile;

        public WindowStartPosControllerXML(Window wndMain, string xmlFile)
            : base(wndMain)
        {
            this.xmlFile = xmlFile;
        }

        /// <summary>
        /// Returning false makes both handlers stop at once, so no placement is saved or restored.
        /// </summary>
        protected override bool StartPersist(bool bWrite)
        {
            return false;
        }

        protected override void EndPersist(bool bWrite)
        {
        }

        protected override int? ReadValue(string valName)
        {
            return null;
        }

        protected override void WriteValue(string valName, int value)
        {
        }
    }
}
