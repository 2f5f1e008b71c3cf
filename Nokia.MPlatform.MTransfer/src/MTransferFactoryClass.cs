/*
 * Collects transfers from every enumerator class listed under the transfers key. The current-user
 * hive is read first, then the local-machine hive. GetTransfers walks each subkey name as a CLSID.
 * Enumerator creates one instance per CLSID, or reuses the one it made before. CreateRegistered
 * resolves that CLSID to a .NET type through the InprocServer32 Class and Assembly values. Cached
 * enumerators live as long as the factory, and each one that raises OnEvent is hooked up once,
 * when it is created. Cancel sets a flag that GetTransfers clears on entry and checks before each
 * CLSID.
 */
namespace Nokia.MPlatform.MTransfer
{
    using Nokia.MPlatform.MItems;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A plain class (no COM here). GetTransfers asks every registered transfer enumerator
    /// (Software\Nokia\MPlatform\Transfers\{CLSID}, with the class found as regasm records it
    /// under Software\Classes\CLSID\{CLSID}\InprocServer32) for its transfers.
    /// Events are raised through IMEventListener_Event, among them the enumerators' device events.
    /// </summary>
    [Guid("65DE03EA-179B-4C38-8601-D46F23A99AB0"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0")]
    public class MTransferFactoryClass : IMTransferFactory, MTransferFactory, IMEventListener_Event
    {
        private const string TransfersKey = "Software\\Nokia\\MPlatform\\Transfers";

        /// <summary>
        /// Set by Cancel and reset at the start of every GetTransfers call, so a cancel issued
        /// before the call starts has no effect on it.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Keyed by the subkey name exactly as read from the registry. A null result is cached too,
        /// so a CLSID that could not be created is not looked up again.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, object> _enumerators = new System.Collections.Generic.Dictionary<string, object>();

        public event IMEventListener_OnEventEventHandler OnEvent;

        public virtual void Cancel([Optional] object nFlags)
        {
            _cancelled = true;
        }

        public virtual MEnum GetTransfers(MItem piConfig, [Optional] object nFlags)
        {
            _cancelled = false;
            MEnum result = new MEnumClass();
            // A CLSID listed in both hives is visited in both passes and gets the same cached
            // enumerator each time.
            foreach (Microsoft.Win32.RegistryKey root in new Microsoft.Win32.RegistryKey[] { Microsoft.Win32.Registry.CurrentUser, Microsoft.Win32.Registry.LocalMachine })
            {
                using (Microsoft.Win32.RegistryKey transfers = root.OpenSubKey(TransfersKey))
                {
                    if (transfers == null)
                        continue;
                    foreach (string clsid in transfers.GetSubKeyNames())
                    {
                        // Checked before each CLSID, so a cancel returns the transfers already
                        // gathered rather than an empty set.
                        if (_cancelled)
                            return result;
                        // Entries that resolve to null, or to an object without IMTransferEnum,
                        // add nothing.
                        IMTransferEnum transferEnum = Enumerator(clsid) as IMTransferEnum;
                        if (transferEnum != null)
                            result.AddAll(transferEnum.GetTransfers(piConfig));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// One enumerator per registered class; the device arrival and removal events an
        /// enumerator raises (TRANSFER_EVENT_PROPERTY_DEVICE) reach this factory's listeners.
        /// </summary>
        private object Enumerator(string clsid)
        {
            object created;
            if (!_enumerators.TryGetValue(clsid, out created))
            {
                // Stored before the event hookup, so the forwarding handler is attached at most
                // once per CLSID.
                _enumerators[clsid] = created = CreateRegistered(clsid);
                IMEventListener_Event events = created as IMEventListener_Event;
                if (events != null)
                    events.OnEvent += e => { IMEventListener_OnEventEventHandler h = OnEvent; if (h != null) h(e); };
            }
            return created;
        }

        private static object CreateRegistered(string clsid)
        {
            foreach (Microsoft.Win32.RegistryKey root in new Microsoft.Win32.RegistryKey[] { Microsoft.Win32.Registry.CurrentUser, Microsoft.Win32.Registry.LocalMachine })
            {
                using (Microsoft.Win32.RegistryKey server = root.OpenSubKey("Software\\Classes\\CLSID\\" + clsid + "\\InprocServer32"))
                {
                    // A missing key or Class value moves on to the next hive instead of failing.
                    string className = server == null ? null : server.GetValue("Class") as string;
                    if (className == null)
                        continue;
                    // Builds an assembly-qualified name, for example "Ns.Type, Asm". This overload
                    // of Type.GetType returns null when it cannot resolve the name, and the search
                    // then continues with the next hive.
                    System.Type type = System.Type.GetType(className + ", " + server.GetValue("Assembly"));
                    if (type != null)
                        return Activator.CreateInstance(type, true);
                }
            }
            return null;
        }
    }
}
