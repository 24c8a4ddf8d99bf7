using System;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using System.Net;
using System.Linq;
using System.Threading;
using System.Text;

/// <summary>
/// One accept thread plus a read and a write thread per client. Worker threads only enqueue into
/// locked queues; Update drains them, so all events are raised on Unity's main thread.
/// </summary>
public class TTTCPServer : KGFObject
{
	#region INIT VARIABLES

	public bool Running { get; set; }
	bool initialized = false;

	//Read Rate is in REads per second
	//used to throttle read speed
	[SerializeField] float readRate = 60;
	//Write Rate is in Writes per second
	//used to throttle write speed
	[SerializeField] float writeRate = 60;

	/// <summary>
	/// Recomputed in Init from the rates: 60 per second gives (1/60)*1000, which the int cast turns
	/// into 16 ms.
	/// </summary>
	int readPauseMillis = 10;
	int writePauseMillis = 10;

	public bool waitRead = true;
	public bool waitWrite = true;

	public int SendBufferSize = 8192;

	int port = 0;

	int frameCount;

	//object that listens for new connections
	Socket connectionListener;
	Thread newConnectionListenerThread;
	bool listeningForConnections = false;
	ManualResetEvent _connectionListenerReset = null;

	//A list of client connections that are still alive
	public List<ClientConnection> clientConnections { get; private set; }

	//Recieved data from all clients that is to be processed
	//separated from client connections to be processed efficently and sequentially
	Queue<ReceivedItem> receivedItems;
	struct ReceivedItem
	{
		public TTTCPTransmissionProtocol.DataPackage data { get; set; }
		public string itsSenderIP { get; set; }
	}

	Queue<SentItem> sentItems;
	struct SentItem
	{
		public int dataLength { get; set; }
		public string itsClientIP { get; set; }
	}

	Queue<TTTCPTransmissionProtocol.DataPackage> startReceivingData = null;

	Queue<ClientConnection> connectEvents;
	Queue<ClientConnection> disconnectEvents;
	Queue<Exception> exceptions;

	Queue<bool> closeServerQueue;

	/// <summary>
	/// Keyed by the Int16 type prefix at the start of every payload; there is one handler per type.
	/// </summary>
	Dictionary<short, Action<string, byte[]>> itsListOfDataHandler = new Dictionary<short, Action<string, byte[]>>();

	#endregion

	#region Event Variables

	//startReceivingData int is the amount of Bytes of data that is about to be sent
	public Action<int, Guid> EventStartReceivingData;

	public Action<string, int> EventSentClientData;

	public Action<string, byte[]> EventReceivedClientData;

	//Iniitated when part of big data is received
	//Triggered by 1 Byte of data received
	public Action<string, float, Guid> EventReceivingDataProgress;

	public Action<string, float, Guid> EventSendingDataProgress;

	//new Client joined ==> IP
	//this Client connected to server
	public Action<string, string> EventClientConnected;

	//client with IP Disconnected
	public Action<string> EventClientDisconnected;

	public Action EventSessionClosed;

	public Action<Exception> EventException;

	public Action EventAllClientConnectionsLost;

	#endregion

	//registers a Handler that can return a Byte array that was sent by a client
	public void RegisterHandler(Int16 theDataType, Action<string, byte[]> theHandler)
	{
		// A duplicate registration keeps the first handler and only logs.
		if (!itsListOfDataHandler.ContainsKey(theDataType))
		{
			itsListOfDataHandler.Add(theDataType, theHandler);
		}
		else
		{
			Debug.LogError("Hanlder for Datatype: " + theDataType + " already registered");
		}
	}

	public void UnregisterHandlers()
	{
		itsListOfDataHandler.Clear();
	}

	/// <summary>
	/// Sets up the server to be ready to start
	/// </summary>
	/// <param name="port">Listening port.</param>
	public void Init(int port)
	{
		// Init must run before StartServer and any send, and Update returns early until it has.
		this.port = port;

		clientConnections = new List<ClientConnection>();

		receivedItems = new Queue<ReceivedItem>();
		sentItems = new Queue<SentItem>();

		connectEvents = new Queue<ClientConnection>();
		disconnectEvents = new Queue<ClientConnection>();
		exceptions = new Queue<Exception>();

		startReceivingData = new Queue<TTTCPTransmissionProtocol.DataPackage>();

		closeServerQueue = new Queue<bool>();

		// connectionID is static, so Init resets the numbering shared by all instances.
		connectionID = 0;

		initialized = true;

		readPauseMillis = (int)((1 / readRate) * 1000.0f);
		writePauseMillis = (int)((1 / writeRate) * 1000.0f);
	}

