using System;
using System.Net;
using System.Net.Sockets;

using System.Collections.Generic;
using Alvetro.Common.ESerializer;

namespace Alvetro.Utils.AlvetroIO
{
   /// <summary>
   /// Wraps a UdpClient whose socket may be bound to a local endpoint and connected to a remote
   /// one. Sends and receives run asynchronously through Begin/End callbacks. The endpoints and the
   /// reconnect flag are persisted through the ESerializer hooks.
   /// </summary>
   internal class UDPClientConnection : ESerializable, IDisposable
   {
      private       IPEndPoint remoteEndPoint;
      private       IPEndPoint localEndPoint;
      private       UdpClient client;
      /// <summary>
      /// isInitialized and isDisposed are always flipped as a pair: InitializeClient sets the first
      /// and clears the second, and Dispose does the reverse, so a disposed instance can be
      /// initialized again through Connect.
      /// </summary>
      private       bool      isInitialized;
      private       bool      isDisposed;
      private       bool      autoReconnect;

      /// <summary>
      /// Raised on whichever thread completes a receive, and only for non-empty datagrams.
      /// </summary>
      public event DataReceived OnDataReceived;

      public delegate void DataReceived(byte[] data);

      public UDPClientConnection(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, bool autoReconnect = false)
      {
         this.remoteEndPoint = remoteEndPoint;
         this.localEndPoint  = localEndPoint;
         this.autoReconnect  = autoReconnect;

         InitializeClient();
      }

      /// <summary>
      /// Both endpoints stay null here, so the socket is left unbound and has no remote address
      /// until those fields are filled in.
      /// </summary>
      public UDPClientConnection()
      {
         InitializeClient();
      }

      /// <summary>
      /// The finalizer goes through Dispose, and the isDisposed guard turns a second call after an
      /// explicit Dispose into a no-op.
      /// </summary>
      ~UDPClientConnection()
      {
         Dispose();
      }

      private void InitializeClient()
      {
         // This guard keeps an existing client from being replaced, so a new UdpClient is only
         // created after Dispose has reset the flag.
         if (isInitialized)
            return;

         client = new UdpClient();

         BindClient();

         isInitialized = true;
         isDisposed    = false;
      }

      private void BindClient()
      {
         if (client == null)
            return;

         // With no local endpoint the socket is left unbound, and the OS assigns a local address
         // when it connects or sends.
         if (localEndPoint == null)
            return;

         client.Client.Bind(localEndPoint);
      }

      public void Dispose()
      {
         if (isDisposed)
            return;

         isDisposed    = true;
         isInitialized = false;

         DisposeClient();
      }

      private void DisposeClient()
      {
         if (client == null)
            return;

         // Shutdown is only attempted on a bound socket; an unbound one goes straight to Close.
         if (client.Client.IsBound)
            client.Client.Shutdown(SocketShutdown.Both);

         client.Close();
         client.Dispose();

         // The callbacks test this null to stop work after disposal, and Connect tests it to
         // decide whether to build a fresh client.
         client = null;
      }

      public void Connect()
      {
         try
         {
            if (client == null)
               InitializeClient();

            if (client.Client.IsBound == false)
               BindClient();

            // For UDP, connecting only fixes the default remote address. ConnectCallback then
            // finishes the connect and starts the receive loop.
            client.Client.BeginConnect(remoteEndPoint, ConnectCallback, null);
         }
         catch (Exception ex)
         {
            Console.WriteLine($"[CONNECT] Error encountered while beginning to connect to {remoteEndPoint.Address}:{remoteEndPoint.Port}: {ex}");
         }
      }

      private void ConnectCallback(IAsyncResult result)
      {
         try
         {
            if ((client == null) && (autoReconnect == true))
               Connect();

            // EndConnect rethrows any connect failure, and the catch below logs it instead of
            // letting it escape the callback.
            client.Client.EndConnect(result);

            if (client.Client.Connected)
            {
               Console.WriteLine($"[CONNET] Successfully connected to {remoteEndPoint.Address}:{remoteEndPoint.Port}");
               BegingReceiving();
            }
         }
         catch (Exception ex)
         {
            Console.WriteLine($"[CONNECT] Failed to connect to {remoteEndPoint.Address}:{remoteEndPoint.Port}: {ex}");
         }
      }

      public void Send(byte[] data)
      {
         try
         {
            if (client == null)
               return;

            if (data == null)
               return;

            if (data.Length == 0)
               return;

            // The buffer is passed as async state so that SendCallback can report its length.
            client.BeginSend(data, data.Length, SendCallback, data);
         }
         catch (Exception ex)
         {
            Console.WriteLine($"[SEND] Error encountered while beginning to send data: {ex}");
         }
      }

      private void SendCallback(IAsyncResult result)
      {
         try
         {
            if (client == null)
               return;

            byte[] data      = (byte[])result.AsyncState;
            int    bytesSent = client.EndSend(result);

            // A zero-byte send is only logged and is not retried.
            if (bytesSent == 0)
               Console.WriteLine($"[SEND] Why did we not send anything? Bytes in package we tried to send: {data.Length}. Actual bytes sent: {bytesSent}");
         }
         catch (Exception ex)
         {
            Console.WriteLine($"[SEND] Error encountered while sending data: {ex}");
         }
      }

      private void BegingReceiving()
      {
         client?.BeginReceive(ReceiveCallback, null);
      }

      private void ReceiveCallback(IAsyncResult result)
      {
         try
         {
            if (client == null)
               return;

            // EndReceive overwrites remoteEndPoint with the sender of this datagram.
            byte[] data = client.EndReceive(result, ref remoteEndPoint);

            if (data.Length != 0)
               OnDataReceived?.Invoke(data);

            // The receive is re-armed after each datagram, so one receive stays pending until an
            // exception ends the loop.
            client.BeginReceive(ReceiveCallback, null);
         }
         catch (SocketException)
         {
            Console.WriteLine($"[RECEIVE] Lost connection to: {remoteEndPoint.Address}:{remoteEndPoint.Port}...");

            // With autoReconnect on, a new receive is started on the same client rather than
            // calling Connect.
            if (autoReconnect == true)
            {
               Console.WriteLine("[RECEIVE] Attempting to reconnect...");
               BegingReceiving();
            }
         }
         catch (Exception ex)
         {
            Console.WriteLine($"[RECEIVE] Error encountered while receiving data: {ex}");
         }
      }


      // ESERIALIZABLE
      public void Serialize(ESerializer ser)
      {
         // The same keys are used for the localEndPoint, remoteEndPoint and autoReconnect fields,
         // which are passed by ref; autoReconnect is given false as its default.
         ser.SerializeIPEndPoint(ref localEndPoint,  "UDPClientLocalEndPoint");
         ser.SerializeIPEndPoint(ref remoteEndPoint, "UDPClientRemoteEndPoint");

         ser.SerializeBool(ref autoReconnect, "UDPClientAutoReconnect", false);
      }

      /// <summary>
      /// Left empty because the class has no list members.
      /// </summary>
      public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
      {
      }

      public string GetTypeName()
      {
         return "UDPClientConnection";
      }
   }
}
