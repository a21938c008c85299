/*
 * Shows the service-discovery tree of a local Jabber account chosen in a combo box, and lets the
 * user register or unregister with a service, refresh it, add it as a contact or show its profile.
 * Picking an account rebuilds the tree from the account's root service and asks for its child
 * services. The tree fills in as ChildServicesRetrieved events arrive, and deeper levels are
 * loaded when a node is first expanded. Each service shown has this form's handler attached, and
 * the handler is removed before its node is discarded or the form closes. The nodesLock field
 * wraps tree edits and walks.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using MailClient.Jabber;
using MailClient.Accounts;
using MailClient.IM;
using MailClient.Contact;
using MailClient.UI.IM;

namespace MailClient.UI.Forms
{
	public class FormIMServiceDiscovery : ThemeForm
	{
		/// <summary>
		/// Tree node bound to one JabberService. While ChildrenLoaded is false,
		/// findServiceRecursively and unregisterEventsRecursively do not descend into this node's
		/// Nodes.
		/// </summary>
		class ServiceTreeNode: TreeNode
		{
			private JabberService service;
			/// <summary>
			/// Set to true only by treeViewServices_BeforeExpand, after real child nodes have
			/// replaced whatever the node held before.
			/// </summary>
			private bool childrenLoaded;

			#region Properties

			public ServiceTreeNode(JabberService service)
			{
				this.service = service;
				childrenLoaded = false;
				// The text is "Name (JID)". refreshNodeProperties writes the same format, so the
				// two must change together.
				Text = string.Format("{0} ({1})", service.Name, service.JID.ToString());
			}

			public JabberService Service
			{
				get
				{
					return service;
				}
			}

			public bool ChildrenLoaded
			{
				get
				{
					return childrenLoaded;
				}
				set
				{
					childrenLoaded = value;
				}
			}

			#endregion
		}

		#region Designer Variables

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
		private System.Windows.Forms.Label labelProfile;
		private System.Windows.Forms.ComboBox comboAccounts;
		private System.Windows.Forms.GroupBox groupBoxTransports;
		private System.Windows.Forms.TableLayoutPanel tableLayoutSaveCancel;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.ImageList imageListServiceIcons;
		private System.Windows.Forms.Button buttonRegister;
		private MailClient.UI.Controls.TreeViewEx treeViewServices;
		private System.Windows.Forms.Button buttonUnregister;
		private System.Windows.Forms.Button buttonRefresh;
		private System.Windows.Forms.ContextMenuStrip contextMenuServices;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Refresh;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Register;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_Unregister;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_VCard;
		private System.Windows.Forms.ToolStripMenuItem menuItem_Context_AddToRoster;
		#endregion

		/// <summary>
		/// The account whose tree is shown, set on every combo selection change. Every action below
		/// goes through its JabberManager.
		/// </summary>
		private JabberAccount currentAccount;

		/// <summary>
		/// A bold copy of the designer font, made the tree's own font. Node fonts are derived from
		/// it in createTreeNode and refreshNodeProperties.
		/// </summary>
		private Font fontBold;

		/// <summary>
		/// Monitor locks are reentrant, so helpers that lock it again while it is already held on
		/// the same thread do not deadlock, for example addServiceNodes called from
		/// serviceNode_ChildServicesRetrieved.
		/// </summary>
		private object nodesLock;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormIMServiceDiscovery));
			this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.labelProfile = new System.Windows.Forms.Label();
			this.comboAccounts = new System.Windows.Forms.ComboBox();
			this.groupBoxTransports = new System.Windows.Forms.GroupBox();
			this.buttonRefresh = new System.Windows.Forms.Button();
			this.buttonUnregister = new System.Windows.Forms.Button();
			this.buttonRegister = new System.Windows.Forms.Button();
			this.treeViewServices = new MailClient.UI.Controls.TreeViewEx();
			this.contextMenuServices = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuItem_Context_Refresh = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Register = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_Unregister = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_AddToRoster = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItem_Context_VCard = new System.Windows.Forms.ToolStripMenuItem();
			this.imageListServiceIcons = new System.Windows.Forms.ImageList(this.components);
			this.tableLayoutSaveCancel = new System.Windows.Forms.TableLayoutPanel();
			this.buttonClose = new System.Windows.Forms.Button();
			this.flowLayoutPanel.SuspendLayout();
			this.groupBoxTransports.SuspendLayout();
			this.contextMenuServices.SuspendLayout();
			this.SuspendLayout();
			//
			// flowLayoutPanel
			//
			this.flowLayoutPanel.Controls.Add(this.labelProfile);
			this.flowLayoutPanel.Controls.Add(this.comboAccounts);
			resources.ApplyResources(this.flowLayoutPanel, "flowLayoutPanel");
			this.flowLayoutPanel.Name = "flowLayoutPanel";
			//
			// labelProfile
			//
			resources.ApplyResources(this.labelProfile, "labelProfile");
			this.labelProfile.Name = "labelProfile";
			//
			// comboAccounts
			//
			resources.ApplyResources(this.comboAccounts, "comboAccounts");
			this.comboAccounts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboAccounts.FormattingEnabled = true;
			this.comboAccounts.Name = "comboAccounts";
			this.comboAccounts.SelectedIndexChanged += new System.EventHandler(this.comboAccounts_SelectedIndexChanged);
			//
			// groupBoxTransports
			//
			resources.ApplyResources(this.groupBoxTransports, "groupBoxTransports");
			this.groupBoxTransports.Controls.Add(this.buttonRefresh);
			this.groupBoxTransports.Controls.Add(this.buttonUnregister);
			this.groupBoxTransports.Controls.Add(this.buttonRegister);
			this.groupBoxTransports.Controls.Add(this.treeViewServices);
			this.groupBoxTransports.MinimumSize = new System.Drawing.Size(0, 100);
			this.groupBoxTransports.Name = "groupBoxTransports";
			this.groupBoxTransports.TabStop = false;
			//
			// buttonRefresh
			//
			resources.ApplyResources(this.buttonRefresh, "buttonRefresh");
			this.buttonRefresh.Name = "buttonRefresh";
			this.buttonRefresh.UseVisualStyleBackColor = true;
			this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
			//
			// buttonUnregister
			//
			resources.ApplyResources(this.buttonUnregister, "buttonUnregister");
			this.buttonUnregister.Name = "buttonUnregister";
			this.buttonUnregister.UseVisualStyleBackColor = true;
			this.buttonUnregister.Click += new System.EventHandler(this.buttonUnregister_Click);
			//
			// buttonRegister
			//
			resources.ApplyResources(this.buttonRegister, "buttonRegister");
			this.buttonRegister.Name = "buttonRegister";
			this.buttonRegister.UseVisualStyleBackColor = true;
			this.buttonRegister.Click += new System.EventHandler(this.buttonRegister_Click);
			//
			// treeViewServices
			//
			resources.ApplyResources(this.treeViewServices, "treeViewServices");
			this.treeViewServices.ContextMenuStrip = this.contextMenuServices;
			this.treeViewServices.HideSelection = false;
			this.treeViewServices.ImageList = this.imageListServiceIcons;
			this.treeViewServices.Name = "treeViewServices";
			this.treeViewServices.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeViewServices_BeforeExpand);
			this.treeViewServices.DoubleClick += new System.EventHandler(this.treeViewServices_DoubleClick);
			this.treeViewServices.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewServices_AfterSelect);
			//
			// contextMenuServices
			//
			this.contextMenuServices.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_Context_Refresh,
            this.menuItem_Context_Register,
            this.menuItem_Context_Unregister,
            this.menuItem_Context_AddToRoster,
            this.menuItem_Context_VCard});
			this.contextMenuServices.Name = "contextMenuServices";
			resources.ApplyResources(this.contextMenuServices, "contextMenuServices");
			this.contextMenuServices.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuServices_Opening);
			//
			// menuItem_Context_Refresh
			//
			this.menuItem_Context_Refresh.Name = "menuItem_Context_Refresh";
			resources.ApplyResources(this.menuItem_Context_Refresh, "menuItem_Context_Refresh");
			this.menuItem_Context_Refresh.Click += new System.EventHandler(this.menuItem_Context_Refresh_Click);
			//
			// menuItem_Context_Register
			//
			this.menuItem_Context_Register.Name = "menuItem_Context_Register";
			resources.ApplyResources(this.menuItem_Context_Register, "menuItem_Context_Register");
			this.menuItem_Context_Register.Click += new System.EventHandler(this.menuItem_Context_Register_Click);
			//
			// menuItem_Context_Unregister
			//
			this.menuItem_Context_Unregister.Name = "menuItem_Context_Unregister";
			resources.ApplyResources(this.menuItem_Context_Unregister, "menuItem_Context_Unregister");
			this.menuItem_Context_Unregister.Click += new System.EventHandler(this.menuItem_Context_Unregister_Click);
			//
			// menuItem_Context_AddToRoster
			//
			this.menuItem_Context_AddToRoster.Name = "menuItem_Context_AddToRoster";
			resources.ApplyResources(this.menuItem_Context_AddToRoster, "menuItem_Context_AddToRoster");
			this.menuItem_Context_AddToRoster.Click += new System.EventHandler(this.menuItem_Context_AddToRoster_Click);
			//
			// menuItem_Context_VCard
			//
			this.menuItem_Context_VCard.Name = "menuItem_Context_VCard";
			resources.ApplyResources(this.menuItem_Context_VCard, "menuItem_Context_VCard");
			this.menuItem_Context_VCard.Click += new System.EventHandler(this.menuItem_Context_VCard_Click);
			//
			// imageListServiceIcons
			//
			this.imageListServiceIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
			resources.ApplyResources(this.imageListServiceIcons, "imageListServiceIcons");
			this.imageListServiceIcons.TransparentColor = System.Drawing.Color.Transparent;
			//
			// tableLayoutSaveCancel
			//
			resources.ApplyResources(this.tableLayoutSaveCancel, "tableLayoutSaveCancel");
			this.tableLayoutSaveCancel.Name = "tableLayoutSaveCancel";
			//
			// buttonClose
			//
			resources.ApplyResources(this.buttonClose, "buttonClose");
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.UseVisualStyleBackColor = true;
			//
			// FormIMServiceDiscovery
			//
			this.AcceptButton = this.buttonClose;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonClose;
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.tableLayoutSaveCancel);
			this.Controls.Add(this.groupBoxTransports);
			this.Controls.Add(this.flowLayoutPanel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormIMServiceDiscovery";
			this.ShowIcon = false;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormIMServiceDiscovery_FormClosing);
			this.flowLayoutPanel.ResumeLayout(false);
			this.flowLayoutPanel.PerformLayout();
			this.groupBoxTransports.ResumeLayout(false);
			this.contextMenuServices.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Selecting index 0 raises SelectedIndexChanged, which loads the first account's services.
		/// With no accounts, nothing is selected and currentAccount stays null.
		/// </summary>
		public FormIMServiceDiscovery()
		{
			InitializeComponent();
			
			nodesLock = new object();
			
			// Because this bold font becomes the tree's font, createTreeNode's Bold and Regular
			// variants are both built from it.
			fontBold = new Font(treeViewServices.Font, FontStyle.Bold);
			treeViewServices.Font = fontBold;

			loadAccounts();
			if (comboAccounts.Items.Count > 0)
			{
				comboAccounts.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Assigning SelectedItem raises SelectedIndexChanged when the selection changes, which
		/// loads that account's tree.
		/// </summary>
		public FormIMServiceDiscovery(JabberAccount account)
		{
			InitializeComponent();
			
			nodesLock = new object();
			
			fontBold = new Font(treeViewServices.Font, FontStyle.Bold);
			treeViewServices.Font = fontBold;

			loadAccounts();
			comboAccounts.SelectedItem = account;
		}

		/// <summary>
		/// Adds the entries in the order LocalIMAccounts yields them. The selection handler casts
		/// the chosen item to JabberAccount.
		/// </summary>
		private void loadAccounts()
		{
			foreach (IIMAccount account in AccountManager.Instance.LocalIMAccounts)
			{
				comboAccounts.Items.Add(account);
			}
		}

		/// <summary>
		/// The wait cursor covers only the synchronous rebuild. Child services arrive later through
		/// ChildServicesRetrieved.
		/// </summary>
		private void comboAccounts_SelectedIndexChanged(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			currentAccount = (JabberAccount)comboAccounts.SelectedItem;
			loadServices();
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Discards the current tree and, if the account is connected, adds its root service node.
		/// It subscribes to the root, requests the root's children and expands it. If the account
		/// has no root service, the tree stays empty. If the account is not connected, a warning is
		/// shown instead.
		/// </summary>
		private void loadServices()
		{
			lock (nodesLock)
			{
				// Handlers must be detached before Clear, because once the nodes are gone their
				// services can no longer be reached to detach them.
				unregisterEventsRecursively(treeViewServices.Nodes);
				treeViewServices.BeginUpdate();

				treeViewServices.Nodes.Clear();

				if (currentAccount.IsConnected())
				{
					if (currentAccount.JabberManager.RootServiceNode != null)
					{
						TreeNode newNode = createTreeNode(currentAccount.JabberManager.RootServiceNode);
						treeViewServices.Nodes.Add(newNode);

						// Subscribing before GetChildServices means a result raised during that
						// call still reaches the handler.
						currentAccount.JabberManager.RootServiceNode.ChildServicesRetrieved +=
							serviceNode_ChildServicesRetrieved;
						
						currentAccount.JabberManager.RootServiceNode.GetChildServices();
						
						newNode.Expand();
					}

					treeViewServices.EndUpdate();
				}
				else
				{
					// Drawing is resumed before the modal warning, so the tree is not left
					// suspended while the dialog waits.
					treeViewServices.EndUpdate();

					MessageBox.Show(this, Resources.UI.Forms.SelectedJabberAccountIsNotConnected,
					                Resources.UI.Forms.NotConnected,
					                MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		/// <summary>
		/// Clears the node's children and detaches their handlers, then rewrites its text and font
		/// and asks the service to Refresh. The node's own handler stays attached, because only
		/// descendants are detached. So the refreshed children come back through
		/// serviceNode_ChildServicesRetrieved.
		/// </summary>
		private void refreshServicesNode(ServiceTreeNode node)
		{
			lock (nodesLock)
			{
				unregisterEventsRecursively(node.Nodes);
				treeViewServices.BeginUpdate();

				node.Nodes.Clear();
				refreshNodeProperties(node, node.Service);
				
				treeViewServices.EndUpdate();
				
				node.Service.Refresh();
			}
		}

		/// <summary>
		/// Detaches serviceNode_ChildServicesRetrieved from every ServiceTreeNode in the collection
		/// and from the loaded descendants of each. Plain TreeNode entries, such as the
		/// placeholder, are skipped.
		/// </summary>
		private void unregisterEventsRecursively(TreeNodeCollection treeNodeCollection)
		{
			foreach (TreeNode node in treeNodeCollection)
			{
				ServiceTreeNode serviceNode = node as ServiceTreeNode;
				if (serviceNode != null)
				{
					if (serviceNode.ChildrenLoaded)
					{
						unregisterEventsRecursively(serviceNode.Nodes);
					}

					serviceNode.Service.ChildServicesRetrieved -= serviceNode_ChildServicesRetrieved;
				}
			}
		}

		/// <summary>
		/// Creates one node per service, attaches the retrieval handler to it, and gives it a
		/// placeholder child when the service already lists children.
		/// </summary>
		private void addServiceNodes(TreeNodeCollection treeNodeCollection, List<JabberService> serviceNodes)
		{
			lock (nodesLock)
			{
				foreach (JabberService service in serviceNodes)
				{
					TreeNode newNode = createTreeNode(service);

					treeNodeCollection.Add(newNode);

					service.ChildServicesRetrieved += serviceNode_ChildServicesRetrieved;
					// The placeholder makes the node show an expand glyph.
					// treeViewServices_BeforeExpand clears it and adds the real children on first
					// expansion.
					if (service.ChildServices.Count > 0)
					{
						//	add dummy node
						newNode.Nodes.Add(new TreeNode("dummy"));
					}
				}
			}
		}

		/// <summary>
		/// Builds the node with an icon from getImageIndexForService. Subscribed services get a
		/// bold font and others a regular one.
		/// </summary>
		private TreeNode createTreeNode(JabberService service)
		{
			ServiceTreeNode node = new ServiceTreeNode(service);
			node.ImageIndex = node.SelectedImageIndex = getImageIndexForService(service);
			
			if (!service.Subscribed)
			{
				node.NodeFont = new Font(treeViewServices.Font, FontStyle.Regular);
			}
			else
			{
				node.NodeFont = new Font(treeViewServices.Font, FontStyle.Bold);
			}

			return node;
		}

		/// <summary>
		/// Rebuilds the children of the node that belongs to the reporting service, and returns at
		/// once if the form is already disposed. The rebuild happens only when that node is the
		/// root (no parent), a direct child of the root (its parent has no parent), or its parent
		/// is expanded. For example, a grandchild of the root whose parent is collapsed is left
		/// unchanged.
		/// </summary>
		private void serviceNode_ChildServicesRetrieved(object sender, EventArgs e)
		{
			if (IsDisposed)
			{
				return;
			}

			JabberService senderService = (JabberService)sender;

			TreeNode node = findServiceRecursively(treeViewServices.Nodes, senderService);
			if (node != null)
			{
				if (node.Parent == null || node.Parent.Parent == null || node.Parent.IsExpanded)
				{
					lock (nodesLock)
					{
						// The old children's handlers are detached before Clear. The children are
						// then rebuilt from the service's current ChildServices list.
						unregisterEventsRecursively(node.Nodes);

						node.Nodes.Clear();
						refreshNodeProperties(node, senderService);
						addServiceNodes(node.Nodes, senderService.ChildServices);
					}
				}
			}
		}

		/// <summary>
		/// Also refreshes the buttons, because a change in Subscribed changes whether Register or
		/// Unregister is enabled.
		/// </summary>
		private void refreshNodeProperties(TreeNode node, JabberService service)
		{
			node.Text = string.Format("{0} ({1})", service.Name, service.JID.ToString());
			
			if (!service.Subscribed)
			{
				node.NodeFont = new Font(treeViewServices.Font, FontStyle.Regular);
			}
			else
			{
				node.NodeFont = new Font(treeViewServices.Font, FontStyle.Bold);
			}
			
			refreshButtonStates();
		}

		/// <summary>
		/// Depth-first search that compares services by reference. It descends only into nodes with
		/// ChildrenLoaded set, so services under never-expanded nodes are not found and null is
		/// returned.
		/// </summary>
		private ServiceTreeNode findServiceRecursively(TreeNodeCollection treeNodeCollection, JabberService searchService)
		{
			lock (nodesLock)
			{
				foreach (ServiceTreeNode node in treeNodeCollection)
				{
					if (node.Service == searchService)
					{
						return node;
					}
					else if (node.ChildrenLoaded)
					{
						ServiceTreeNode result = findServiceRecursively(node.Nodes, searchService);

						if (result != null)
						{
							return result;
						}
					}
				}
			}
			
			return null;
		}

		/// <summary>
		/// Handles the result of one Register call. The handler detaches itself first, so each
		/// Register call is handled once. On success it refreshes the service's node so its font
		/// and buttons reflect the subscription. Otherwise it maps the result code to a message,
		/// and any code not listed falls to the unknown-error text.
		/// </summary>
		private void JabberService_RegistrationFinished(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.Arrow;
			
			((JabberService)sender).RegistrationFinished -= JabberService_RegistrationFinished;
			
			// This check comes after the detach, so a closed form still unhooks itself from the
			// service.
			if (IsDisposed)
			{
				return;
			}
			
			MessageBoxIcon icon;
			string registrationMessage;
			
			// Assumes the service raises this event with RegistrationResultEventArgs.
			if (((RegistrationResultEventArgs)e).Result == RegistrationResult.Success)
			{
				icon = MessageBoxIcon.Information;
				registrationMessage = Resources.Protocols.Jabber_base.ServiceRegistrationSuccess;

				ServiceTreeNode node = findServiceRecursively(treeViewServices.Nodes, (JabberService)sender);
				if (node != null)
				{
					refreshServicesNode(node);
				}
			}
			else
			{
				icon = MessageBoxIcon.Error;
				switch (((RegistrationResultEventArgs)e).Result)
				{
					case RegistrationResult.Canceled:
						registrationMessage = Resources.Protocols.Jabber_base.ServiceRegistrationCanceled;
						break;
					case RegistrationResult.BadRequest:
						registrationMessage = Resources.Protocols.Jabber_base.ServiceRegistrationBadRequest;
						break;
					case RegistrationResult.Forbidden:
						registrationMessage = Resources.Protocols.Jabber_base.ServiceRegistrationForbidden;
						break;
					case RegistrationResult.NotAllowed:
						registrationMessage = Resources.Protocols.Jabber_base.ServiceRegistrationNotAllowed;
						break;
					case RegistrationResult.UsernameConflict:
						registrationMessage = Resources.Protocols.Jabber_base.ServiceRegistrationUsernameConflict;
						break;
					case RegistrationResult.SomeRequiredInformationNotProvided:
						registrationMessage = Resources.Protocols.Jabber_base.ServiceRegistrationSomeRequiredInformationNotProvided;
						break;
					default:
						registrationMessage = Resources.Protocols.Jabber_base.ServiceRegistrationUnknownError;
						break;
				}
			}
			
			MessageBox.Show(this, registrationMessage,
		               	Application.ProductName,
		               	MessageBoxButtons.OK, icon);
		}

		/// <summary>
		/// Mirrors JabberService_RegistrationFinished for unregistration, with one extra case for
		/// RegistrationRequired.
		/// </summary>
		private void JabberService_UnregistrationFinished(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.Arrow;
			
			((JabberService)sender).UnregistrationFinished -= JabberService_UnregistrationFinished;
			
			if (IsDisposed)
			{
				return;
			}
			
			MessageBoxIcon icon;
			string unregisterMessage;
			
			if (((RegistrationResultEventArgs)e).Result == RegistrationResult.Success)
			{
				icon = MessageBoxIcon.Information;
				unregisterMessage = Resources.Protocols.Jabber_base.ServiceUnregistrationSuccess;
				
				ServiceTreeNode node = findServiceRecursively(treeViewServices.Nodes, (JabberService)sender);
				if (node != null)
				{
					// The service's node is refreshed only when it is still found in the tree.
					refreshServicesNode(node);
				}
			}
			else
			{
				icon = MessageBoxIcon.Error;
				switch (((RegistrationResultEventArgs)e).Result)
				{
					case RegistrationResult.Canceled:
						unregisterMessage = Resources.Protocols.Jabber_base.ServiceUnregistrationCanceled;
						break;
					case RegistrationResult.BadRequest:
						unregisterMessage = Resources.Protocols.Jabber_base.ServiceUnregistrationBadRequest;
						break;
					case RegistrationResult.Forbidden:
						unregisterMessage = Resources.Protocols.Jabber_base.ServiceUnregistrationForbidden;
						break;
					case RegistrationResult.NotAllowed:
						unregisterMessage = Resources.Protocols.Jabber_base.ServiceUnregistrationNotAllowed;
						break;
					case RegistrationResult.UsernameConflict:
						unregisterMessage = Resources.Protocols.Jabber_base.ServiceUnregistrationUsernameConflict;
						break;
					case RegistrationResult.SomeRequiredInformationNotProvided:
						unregisterMessage = Resources.Protocols.Jabber_base.ServiceUnregistrationSomeRequiredInformationNotProvided;
						break;
					case RegistrationResult.RegistrationRequired:
						unregisterMessage = Resources.Protocols.Jabber_base.ServiceUnregistrationRegistrationRequired;
						break;
					default:
						unregisterMessage = Resources.Protocols.Jabber_base.ServiceUnregistrationUnknownError;
						break;
				}
			}
			
			MessageBox.Show(unregisterMessage,
		               	Application.ProductName,
		               	MessageBoxButtons.OK, icon);
		}

		private void buttonRegister_Click(object sender, EventArgs e)
		{
			register();
		}
		
		/// <summary>
		/// Refuses with an error when the manager is offline. Otherwise it attaches the result
		/// handler before calling Register on the selected service, so a result raised during the
		/// call is still handled. The wait cursor set here is reset by
		/// JabberService_RegistrationFinished. The selected node is cast to ServiceTreeNode.
		/// </summary>
		private void register()
		{
			if (!currentAccount.JabberManager.Online)
			{
				MessageBox.Show(Resources.UI.Forms.YouAreNotConnectedToTheServer,
				                Resources.UI.Forms.ErrorTitle,
				                MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			//	register with selected service
			Cursor.Current = Cursors.WaitCursor;
			
			lock (nodesLock)
			{
				((ServiceTreeNode)treeViewServices.SelectedNode).Service.RegistrationFinished +=
					JabberService_RegistrationFinished;
				((ServiceTreeNode)treeViewServices.SelectedNode).Service.Register();
			}
		}

		private void buttonUnregister_Click(object sender, EventArgs e)
		{
			unregister();
		}
		
		/// <summary>
		/// Same flow as register, using UnregistrationFinished and Unregister.
		/// </summary>
		private void unregister()
		{
			if (!currentAccount.JabberManager.Online)
			{
				MessageBox.Show(Resources.UI.Forms.YouAreNotConnectedToTheServer,
				                Resources.UI.Forms.ErrorTitle,
				                MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			//	unregister from selected service
			Cursor.Current = Cursors.WaitCursor;
			
			lock (nodesLock)
			{
				((ServiceTreeNode)treeViewServices.SelectedNode).Service.UnregistrationFinished +=
					JabberService_UnregistrationFinished;
				((ServiceTreeNode)treeViewServices.SelectedNode).Service.Unregister();
			}
		}

		private void treeViewServices_DoubleClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Opens the profile for the selected service's JID, in string form.
		/// </summary>
		private void menuItem_Context_VCard_Click(object sender, EventArgs e)
		{
		    IMManager.Instance.ShowProfile(currentAccount, ((ServiceTreeNode)treeViewServices.SelectedNode).Service.JID.ToString());
		}

		/// <summary>
		/// Adds the selected service as a contact of the current account. The service name is used
		/// as the display name, the IM type is guessed from the JID string, the JID fills two of
		/// the arguments, and the status starts as Unknown.
		/// </summary>
		private void menuItem_Context_AddToRoster_Click(object sender, EventArgs e)
		{
			ServiceTreeNode selectedNode;
			
			lock (nodesLock)
			{
				selectedNode = (ServiceTreeNode)treeViewServices.SelectedNode;
				ContactIM contact = new ContactIM(selectedNode.Service.Name,
				             		MailClient.IM.Common.GuessIMType(selectedNode.Service.JID.ToString()),
				             		selectedNode.Service.JID.ToString(),
				             		string.Empty,
				             		selectedNode.Service.JID.ToString(),
				             		currentAccount, OnlineStatus.Unknown,
				             		string.Empty,
				             		string.Empty,
				             		null);
				
				currentAccount.AddContact(contact);
			}
		}

		private void menuItem_Context_Register_Click(object sender, EventArgs e)
		{
			register();
		}

		private void menuItem_Context_Unregister_Click(object sender, EventArgs e)
		{
			unregister();
		}

		/// <summary>
		/// Reached only through the context menu, which contextMenuServices_Opening cancels when no
		/// node is selected.
		/// </summary>
		private void menuItem_Context_Refresh_Click(object sender, EventArgs e)
		{
			refreshServicesNode((ServiceTreeNode)treeViewServices.SelectedNode);
		}
		
		/// <summary>
		/// Cancels the menu when nothing is selected. Which register item appears depends on
		/// whether the service's disco features contain "jabber:iq:register". If the feature is
		/// present and the service is subscribed, Unregister is shown. If it is present and the
		/// service is not subscribed, Register is shown. If it is absent, Register is shown
		/// disabled and Unregister is hidden. The other items are not touched here.
		/// </summary>
		private void contextMenuServices_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			lock (nodesLock)
			{
				//	show/hide registration context menu items
				if (treeViewServices.SelectedNode == null)
				{
					e.Cancel = true;
					return;
				}
				
				if (treeViewServices.SelectedNode != null &&
				    ((ServiceTreeNode)treeViewServices.SelectedNode).Service.DiscoNode != null &&
				    ((ServiceTreeNode)treeViewServices.SelectedNode).Service.DiscoNode.Features != null &&
				    ((ServiceTreeNode)treeViewServices.SelectedNode).Service.DiscoNode.Features.Contains("jabber:iq:register"))
				{
					if (((ServiceTreeNode)treeViewServices.SelectedNode).Service.Subscribed)
					{
						menuItem_Context_Unregister.Visible = true;
						menuItem_Context_Unregister.Enabled = true;
						menuItem_Context_Register.Visible = false;
					}
					else
					{
						menuItem_Context_Register.Visible = true;
						menuItem_Context_Register.Enabled = true;
						menuItem_Context_Unregister.Visible = false;
					}
				}
				else
				{ // disable register item at all
					menuItem_Context_Register.Visible = true;
					menuItem_Context_Register.Enabled = false;
					menuItem_Context_Unregister.Visible = false;
				}
			}
		}

		/// <summary>
		/// Refreshes only when a node is selected; with no selection the click does nothing.
		/// </summary>
		private void buttonRefresh_Click(object sender, EventArgs e)
		{
			lock (nodesLock)
			{
				if (treeViewServices.SelectedNode != null)
				{
					refreshServicesNode((ServiceTreeNode)treeViewServices.SelectedNode);
				}
			}
		}
		
		/// <summary>
		/// Detaches the retrieval handler from every loaded node, so services no longer call into
		/// the closed form.
		/// </summary>
		private void FormIMServiceDiscovery_FormClosing(object sender, FormClosingEventArgs e)
		{
			unregisterEventsRecursively(treeViewServices.Nodes);
		}

		private void treeViewServices_AfterSelect(object sender, TreeViewEventArgs e)
		{
			refreshButtonStates();
		}
		
		/// <summary>
		/// With no ServiceTreeNode selected, all three buttons are disabled. Register needs the
		/// "jabber:iq:register" feature and an unsubscribed service. Unregister depends only on
		/// Subscribed.
		/// </summary>
		private void refreshButtonStates()
		{
			ServiceTreeNode node = treeViewServices.SelectedNode as ServiceTreeNode;
			if (node == null)
			{
				buttonRefresh.Enabled = false;
				buttonRegister.Enabled = false;
				buttonUnregister.Enabled = false;
			}
			else
			{
				buttonRefresh.Enabled = true;
				
				buttonRegister.Enabled = (node.Service.DiscoNode != null && node.Service.DiscoNode.Features != null &&
				                          node.Service.DiscoNode.Features.Contains("jabber:iq:register") && !node.Service.Subscribed);
				
				buttonUnregister.Enabled = node.Service.Subscribed;
			}
		}
		
		/// <summary>
		/// Reuses an image list entry when its key already exists, and otherwise appends the
		/// bitmap. For example, the first service with key K is added at index 0, and a later
		/// service with the same key gets index 0 without adding another image.
		/// </summary>
		private int getImageIndexForService(JabberService service)
		{
			string imageKey;
			Bitmap icon = OnlineStatusManager.GetOnlineStatusBitmapForService(service.JID, out imageKey);
			
			if (imageListServiceIcons.Images.ContainsKey(imageKey))
			{
				return imageListServiceIcons.Images.IndexOfKey(imageKey);
			}
            
			imageListServiceIcons.Images.Add(imageKey, icon);
			
			return imageListServiceIcons.Images.Count - 1;
		}

		/// <summary>
		/// Acts only on a node's first expansion. It swaps the placeholder for real child nodes and
		/// marks the node as loaded. Later expansions leave the node unchanged.
		/// </summary>
		private void treeViewServices_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			lock (nodesLock)
			{
				ServiceTreeNode node = e.Node as ServiceTreeNode;
				if (node != null && !node.ChildrenLoaded)
				{
					treeViewServices.BeginUpdate();

					node.Nodes.Clear();
					addServiceNodes(node.Nodes, node.Service.ChildServices);
					node.ChildrenLoaded = true;
					
					foreach (JabberService service in node.Service.ChildServices)
					{
						// Requests each child's own children ahead of time. The replies arrive
						// through serviceNode_ChildServicesRetrieved and fill in the next level.
						service.GetChildServices();
					}
					
					treeViewServices.EndUpdate();
				}
			}
		}
	}
}