	/// <summary>
	/// Payload layout is a 2-byte Int16 type in BitConverter machine byte order, then the body. A
	/// payload shorter than 2 bytes makes ToInt16 throw. Without a handler this returns false, and
	/// Update passes the whole payload, prefix included, to EventReceivedClientData.
	/// </summary>
	bool Decode(ReceivedItem theReceivedItem)
	{
		//need to Get DataType stored as Frist Datapackage in the byte array
		Int16 theDataType = BitConverter.ToInt16(theReceivedItem.data.Payload, 0);

		int theHeaderSize = BitConverter.GetBytes(theDataType).Length;

		//then create a byte array that does not have that datatypeinformation stored inside
		byte[] theDataArray = new byte[theReceivedItem.data.Payload.Length - theHeaderSize];

		for (int i = 0; i < theDataArray.Length; ++i)
		{
			theDataArray[i] = theReceivedItem.data.Payload[i + theHeaderSize];
		}

		if (itsListOfDataHandler.ContainsKey(theDataType))
		{
			itsListOfDataHandler[theDataType].Invoke(theReceivedItem.itsSenderIP, theDataArray);
			return true;
		}
		else
		{
			return false;
		}
	}

	#region MonoBehaviour Callbacks

	void Update()
	{
		frameCount = Time.frameCount;

		if (!initialized)
		{
			return;
		}

		// Each queue is drained under its own lock, and its events run while that lock is held.
		// Worker threads enqueuing to the same queue block until the loop ends.
		lock (closeServerQueue)
		{
			if (closeServerQueue.Count > 0)
			{
				closeServerQueue.Clear();

				if (EventSessionClosed != null) EventSessionClosed();
			}
		}

		lock (receivedItems)
		{
			while (receivedItems.Count > 0)
			{
				ReceivedItem item = receivedItems.Dequeue();

				string senderIP = item.itsSenderIP;

				//check if should send to typed Handler
				if (!Decode(item))
				{
					//send to Event if no handler exits
					if (EventReceivedClientData != null) EventReceivedClientData(item.itsSenderIP, item.data.Payload);
				}
			}
		}

		lock (sentItems)
		{
			while (sentItems.Count > 0)
			{
				SentItem item = sentItems.Dequeue();

				if (EventSentClientData != null)
				{
					Debug.Log("EventSentClientData");

					EventSentClientData(item.itsClientIP, item.dataLength);
				}
			}
		}

		lock (connectEvents)
		{
			while (connectEvents.Count > 0)
			{
				ClientConnection item = connectEvents.Dequeue();

				if (EventClientConnected != null)
				{
					Debug.Log("EventClientConnected");

					EventClientConnected(item.itsClientIP, item.itsServerIP);
				}
			}
		}

		lock (disconnectEvents)
		{
			while (disconnectEvents.Count > 0)
			{
				ClientConnection item = disconnectEvents.Dequeue();

				Debug.Log("client disconnected from server event");

				if (EventClientDisconnected != null)
				{
					Debug.Log("EventClientDisconnected");

					EventClientDisconnected(item.itsClientIP);
				}
			}
		}

		lock (exceptions)
		{
			while (exceptions.Count > 0)
			{
				Exception ex = exceptions.Dequeue();
				if (EventException != null)
				{
					Debug.Log("Exception: " + ex);

					EventException(ex);
				}

			}
		}

		lock (startReceivingData)
		{
			while (startReceivingData.Count > 0)
			{
				TTTCPTransmissionProtocol.DataPackage item = startReceivingData.Dequeue();

				if (EventStartReceivingData != null)
				{
					//int = Data Byte Count
					//Guid = messageGuid to identify stream
					EventStartReceivingData(
						(int)item.Header.MessageSize,
						item.Header.MessageID
					);
				}
			}
		}

		// The snapshot lets progress events run without holding clientConnections, which worker
		// threads lock when a client disconnects.
		ClientConnection[] currentConnections;
		lock (clientConnections)
		{
			currentConnections = clientConnections.ToArray();
		}

		foreach (ClientConnection item in currentConnections)
		{
			lock (item.receivingProgress)
			{
				while (item.receivingProgress.Count > 0)
				{
					TTTCPTransmissionProtocol.TransmissionProgress p = item.receivingProgress.Dequeue();

					if (EventReceivingDataProgress != null)
					{
						EventReceivingDataProgress(item.itsClientIP, p.progress, p.guid);
					}
				}
			}

			lock (item.sendingProgress)
			{
				while (item.sendingProgress.Count > 0)
				{
					TTTCPTransmissionProtocol.TransmissionProgress p = item.sendingProgress.Dequeue();

					if (EventSendingDataProgress != null)
					{
						EventSendingDataProgress(item.itsClientIP, p.progress, p.guid);
					}
				}
			}
		}
	}

