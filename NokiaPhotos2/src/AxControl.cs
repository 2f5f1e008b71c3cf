/*
 * Wraps an ActiveX control, picked by a CLSID string, in a WinForms UserControl. The constructor
 * stores the CLSID and builds an AxHost subclass for it. That host is added as a child control and
 * resized to this control's width and height once at setup and again on every Resize.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using System.ComponentModel;

namespace Nokia.NokiaPhotos
{
	/// <summary>
	/// AxControlHost class
	/// </summary>
	internal class AxControlHost : AxHost
	{
		#region Constructor

		/// <summary>
		/// AxHost's constructor is protected, so this subclass exists only to pass the CLSID
		/// through to it.
		/// </summary>
		public AxControlHost(string strCLSID):base(strCLSID)
		{
		}

		#endregion
	}

	/// <summary>
	/// AxControl class
	/// </summary>
	public class AxControl : UserControl
	{
		#region Constructor

		public AxControl(string strCLSID)
		{
			clsid = strCLSID;
			// The CLSID is stored first, so ClassId is already set while the host is being built.
			InitializeComponent(clsid);
		}

		#endregion

		#region Data Members

		private AxControlHost m_axCtrl;
		public string ClassId
		{
			get { return clsid; }
		}

		private string clsid = null;
		private System.ComponentModel.Container components;
		#endregion

		#region Methods

		/// <summary>
		/// Returns the host built in the constructor, so it is not null after construction.
		/// </summary>
		public AxHost GetAxHost()
		{
			return m_axCtrl;
		}
		#endregion

		#region Dispose

		// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent(string strCLSID)
        {
#pragma warning disable 219
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AxControl));
#pragma warning restore 219

            //
            // m_axCtrl
            //
            m_axCtrl = new AxControlHost(strCLSID);
            ((System.ComponentModel.ISupportInitialize)(m_axCtrl)).BeginInit();
            this.SuspendLayout();
            m_axCtrl.Enabled = true;
            m_axCtrl.Name = "axCtrl";
            m_axCtrl.TabIndex = 0;
            this.Controls.Add(m_axCtrl);
            //
            // AxControl
            //
            this.Name = "AxControl";
            ((System.ComponentModel.ISupportInitialize)(m_axCtrl)).EndInit();
            this.Resize += new System.EventHandler(AxForm_Resize);
            this.ResumeLayout(false);

            OnResize();
        }
		#endregion

		#region Event Handlers

		/// <summary>
		/// Process Resize event
		/// </summary>
        private void OnResize()
        {
            // Called once at the end of InitializeComponent and then from every Resize event.
            m_axCtrl.Width = this.Width;
            m_axCtrl.Height = this.Height;
        }

		private void AxForm_Resize(object sender, System.EventArgs e)
		{
			OnResize();
		}
		#endregion
	}
}
