/*
 * Extends the WinForms tree view by feeding tree-view messages straight into its own window
 * procedure. When the control becomes visible it asks for double buffering. The checkbox methods
 * write a TVITEM into unmanaged memory and send TVM_SETITEM to clear or set the state-image bits
 * that draw the checkbox. WndProc intercepts a few messages: it suppresses one, makes a node's
 * label invisible while that node is being edited, and raises DoubleClick without default
 * handling. EditControl wraps the native label editor's window in a TextBox.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;

namespace MailClient.UI.Controls
{
	public class TreeViewEx : TreeView
	{
		#region NativeMethods

		internal static class NativeMethods
		{
			/// <summary>
			/// TV_FIRST is declared on the next line; C# resolves const fields regardless of
			/// declaration order, so this evaluates to 0x1100 + 63.
			/// </summary>
			public const int TVM_SETITEM = TV_FIRST + 63;
			public const int TV_FIRST = 0x1100;
			public const int TVM_SETEXTENDEDSTYLE = TV_FIRST + 44;
			public const int TVS_EX_DOUBLEBUFFER = 0x0004;
			public const int TVIF_STATE = 0x8;
			public const int TVIS_STATEIMAGEMASK = 0xF000;

			[StructLayout(LayoutKind.Sequential)]
			public class NMTVCUSTOMDRAW
			{
				public NMCUSTOMDRAW nmcd;
				public int clrText;
				public int clrTextBk;
				public int iLevel;
			}

			public struct NMCUSTOMDRAW
			{
				public NMHDR nmcd;
				public int dwDrawStage;
				public IntPtr hdc;
				public RECT rc;
				public IntPtr dwItemSpec;
				public int uItemState;
				public IntPtr lItemlParam;
			}
			
			public struct NMHDR
			{
				public IntPtr hwndFrom;
				public IntPtr idFrom;
				public int code;
			}

			public struct RECT
			{
				public int left;
				public int top;
				public int right;
				public int bottom;
			}
			public struct TVITEM
			{
				public int mask;
				public IntPtr hItem;
				public int state;
				public int stateMask;
				[MarshalAs(UnmanagedType.LPTStr)]
				public string lpszText;
				public int cchTextMax;
				public int iImage;
				public int iSelectedImage;
				public int cChildren;
				public IntPtr lParam;
			}
		}
		#endregion

		#region Declarations

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		private const int WM_LBUTTONDBLCLK = 0x0203;

		#endregion

		private MethodInfo nodeFromHandle = null;

		public TreeViewEx()
		{
			// A reflection lookup of a non-public TreeView method that maps a native item handle
			// to its TreeNode. If it is not found, this stays null and WndProc skips the
			// custom-draw branch.
			nodeFromHandle = typeof(TreeView).GetMethod("NodeFromHandle", BindingFlags.Instance | BindingFlags.NonPublic);
		}
		protected override void OnVisibleChanged(EventArgs e)
		{
			// The style is re-sent each time the control becomes visible. Reading Handle creates
			// the native window if it does not exist yet.
			if (Visible)
			{
				Message m = new Message();
				m.HWnd = Handle;
				m.Msg = NativeMethods.TVM_SETEXTENDEDSTYLE;
				m.WParam = IntPtr.Zero;
				m.LParam = (IntPtr)NativeMethods.TVS_EX_DOUBLEBUFFER;
				WndProc(ref m);
			}

			base.OnVisibleChanged(e);
		}

		public void HideCheckbox(TreeNode node)
		{
			NativeMethods.TVITEM tvItem = new NativeMethods.TVITEM();
			tvItem.hItem = node.Handle;
			tvItem.mask = NativeMethods.TVIF_STATE;
			tvItem.stateMask = NativeMethods.TVIS_STATEIMAGEMASK;					
			// With stateMask limited to the state-image bits, a state of 0 selects no state image,
			// so the node draws no checkbox.
			tvItem.state = 0;

			// The block is freed right after WndProc returns, because the message is handled
			// synchronously within that call.
			IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(tvItem));
			Marshal.StructureToPtr(tvItem, lParam, false);
		
			Message m = new Message();
			m.HWnd = Handle;
			m.Msg = NativeMethods.TVM_SETITEM;
			m.WParam = IntPtr.Zero;
			m.LParam = lParam;
			WndProc(ref m);
			Marshal.FreeHGlobal(lParam);
		}

		public void ShowCheckbox(TreeNode node)
		{
			NativeMethods.TVITEM tvItem = new NativeMethods.TVITEM();
			tvItem.hItem = node.Handle;
			tvItem.mask = NativeMethods.TVIF_STATE;
			tvItem.stateMask = NativeMethods.TVIS_STATEIMAGEMASK;					
			// The state-image index sits in bits 12–15, so 0x1000 >> 12 = 1, which selects the
			// first state image.
			tvItem.state = 0x1000;

			IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(tvItem));
			Marshal.StructureToPtr(tvItem, lParam, false);

			Message m = new Message();
			m.HWnd = Handle;
			m.Msg = NativeMethods.TVM_SETITEM;
			m.WParam = IntPtr.Zero;
			m.LParam = lParam;
			WndProc(ref m);	
			Marshal.FreeHGlobal(lParam);
		}

		public void HideFirstLevelCheckboxes()
		{
			// Only the root Nodes collection is walked, so child nodes keep their checkboxes.
			for (int i=0; i<Nodes.Count; i++)
			{
				TreeNode n = Nodes[i];
				if (n.Parent == null)
				{
					HideCheckbox(n);	
				}			
			}
		}
		protected override void WndProc(ref Message messg)
		{
			if (0x0014 == messg.Msg)
			{
				// Message 0x0014 is turned into message 0 before it reaches base.WndProc, so its
				// default handling never runs.
				messg.Msg = 0x0000;
			}
			else if (messg.Msg == 0x204E)
			{
				NativeMethods.NMHDR nm = (NativeMethods.NMHDR)messg.GetLParam(typeof(NativeMethods.NMHDR));
				if (nm.code == unchecked((int)0xfffffff4))
				{
					NativeMethods.NMTVCUSTOMDRAW customDraw = (NativeMethods.NMTVCUSTOMDRAW)messg.GetLParam(typeof(NativeMethods.NMTVCUSTOMDRAW));

					if ((customDraw.nmcd.dwDrawStage == (int)(unchecked((int)0x10001))) && (nodeFromHandle != null))
					{
						TreeNode n = (TreeNode)nodeFromHandle.Invoke(this, new object[] {customDraw.nmcd.dwItemSpec});

						if (n != null && n.IsEditing)
						{
							// Text and background get the same color, so the label of the node
							// being edited is drawn invisibly behind the edit box.
							customDraw.clrText = customDraw.clrTextBk = this.BackColor.ToArgb() & 0x00FFFFFF;
							Marshal.StructureToPtr(customDraw, messg.LParam, false);
						
							messg.Result = (IntPtr)(unchecked( (0x2L) | (0x10L) ));
							// Returning here keeps base.WndProc from overwriting the Result and
							// the rewritten structure.
							return;
						}
					}
				}
			}
			else if (messg.Msg == WM_LBUTTONDBLCLK)
			{
				// Returning without calling base means the control's default double-click handling
				// never runs; only the DoubleClick event fires.
				this.OnDoubleClick(EventArgs.Empty);
				return;
			}

			base.WndProc(ref messg);		
		}

		public TextBox EditControl
		{
			get
			{
				Message m = new Message();
				m.HWnd = Handle;	
				m.Msg = 0x110F; //TVM_GETEDITCONTROL;
				WndProc(ref m);
				// A zero result means no label edit is in progress.
				if (m.Result == IntPtr.Zero)
				{
					return null;
				}
				else
				{
					// Each read of EditControl creates a new wrapper around the same native
					// handle.
					return new TreeViewEx.NativeTextBox(m.Result);
				}
			}
		}
		
		private class NativeTextBox : TextBox
		{
			/// <summary>
			/// Attaches the existing native edit window instead of creating a new one.
			/// </summary>
			public NativeTextBox(IntPtr handle)
			{
				((NativeWindow)base.WindowTarget).AssignHandle(handle);
			}
		}
	}
}
