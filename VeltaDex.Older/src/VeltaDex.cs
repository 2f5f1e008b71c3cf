/*
 * Declares the managed side of a COM plugin control: a class and an interface whose members map to
 * dispatch IDs 1 to 5, an event provider that holds a connection point, and a sink helper that
 * carries a subscription cookie. Method calls on the class go straight to the COM object. For
 * events, the provider looks up the connection point in Init and, on cleanup, unadvises the cookie
 * of each stored helper.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System;
using System.Collections;
using System.Runtime.InteropServices.ComTypes;

namespace VeltaDex
{
	/// <summary>
	/// Every method here is an extern internal call, so the runtime forwards it to the COM object
	/// and there is no managed body.
	/// </summary>
	[Guid("34F35869-6A41-4723-820A-56837E0AB0B8"), ComSourceInterfaces("VeltaDex._IMVPluginCompCtrlEvents\0\0"), ClassInterface(ClassInterfaceType.None), TypeLibType(((short)34)), ComImport()]
	public class MVPluginCompCtrlClass : IMVPluginCompCtrl, MVPluginCompCtrl, _IMVPluginCompCtrlEvents_Event
	{
		// Methods
		[MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
		public virtual extern void Open([In] uint hWndParent);
		 
		[MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
		public virtual extern void Close();
		 
		[MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
		public virtual extern void AddVisualSource([In, MarshalAs(UnmanagedType.BStr)] string bstrFileName, [In] int lFileType);
		 
		[MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
		public virtual extern int GetCountOutputFile();
		 
		[MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetOutputFile([In] int lIndex);
	}
	
	[Guid("A8B4A6D9-C6DD-4D3D-9D96-F50965457282"), ComImport(), TypeLibType(((short)4288))]
	public interface IMVPluginCompCtrl
	{
		[MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
		void Open([In] uint hWndParent);
		 
		[MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
		void Close();
		 
		[MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
		void AddVisualSource([In, MarshalAs(UnmanagedType.BStr)] string bstrFileName, [In] int lFileType);
		 
		[MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
		int GetCountOutputFile();
		 
		[MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetOutputFile([In] int lIndex);
	}
	
	internal sealed partial class _IMVPluginCompCtrlEvents_EventProvider : _IMVPluginCompCtrlEvents_Event, IDisposable
	{
		// Fields
		private IConnectionPointContainer m_ConnectionPointContainer;
		private ArrayList m_aEventSinkHelpers;
		private IConnectionPoint m_ConnectionPoint;
		
		// Methods
		private void Init()
		{
			IConnectionPoint pCP = null;
			// The connection point is found by the interface ID built from these bytes, and Init
			// then starts an empty list of sink helpers.
			Guid refiid = new Guid(new byte[] { 162, 230, 161, 146, 231, 59, 241, 73, 182, 164, 88, 27, 225, 204, 204, 214 });
			this.m_ConnectionPointContainer.FindConnectionPoint(ref refiid, out pCP);
			this.m_ConnectionPoint = (IConnectionPoint) pCP;
			this.m_aEventSinkHelpers = new ArrayList();
		}
		 
		public _IMVPluginCompCtrlEvents_EventProvider(object container)
		{
			// The cast throws if the container does not implement IConnectionPointContainer, so a
			// wrong object fails when the provider is constructed.
			this.m_ConnectionPointContainer = (IConnectionPointContainer) container;
		}
		 
		public void Dispose()
		{
			this.Cleanup();
			GC.SuppressFinalize(this);
		}
		 
		private void Cleanup()
		{
			// A null connection point means Init never ran or Cleanup already finished, so calling
			// Dispose again does nothing.
			if (this.m_ConnectionPoint == null)
			{
				return;
			}
			foreach (_IMVPluginCompCtrlEvents_SinkHelper helper in this.m_aEventSinkHelpers)
			{
				// Each cookie is unadvised before the connection point is released, because a
				// cookie only has meaning on that connection point.
				this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
			}
			Marshal.ReleaseComObject(this.m_ConnectionPoint);
			this.m_ConnectionPoint = null;
			this.m_aEventSinkHelpers = null;
		}
	}
	
	[TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
	public sealed class _IMVPluginCompCtrlEvents_SinkHelper : _IMVPluginCompCtrlEvents
	{
		// Fields
		public int m_dwCookie;
		
		// Methods
		internal _IMVPluginCompCtrlEvents_SinkHelper()
		{
			// The cookie stays zero until something assigns it, and Cleanup passes whatever value
			// the field holds to Unadvise.
			this.m_dwCookie = 0;
		}
	}
}
