/*
 * Runs a TCP client inside a Unity component, connecting on a background thread and then running
 * one read thread and one write thread per connection. Worker threads never call the public
 * delegates directly: they push events, packages and progress into queues, each locked on itself,
 * and Update drains them on the main thread and invokes the delegates there. Outgoing messages get
 * a two-byte data type prefix, and received payloads go to the handler registered for that type or
 * else to EventReceivedServerData. Init must run before ConnectToServer because it creates the
 * queues, and Update does nothing until then.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>
/// Client for sending data over a tcp connection
/// The client uses two threads for writing and reading.
/// </summary>
public class TTTCPClient : KGFObject
{
    #region FIELDS

    /// <summary>
    /// Applied to the socket in AttemptConnection before it connects, so changing it affects only
    /// later connections.
    /// </summary>
    public int SendBufferSize = 8192;
    
    /// <summary>
    /// Loop rates per second for the read and write threads; Init turns them into sleep times in
    /// milliseconds.
    /// </summary>
    [SerializeField] private float readRate = 60;
    [SerializeField] private float writeRate = 60;
    private int port;
    /// <summary>
    /// Overwritten by Init from readRate and writeRate.
    /// </summary>
    private int readPauseMillis = 10;
    private int writePauseMillis = 10;
    private bool initialized;
    private Thread waitForServerConnectionThread;
    private ServerConnection serverConnection;

    /// <summary>
    /// When false, the matching worker thread loops without sleeping between iterations.
    /// </summary>
    public bool waitRead = true;
    public bool waitWrite = true;
    private IPEndPoint serverEndpoint;

    /// <summary>
    /// Maps a data type to its single handler; it is used only from the main thread, through
    /// RegisterHandler, Decode and CloseClient.
    /// </summary>
    private Dictionary<short, Action<byte[]>> itsListOfDataHandler = new Dictionary<short, Action<byte[]>>();
    
    /// <summary>
    /// Filled by worker threads or the timeout coroutine and emptied by Update; every access locks
    /// the queue object itself.
    /// </summary>
    private Queue<ServerConnection> connectEvents;
    private Queue<string> connectionFailedEvents;
    private Queue<ServerConnection> disconnectEvents;
    private Queue<bool> serverClosedEvents;

    private Queue<int> sentItems;
    private Queue<TTTCPTransmissionProtocol.DataPackage> startReceivingData;
    private Queue<TTTCPTransmissionProtocol.DataPackage> receivedItems;

    private Queue<Exception> exceptions;
    /// <summary>
    /// Lets worker threads ask for CloseClient, which Update then runs on the main thread.
    /// </summary>
    private Queue<bool> closeClientQueue;

    #endregion

    #region PROPERTIES

    public bool IsConnected => serverConnection != null && serverConnection.IsConnected;

    #endregion

    #region DELEGATES

    /// <summary>
    /// called when when data reveives an id record
    /// 1 - amount of byte
    /// 2 - reciving guid
    /// </summary>
    public Action<int, Guid> EventStartReceivingData;

    public Action<int> EventSentServerData;
    		
    public Action<byte[], int> EventReceivedServerData;	// called, when data was received from another servers

    public Action<string, float, Guid> EventReceivingDataProgress;	// called, when data was received from another servers (progress from 0 to 1)
    public Action<string, float, Guid> EventSendingDataProgress;	// called, when data was sent (progress from 0 to 1)

    public Action<string, string> EventConnectedToServer;			// called, when client was connected to a server (bot ips (server, client)
    public Action<string> EventConnectionFailed;		// called, when connection failed
    public Action EventSessionClosed;				// called, closed because the servers closed
    public Action<string> EventDisconnectedFromServer;	// called, when client disconnected from server
    public Action<Exception> EventException;			// called, when exception is thrown

    #endregion

    /// <summary>
    /// The pause is one second divided by the rate, truncated: a rate of 60 gives (int)16.67 = 16
    /// ms.
    /// </summary>
    public void Init(int port)
    {
        this.port = port;
        
        receivedItems = new Queue<TTTCPTransmissionProtocol.DataPackage>();
        sentItems = new Queue<int>();
        connectEvents = new Queue<ServerConnection>();
        disconnectEvents = new Queue<ServerConnection>();
        serverClosedEvents = new Queue<bool>();
        connectionFailedEvents = new Queue<string>();
        exceptions = new Queue<Exception>();
        startReceivingData = new Queue<TTTCPTransmissionProtocol.DataPackage>();
        closeClientQueue = new Queue<bool>();

        initialized = true;

        readPauseMillis = (int)(1 / readRate * 1000);
        writePauseMillis = (int)(1 / writeRate * 1000);
    }

    /// <summary>
    /// Uses the port stored by Init; the connect runs on its own thread while a coroutine enforces
    /// a two-second timeout.
    /// </summary>
    public void ConnectToServer(IPAddress ipAddress)
    {
        Debug.Log("Connect to server " + ipAddress + ":" + port);
        
        serverEndpoint = new IPEndPoint(ipAddress, port);
        waitForServerConnectionThread = new Thread(AttemptConnection);
        waitForServerConnectionThread.Start();
        StartCoroutine ("AttemptConnectionTimeout");
    }

    /// <summary>
    /// If no connection object exists after two seconds, a failure for the target address is queued
    /// and the client is closed. Update stops this coroutine when it drains a failure, so a failure
    /// reported by the connect thread is not followed by a second one from here.
    /// </summary>
    private System.Collections.IEnumerator AttemptConnectionTimeout()
    {
        yield return new WaitForSeconds(2.0f); 
	    if (serverConnection == null)
	    {
		    lock(connectionFailedEvents)
			    connectionFailedEvents.Enqueue(serverEndpoint.Address + "");
		    CloseClient(); // close client
	    }
    }

    /// <summary>
    /// Reistrierung functions aufRufen, wenn registrierter DatenTyp empfangen wurde
    /// </summary>
    /// <param name="theDataType">KAnal Name</param>
    /// <param name="theHandler">Function aufRuf</param>
    public void RegisterHandler(short theDataType, Action<byte[]> theHandler)
    {
	    // The first handler for a type stays; a second registration only logs an error.
	    if (!itsListOfDataHandler.ContainsKey(theDataType))
		    itsListOfDataHandler.Add(theDataType, theHandler);
	    else
		    Debug.LogError("Hanlder for Datatype: " + theDataType + " already registered");
    }
    /// <summary>
    /// UnRegistiert alle Function AufRufe
    /// </summary>
    public void UnregisterHandlers()
    {
	    // CloseClient calls this, so handlers have to be registered again before the next
	    // connection.
	    itsListOfDataHandler.Clear();
	    Debug.Log("UnregisterHandlers");
    }
    bool Decode(byte[] theReceivedData)
    {
	    // Reads the first two bytes as the type in host byte order, matching the BitConverter
	    // encoding in SendData. On a little-endian machine the bytes 05 00 AA BB give type 5 and
	    // payload AA BB.
	    short data_type = BitConverter.ToInt16(theReceivedData, 0);

	    // Always 2, the size of a short.
	    int dataTypeSize = BitConverter.GetBytes(data_type).Length;
	    byte[] r_recivedData = new byte[theReceivedData.Length - dataTypeSize];
	    for (int i = 0; i < r_recivedData.Length; i++)
	    {
		    r_recivedData[i] = theReceivedData[i + dataTypeSize];
	    }

	    // Returns false when no handler exists; Update then hands the whole package payload, type
	    // bytes included, to EventReceivedServerData.
	    if (itsListOfDataHandler.ContainsKey(data_type))
	    {
		    itsListOfDataHandler[data_type].Invoke(r_recivedData);
		    return true;
	    }

		return false;
    }
    
    private int frameCount = 0;
    private void Update() {
	    
	    frameCount = Time.frameCount;

	    #region DELEGATE CALL
	    if (!initialized)
		    return;

		// Close requests are handled first; the disconnect event that CloseConnection queues is
		// then delivered later in this same Update.
		lock (closeClientQueue)
		{
			if (closeClientQueue.Count > 0)
			{
				closeClientQueue.Clear();
				CloseClient();
			}
		}

		lock (serverClosedEvents) {
            if(serverClosedEvents.Count > 0) {
                serverClosedEvents.Clear();
                if(EventSessionClosed != null)
                    EventSessionClosed();
            }
        }

        lock (connectEvents)
        {
            while(connectEvents.Count > 0) {
                ServerConnection sc = connectEvents.Dequeue();
                if(EventConnectedToServer != null)
                {
                    IPAddress address = IPAddress.Parse( sc.itsIP );
                    if(address.IsIPv4MappedToIPv6) 
                    {
                        address = address.MapToIPv4();	// hack to get IPv4 address from MIX address
                    }
                    EventConnectedToServer( address + "", sc.itsServerIP );
                }

            }
        }

        lock (connectionFailedEvents) {
            while(connectionFailedEvents.Count > 0) {
                string reason = connectionFailedEvents.Dequeue();
                // Stopping the timeout here keeps one failed attempt from raising a second failure
                // event.
                StopCoroutine ("AttemptConnectionTimeout");
                Debug.Log("connection failed event");
                if(EventConnectionFailed != null) EventConnectionFailed(reason);
            }
        }

        lock (disconnectEvents)
        {
            while(disconnectEvents.Count > 0) {
                ServerConnection d = disconnectEvents.Dequeue();
                if(EventDisconnectedFromServer != null) {
                    Debug.Log("EventDisconnectedFromServer: " + d.itsServerIP);
                    EventDisconnectedFromServer(d.itsServerIP);
                }

            }
        }

        lock (exceptions) {
            while(exceptions.Count > 0) {
                Exception e = exceptions.Dequeue();
                if(EventException != null)
                {
	                Debug.LogError("EventException: " + e);
                    EventException(e);
                }
            }                  
        }

        lock (receivedItems) {
	        while (receivedItems.Count > 0) {
		        TTTCPTransmissionProtocol.DataPackage recDataPackage = receivedItems.Dequeue();
		        // Packages are decoded in arrival order while receivedItems stays locked, so the
		        // read thread waits if it finishes another package meanwhile.
		        bool decodeResult = Decode(recDataPackage.Payload); 

		        if (!decodeResult) {
			        if (EventReceivedServerData != null)
				        EventReceivedServerData(recDataPackage.Payload, recDataPackage.Payload.Length);

		        }
	        }
        }

        lock (sentItems) {
            while(sentItems.Count > 0) {
                int length = sentItems.Dequeue();
                if(EventSentServerData != null)
                    EventSentServerData(length);
            }
        }

        lock (startReceivingData) {
            while(startReceivingData.Count > 0) {
                TTTCPTransmissionProtocol.DataPackage dataPackage = startReceivingData.Dequeue();
                if(EventStartReceivingData != null)
                    EventStartReceivingData((int)dataPackage.Header.MessageSize, dataPackage.Header.MessageID);
            }
        }
			
        // Progress queues belong to the current connection; once CloseClient sets it to null,
        // progress still queued on the old connection is not reported.
        if(serverConnection != null) {
            lock (serverConnection.receivingProgress) {
                while(serverConnection.receivingProgress.Count > 0) {
                    TTTCPTransmissionProtocol.TransmissionProgress transmissionProgress = serverConnection.receivingProgress.Dequeue();

                    if(EventReceivingDataProgress != null)
                        EventReceivingDataProgress(serverConnection.itsServerIP, transmissionProgress.progress, transmissionProgress.guid);
                }
            }

            lock (serverConnection.sendingProgress) {
                while(serverConnection.sendingProgress.Count > 0) {
                    TTTCPTransmissionProtocol.TransmissionProgress transmissionProgress = serverConnection.sendingProgress.Dequeue();

                    if(EventSendingDataProgress != null)
                    {
                        Guid guid = Guid.NewGuid();
                        EventSendingDataProgress(serverConnection.itsServerIP, transmissionProgress.progress, transmissionProgress.guid);
                    }
                }
            }
        }	
		#endregion    
        
    }

    /// <summary>
    /// Disabling the component closes the connection and clears handlers.
    /// </summary>
    private void OnDisable() {
        CloseClient();
    }

    #region READ WRITE AND CONNECT NETWORK
     
    
	/// <summary>
	/// Runs on the connect thread. A failed connect queues a connection-failed event for the
	/// address; a failure while creating or configuring the socket is queued as an exception
	/// instead.
	/// </summary>
	private void AttemptConnection()
	{
		Debug.Log("Start attempt connection thread");
		Socket socket;
		try
		{
			socket = new Socket(serverEndpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            socket.SendBufferSize = this.SendBufferSize;
			try
			{
				socket.Connect(serverEndpoint);
				Debug.Log("Connected to servers socket");
				// Assigned from this thread; the timeout coroutine and Update read it from the
				// main thread.
				serverConnection = new ServerConnection(this, socket);
				lock(connectEvents)
					connectEvents.Enqueue(serverConnection);
				// The connect event is queued before the threads start.
				serverConnection.StartCommunication();
			}
			catch (Exception e)
			{
				Debug.Log ("connection failed with error: " + e.Message);
				lock (connectionFailedEvents)
					connectionFailedEvents.Enqueue(serverEndpoint.Address + "");
			}
        }
		catch (Exception e)
		{
			lock(exceptions)
				exceptions.Enqueue(e);
		}
	}
	#endregion
	
	#region EVENTFUNCTIONS

    /// <summary>
    /// Function to send data to a server
    /// </summary>
    /// <param name="theDataType">Register Name of Data</param>
    /// <param name="theData">Data, that will be sent</param>
    /// <param name="theGuid">optional guid of data (use for progression tracking)</param>
    public void SendData(short theDataType, byte[] theData, Guid theGuid)
    {
	    byte[] data_type = BitConverter.GetBytes(theDataType);
	    var t = new byte[data_type.Length + theData.Length];
	    data_type.CopyTo(t, 0);
	    theData.CopyTo(t, data_type.Length);

	    if (theGuid == Guid.Empty)
		    theGuid = Guid.NewGuid();

	    serverConnection?.SendData(t, theGuid);
    }

    /// <summary>
    /// Returns at once if Init has not run. Otherwise it closes the connection and drops the
    /// reference, aborts a connect thread still running, and clears all handlers.
    /// </summary>
    public void CloseClient() {
        if(!initialized)
            return;

        if(serverConnection != null) {
            serverConnection.CloseConnection();
            serverConnection = null;
        }

        if(waitForServerConnectionThread != null && waitForServerConnectionThread.IsAlive)
            waitForServerConnectionThread.Abort();

        UnregisterHandlers();
    }

    public bool IsConnectedToServer()
    {
        return serverConnection != null && serverConnection.IsConnected;
    }

	#endregion
	
    #region SERVERCONNECTION CLASS

    /// <summary>
    /// Owns the connected socket, the outgoing queue and the two worker threads, and reports
    /// results through the queues of the owning client.
    /// </summary>
    public class ServerConnection {

        public Queue<TTTCPTransmissionProtocol.TransmissionProgress> receivingProgress { get; private set;}
        public Queue<TTTCPTransmissionProtocol.TransmissionProgress> sendingProgress { get; private set;}

        private TTTCPClient tcpClient;
        private Thread readThread;
        private Thread writeThread;
        private Socket clientSocket;
        private bool maintainingConnectionToServer;
        private Queue<TTTCPTransmissionProtocol.DataPackage> writeQueue;
        private string serverIP;

        /// <summary>
        /// Reflects the socket's Connected flag, which is updated by socket operations.
        /// </summary>
        public bool IsConnected {
            get{ return clientSocket != null && clientSocket.Connected; }
        }

        public string itsServerIP
        {
            get { return serverIP; }
        }
        
        public string itsIP
        {
            get { return ((IPEndPoint) clientSocket.LocalEndPoint).Address + ""; }
        }

        public ServerConnection( TTTCPClient tcpClient, Socket socket) {
            this.tcpClient = tcpClient;
            clientSocket = socket;
            // The server address is stored as a string once, at construction, and used for the
            // disconnect and progress events.
            serverIP = ((IPEndPoint) socket.RemoteEndPoint).Address + "";

            writeQueue = new Queue<TTTCPTransmissionProtocol.DataPackage>();
            receivingProgress = new Queue<TTTCPTransmissionProtocol.TransmissionProgress>();
            sendingProgress = new Queue<TTTCPTransmissionProtocol.TransmissionProgress>();
        }

        /// <summary>
        /// Both threads loop until the flag is cleared by CloseConnection.
        /// </summary>
        public void StartCommunication()
        {
	        Debug.Log("Start communication threads with server");
            maintainingConnectionToServer = true;
            readThread = new Thread(ReadFromServer);
            readThread.Start();
            writeThread = new Thread(WriteToServer);
            writeThread.Start();
        }

        /// <summary>
        /// The header carries the payload size and guid; the write thread sends the package later.
        /// </summary>
        public void SendData(byte[] bytesToSend, Guid guid) {
            TTTCPTransmissionProtocol.Header header = new TTTCPTransmissionProtocol.Header();
            header.MessageSize = (uint)bytesToSend.Length;
            header.MessageID = guid;

            TTTCPTransmissionProtocol.DataPackage dataPackage = new TTTCPTransmissionProtocol.DataPackage();
            dataPackage.Header = header;
            dataPackage.Payload = bytesToSend;

            lock (writeQueue) {
                writeQueue.Enqueue(dataPackage);
            }
        }

        public void CloseConnection()
        {
            // The flag is cleared before the socket closes, so exceptions the worker threads get
            // from the closed socket are not reported and do not request another close.
            maintainingConnectionToServer = false;
            try {
                Debug.Log("Close connection, shutdown and close client socket");
                clientSocket.Shutdown(SocketShutdown.Both);
                clientSocket.Close();
            }
            catch(Exception ex) {
                Debug.LogError("Socket close exception: " + ex);
            }

            // A disconnect event is queued whatever caused the close.
            lock (tcpClient.disconnectEvents) {
                tcpClient.disconnectEvents.Enqueue(this);
            }
        }

        /// <summary>
        /// Sends at most one package per iteration, so with waitWrite on, throughput is one package
        /// per writePauseMillis. Progress 0 is queued before WriteData, which receives the same
        /// queue for later progress.
        /// </summary>
        private void WriteToServer()
        {
            while( maintainingConnectionToServer ) {
                if( writeQueue.Count > 0 ) {
                    TTTCPTransmissionProtocol.DataPackage dataPackage;
                    lock (writeQueue) {
                        dataPackage = writeQueue.Dequeue();
                    }
                    try {
                        lock (sendingProgress) {
                            sendingProgress.Enqueue(new TTTCPTransmissionProtocol.TransmissionProgress(0, dataPackage.Header.MessageID));
                        }
                        int dataLength = TTTCPTransmissionProtocol.WriteData(clientSocket, dataPackage, sendingProgress);
                        
                        lock (tcpClient.sentItems) {
						tcpClient.sentItems.Enqueue( dataLength);
                        }

                    }
                    catch( Exception ex) {
                        // While the connection is still wanted, an error is reported and a close
                        // is requested; the loop ends either way.
                        if(maintainingConnectionToServer)
                        {
                            lock(tcpClient.exceptions)
                                tcpClient.exceptions.Enqueue(ex);

                            lock(tcpClient.closeClientQueue)
                                tcpClient.closeClientQueue.Enqueue(true);
                        }
					    break;
                    }
                }

                if( tcpClient.waitWrite )
                    System.Threading.Thread.Sleep( tcpClient.writePauseMillis );
            }
        }

        /// <summary>
        /// ReadData fills startReceivingData and receivingProgress as a package arrives. A Zero
        /// result counts as the server closing the session; an Invalid result is thrown into the
        /// catch and handled like any read error.
        /// </summary>
        private void ReadFromServer() {
            while (maintainingConnectionToServer) {
                try
                {
                    var readResult = TTTCPTransmissionProtocol.ReadData(clientSocket, out TTTCPTransmissionProtocol.DataPackage dataPackage, tcpClient.startReceivingData, receivingProgress);
                    if (readResult == TTTCPTransmissionProtocol.ReadDataCode.Zero)
                    {
                        if (maintainingConnectionToServer)
                        {
                            lock (tcpClient.serverClosedEvents)
                                tcpClient.serverClosedEvents.Enqueue(true);
                            lock (tcpClient.closeClientQueue)
                                tcpClient.closeClientQueue.Enqueue(true);
                        }
                        break;
                    }
                    if (readResult == TTTCPTransmissionProtocol.ReadDataCode.Invalid)
                        throw new Exception("Received data that should not be received - data stream could be corrupted");

                    lock (tcpClient.receivedItems)
                    {
                        tcpClient.receivedItems.Enqueue(dataPackage);
                    }
                }
                catch (Exception ex)
                {
                    if (maintainingConnectionToServer)
                    {
                        lock (tcpClient.exceptions)
                            tcpClient.exceptions.Enqueue(ex);

                        lock (tcpClient.closeClientQueue)
                            tcpClient.closeClientQueue.Enqueue(true);
                    }
                    break;
                }

                // The sleep comes after each complete package, which limits how many packages are
                // read per second.
                if (tcpClient.waitRead)
                    Thread.Sleep(tcpClient.readPauseMillis);
            }
        }

    }

    #endregion

}