	void OnDisable()
	{
		if (EventSessionClosed != null) EventSessionClosed();
	}

	#endregion

	#region Public Methods

	public void StartServer()
	{
		Debug.Log("start server");

		// Bind and listen happen on the new thread. A failure there surfaces only as an exception
		// event plus a session-closed event on a later Update.
		newConnectionListenerThread = new Thread(ListenForNewConnections);

		Debug.Log("started new connection listener thread");

		listeningForConnections = true;

		newConnectionListenerThread.Start();

		Running = true;
	}

	/// <summary>
	/// Sends data to the specified client
	/// </summary>
	/// <param name="theClientIP">The ip of the client you want to send something to</param>
	/// <param name="theData">The Data you want to send</param>
	public void SendDataToClient(string theClientIP, Int16 theDataType, byte[] theData)
	{
		// A 10-byte body goes out as a 12-byte payload with the type first, the layout Decode
		// expects.
		byte[] theDataTypeBytes = BitConverter.GetBytes(theDataType);

		byte[] mergedByteArray = new byte[theDataTypeBytes.Length + theData.Length];

		theDataTypeBytes.CopyTo(mergedByteArray, 0);
		theData.CopyTo(mergedByteArray, theDataTypeBytes.Length);

		// Every connection with that IP receives the data. SendData only enqueues, so the lock is
		// held briefly.
		lock (clientConnections)
		foreach (ClientConnection item in clientConnections)
		{
			if (item.itsClientIP == theClientIP)
			{
				item.SendData(mergedByteArray);
			}
		}
	}


	/// <summary>
	/// Sends data to all clients
	/// </summary>
	/// <param name="theData">Data you want to be sent</param>
	public void SendDataToAllClients(Int16 theDataType, byte[] theData)
	{
		byte[] theDataTypeBytes = BitConverter.GetBytes(theDataType);

		byte[] mergedByteArray = new byte[theDataTypeBytes.Length + theData.Length];

		theDataTypeBytes.CopyTo(mergedByteArray, 0);
		theData.CopyTo(mergedByteArray, theDataTypeBytes.Length);

		lock (clientConnections)
		foreach (ClientConnection item in clientConnections)
		{
			item.SendData(mergedByteArray);
		}
	}

	public void SendDataToAllClientsExcept(Int16 theDataType, byte[] theData, string theIPNotToSendTo)
	{
		byte[] theDataTypeBytes = BitConverter.GetBytes(theDataType);
		
		byte[] mergedByteArray = new byte[theDataTypeBytes.Length + theData.Length];

		theDataTypeBytes.CopyTo(mergedByteArray, 0);
		theData.CopyTo(mergedByteArray, theDataTypeBytes.Length);

		lock (clientConnections)
		foreach (ClientConnection item in clientConnections)
		{
			if (item.itsClientIP != theIPNotToSendTo)
			{
				item.SendData(mergedByteArray);
			}
		}
	}


	public void StopListeningForConnections()
	{
		try
		{
			// With no listener yet, the resulting exception is swallowed and the null check skips
			// Close. Closing makes the blocking Accept on the listener thread throw.
			connectionListener.Shutdown(SocketShutdown.Both);
		}
		catch (Exception)
		{

		}
		finally
		{
			connectionListener?.Close();
			listeningForConnections = false;
		}
	}

