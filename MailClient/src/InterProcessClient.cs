using System;
using System.Security.Principal;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Windows.Forms;

using MailClient.Utils;

namespace MailClient
{
    public class InterProcessClient
    {
		/// <summary>
		/// This method creates and returns proxy object of the remote object of the previous instance,
		/// or null if some error has occured. On Windows 9x a TCP channel on the local port is used,
		/// elsewhere an IPC channel.
		/// </summary>
		/// <returns>RemoteObject or null if exception has been thrown</returns>
		public static zaltaVik ConnectToPreviousInstance()
		{
			try
			{
				zaltaVik proxy;

				if (Environment.OSVersion.Platform == PlatformID.Win32Windows)
				{			
					System.Collections.Specialized.ListDictionary properties = new System.Collections.Specialized.ListDictionary();

					properties.Add("name",					"zaltaVik");
					properties.Add("secure",				"false");
					// This port must match the one in the URL below.
					properties.Add("port",					18085);
					properties.Add("exclusiveAddressUse",	"false");

					TcpChannel clientChannel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), new BinaryServerFormatterSinkProvider());

					// Registering a second channel with the same name throws, so a repeated call
					// ends in the catch.
					ChannelServices.RegisterChannel(clientChannel, true);

					// Activator.GetObject only builds a proxy and does not contact the other
					// process, so a missing previous instance shows up on the first call through
					// the proxy.
					proxy = (zaltaVik)Activator.GetObject(typeof(zaltaVik), "tcp://127.0.0.1:18085/"+Utils.Utils.InstanceString);
				}
				else
				{
					IpcChannel clientChannel = new IpcChannel();

					// Mono's IPC channel is not securable and refuses ensureSecurity.
					ChannelServices.RegisterChannel(clientChannel, false);
	
					proxy = (zaltaVik) Activator.GetObject(typeof(zaltaVik), "ipc://"+Utils.Utils.InstanceString+"/RemoteObject.rem");
				}

				return proxy;
			}
			catch
			{
				// Every failure gives null, so callers must check for it.
				return null;
			}
		}
    }
}
