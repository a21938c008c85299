using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace MailClient.ReportBugService
{
	[WebServiceBinding(Name="ReportSoap", Namespace="http://tempuri.org/")]
	[DesignerCategory("code")]
	[DebuggerStepThrough]
	[GeneratedCode("System.Web.Services", "2.0.50727.3053")]
	public class Report : SoapHttpClientProtocol
	{
		private SendOrPostCallback ReportBugOperationCompleted;

		private SendOrPostCallback ReportBug2OperationCompleted;

		private bool useDefaultCredentialsSetExplicitly;

		private ReportBugCompletedEventHandler ReportBugCompletedEvent;

		private ReportBug2CompletedEventHandler ReportBug2CompletedEvent;

		public event ReportBugCompletedEventHandler ReportBugCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.ReportBugCompletedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.ReportBugCompletedEvent -= value;
			}
		}

		public event ReportBug2CompletedEventHandler ReportBug2Completed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.ReportBug2CompletedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.ReportBug2CompletedEvent -= value;
			}
		}

		public Report()
		{
			this.Url = MailClient.Properties.Settings.Default.zaltaVik_ReportBugService_Report;
			if (this.IsLocalFileSystemWebService(this.Url))
			{
				this.UseDefaultCredentials = true;
				this.useDefaultCredentialsSetExplicitly = false;
				return;
			}
			this.useDefaultCredentialsSetExplicitly = true;
			return;
		}

		public new void CancelAsync(object userState)
		{
			base.CancelAsync(userState);
			return;
		}

		private bool IsLocalFileSystemWebService(string url)
		{
			if (url != null && !(url == string.Empty))
			{
				Uri uRI = new Uri(url);
				if (uRI.Port >= 1024 && string.Compare(uRI.Host, "localHost", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return true;
				}
			}
			return false;
		}

		[SoapDocumentMethod("http://tempuri.org/ReportBug", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
		public void ReportBug(string subject, string body, [XmlElement(DataType="base64Binary")] byte[] compressedAttachment)
		{
			object[] objArray = new object[] { subject, body, compressedAttachment };
			this.Invoke("ReportBug", objArray);
			return;
		}

		public void ReportBug2Async(string subject, string guid, string description, string email, string machineName, string errorMessage, byte[] compressedAttachment)
		{
			this.ReportBug2Async(subject, guid, description, email, machineName, errorMessage, compressedAttachment, null);
			return;
		}

		public void ReportBug2Async(string subject, string guid, string description, string email, string machineName, string errorMessage, byte[] compressedAttachment, object userState)
		{
			if (this.ReportBug2OperationCompleted == null)
			{
				this.ReportBug2OperationCompleted = new SendOrPostCallback(this.OnReportBug2OperationCompleted);
			}
			object[] objArray = new object[] { subject, guid, description, email, machineName, errorMessage, compressedAttachment };
			this.InvokeAsync("ReportBug2", objArray, this.ReportBug2OperationCompleted, userState);
			return;
		}

		[SoapDocumentMethod("http://tempuri.org/ReportBug2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
		public void ReportBug2(string subject, string guid, string description, string email, string machineName, string errorMessage, [XmlElement(DataType="base64Binary")] byte[] compressedAttachment)
		{
			object[] objArray = new object[] { subject, guid, description, email, machineName, errorMessage, compressedAttachment };
			this.Invoke("ReportBug2", objArray);
			return;
		}

		public void ReportBugAsync(string subject, string body, byte[] compressedAttachment)
		{
			this.ReportBugAsync(subject, body, compressedAttachment, null);
			return;
		}

		public void ReportBugAsync(string subject, string body, byte[] compressedAttachment, object userState)
		{
			if (this.ReportBugOperationCompleted == null)
			{
				this.ReportBugOperationCompleted = new SendOrPostCallback(this.OnReportBugOperationCompleted);
			}
			object[] objArray = new object[] { subject, body, compressedAttachment };
			this.InvokeAsync("ReportBug", objArray, this.ReportBugOperationCompleted, userState);
			return;
		}

		private void OnReportBug2OperationCompleted(object arg)
		{
			InvokeCompletedEventArgs invokeCompletedEventArg = (InvokeCompletedEventArgs)arg;
			if (this.ReportBug2CompletedEvent != null)
			{
				this.ReportBug2CompletedEvent(this, new AsyncCompletedEventArgs(invokeCompletedEventArg.Error, invokeCompletedEventArg.Cancelled, invokeCompletedEventArg.UserState));
			}
			return;
		}

		private void OnReportBugOperationCompleted(object arg)
		{
			InvokeCompletedEventArgs invokeCompletedEventArg = (InvokeCompletedEventArgs)arg;
			if (this.ReportBugCompletedEvent != null)
			{
				this.ReportBugCompletedEvent(this, new AsyncCompletedEventArgs(invokeCompletedEventArg.Error, invokeCompletedEventArg.Cancelled, invokeCompletedEventArg.UserState));
			}
			return;
		}

		public new bool UseDefaultCredentials
		{
			get
			{
				return base.UseDefaultCredentials;
			}
			set
			{
				base.UseDefaultCredentials = value;
				this.useDefaultCredentialsSetExplicitly = true;
				return;
			}
		}

		public new string Url
		{
			get
			{
				return base.Url;
			}
			set
			{
				if (this.IsLocalFileSystemWebService(base.Url) && !this.useDefaultCredentialsSetExplicitly && !this.IsLocalFileSystemWebService(value))
				{
					base.UseDefaultCredentials = false;
				}
				base.Url = value;
				return;
			}
		}
	}
}