	//Thorough Close
	//use this
	public void CloseServer()
	{
		if (!initialized) return;

		Running = false;

		StopListeningForConnections();

		// Iterates a copy, because CloseConnection removes the entry through ClientDisconnected.
		foreach (ClientConnection item in new List<ClientConnection>(clientConnections))
		{
			item.CloseConnection();
		}

		UnregisterHandlers();
	}

	#endregion

	static uint connectionID = 0;

	#region Client Connection Management

	public void ClientConnected(Socket clientSocket)
	{
		// IDs start at 0 and grow by one per accepted socket; the uint is cast to int.
		ClientConnection c = new ClientConnection(this, clientSocket, (int)(connectionID));
		connectionID++;

		lock (clientConnections)
		{
			clientConnections.Add(c);
		}

		lock (connectEvents)
		{
			connectEvents.Enqueue(c);
		}

		// Runs on the listener thread. The connection is listed and its connect event queued
		// before its threads start.
		c.StartCommunication();
	}

	public void ClientDisconnected(ClientConnection clientConnection)
	{
		lock (disconnectEvents)
		{
			disconnectEvents.Enqueue(clientConnection);
		}
		lock (clientConnections)
		{
			clientConnections.Remove(clientConnection);
		}
	}

	//blocking method that accepts new connections and initiates sessions by creating the client connection object
	void ListenForNewConnections()
	{
		_connectionListenerReset = new ManualResetEvent(false);

		IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, port);

		connectionListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

		try
		{
			connectionListener.Bind(localEndPoint);
			// Backlog of 10 pending connections.
			connectionListener.Listen(10);

			while (listeningForConnections)
			{
				Socket clientSocket = connectionListener.Accept();
				clientSocket.SendBufferSize = SendBufferSize;
				ClientConnected(clientSocket);
			}
		}
		catch (Exception ex)
		{
			//close server because of connection listening exception
			if (listeningForConnections)
			{
				Debug.Log(ex.Message);

				lock (exceptions)
				{
					exceptions.Enqueue(ex);
				}

				lock (closeServerQueue)
				{
					closeServerQueue.Enqueue(true);
				}
			}
		}
	}

	bool AreAllConnectionsDown()
	{
		// Returns true for an empty list.
		foreach (var item in clientConnections)
		{
			if (item.IsConnected)
				return false;
		}

		return true;
	}

	#endregion



	#region Client Connection

	//Class representing the communcation with One client
	public class ClientConnection
	{
		public bool IsConnected => this.socket != null && this.socket.Connected;

		public string itsClientIP { get; private set; }

		public string itsServerIP { get; private set; }

		TTTCPServer tcpServer;

		Thread readThread;
		Thread writeThread;

		Socket socket;

		int clientID;

		/// <summary>
		/// Cleared by CloseConnection. Both threads leave their loop at the next check, and errors
		/// after that are not reported.
		/// </summary>
		bool maintainingConnectionToClient;

		Queue<TTTCPTransmissionProtocol.DataPackage> writeQueue;

		public Queue<TTTCPTransmissionProtocol.TransmissionProgress> receivingProgress { get; private set; }

		public Queue<TTTCPTransmissionProtocol.TransmissionProgress> sendingProgress { get; private set; }

		//constructor of Client Connection. 
		//	No communication after creation, so needs to call StartCommuncation afterwards	
		public ClientConnection(TTTCPServer tcpServer, Socket clientSocket, int clientNumber)
		{
			this.tcpServer = tcpServer;

			socket = clientSocket;

			itsClientIP = ((IPEndPoint)clientSocket.RemoteEndPoint).Address.ToString();

			itsServerIP = ((IPEndPoint)clientSocket.LocalEndPoint).Address.ToString();

			clientID = clientNumber;

			//create queues for both sending and receiving data
			writeQueue = new Queue<TTTCPTransmissionProtocol.DataPackage>();

			receivingProgress = new Queue<TTTCPTransmissionProtocol.TransmissionProgress>();

			sendingProgress = new Queue<TTTCPTransmissionProtocol.TransmissionProgress>();

		}

		public void StartCommunication()
		{
			Debug.Log("start read thread");

			maintainingConnectionToClient = true;

			readThread = new Thread(ReadFromClient);
			readThread.Start();

			Debug.Log("start write thread");

			writeThread = new Thread(WriteToClient);
			writeThread.Start();
		}

		//close he connection with the client
		public void CloseConnection()
		{
			maintainingConnectionToClient = false;

			Debug.Log("Close connection");

			if (socket != null)
			{
				try
				{
					Debug.Log("try to shut down socket");

					socket.Shutdown(SocketShutdown.Both);
				}
				catch (Exception e)
				{
					Debug.Log("Trying to close socket that is not connected. Was probably already closed by client. " + e);
				}
				finally
				{
					Debug.Log("close socket");
					socket.Close();
				}
			}

			tcpServer.ClientDisconnected(this);
		}

		//sends data to this client
		//should only be called by TCPServer
		public void SendData(byte[] sendBytes)
		{
			TTTCPTransmissionProtocol.Header header = new TTTCPTransmissionProtocol.Header();

			header.MessageSize = (uint)sendBytes.Length;
			// Each send gets a new message ID. MessageSize is the full payload, type prefix
			// included.
			header.MessageID = Guid.NewGuid();

			TTTCPTransmissionProtocol.DataPackage message;

			message.Header = header;
			message.Payload = sendBytes;

			lock (writeQueue)
			{
				writeQueue.Enqueue(message);
			}
		}

		#region Threads

		void ReadFromClient()
		{
			while (maintainingConnectionToClient)
			{

				if (tcpServer.waitRead) //always makes a wait because waiting for read over the network
				{
					// At the default 60 reads per second this sleeps about 16 ms before every
					// read.
					Thread.Sleep(tcpServer.readPauseMillis);
				}

				try
				{
					DateTime startTimeRead = DateTime.UtcNow;

					TTTCPTransmissionProtocol.DataPackage message;
					TTTCPTransmissionProtocol.ReadDataCode theReadDatacode = TTTCPTransmissionProtocol.ReadData(socket, out message, tcpServer.startReceivingData, receivingProgress);
										
					// A zero result is taken as the client having closed the stream.
					if (theReadDatacode == TTTCPTransmissionProtocol.ReadDataCode.Zero)
					{
						//getting 0 as an amoutn from the read is this error. Then client probably disconnected
						//(CloseConnection queues the disconnect event)
						if (maintainingConnectionToClient)
						{
							CloseConnection();
						}

						break;
					}

					if (theReadDatacode == TTTCPTransmissionProtocol.ReadDataCode.Invalid)
					{
						//Data that was received was something not expected . Should never happen
						throw new Exception("Received data that should not be received - data stream could be corrupted");
					}					

					lock (tcpServer.receivedItems)
					{
						ReceivedItem item = new ReceivedItem();
						item.data = message;
						item.itsSenderIP = itsClientIP;
						tcpServer.receivedItems.Enqueue(item);
					}
				}
				catch (Exception e)
				{
					if (maintainingConnectionToClient)
					{
						lock (tcpServer.exceptions)
						{
							tcpServer.exceptions.Enqueue(e);
						}

						CloseConnection();
					}

					break;
				}
			}
		}

		void WriteToClient()
		{
			while (maintainingConnectionToClient)
			{
				if (tcpServer.waitWrite) //only waits for read if read speed is not that fast. For low throughput
				{
					Thread.Sleep(tcpServer.writePauseMillis);
				}

				// Only this thread dequeues, so a positive count read without the lock still holds
				// when dequeuing.
				if (writeQueue.Count > 0)
				{
					TTTCPTransmissionProtocol.DataPackage item;

					lock (writeQueue)
					{
						item = writeQueue.Dequeue();
					}
					try
					{
						int amount = 0;
						// The returned amount is what EventSentClientData later reports on the
						// main thread.
						amount = TTTCPTransmissionProtocol.WriteData(socket, item, sendingProgress);

						lock (tcpServer.sentItems)
						{
							SentItem sentItem = new SentItem();

							sentItem.dataLength = amount;

							sentItem.itsClientIP = itsClientIP;

							tcpServer.sentItems.Enqueue(sentItem);
						}
					}
					catch (Exception e)
					{
						if (maintainingConnectionToClient)
						{
							lock (tcpServer.exceptions)
							{
								tcpServer.exceptions.Enqueue(e);
							}

							CloseConnection();
						}

						break;
					}


				}
			}
		}

		#endregion
	}

	#endregion

}
