using System;
using System.Net.Sockets;
using System.Collections.Generic;

public static class TTTCPTransmissionProtocol
{
	//creating the message for sending comm
	//two parts: Header - one part tells the message size, the other part is an unique id for the message
	//payload - the actual data

	public struct Header
	{
		public Guid MessageID { get; set; }

		public uint MessageSize { get; set; }
	}

	public struct TransmissionProgress
	{
		public float progress;

		public Guid guid;

		public TransmissionProgress(float progress, Guid guid) 
			
		{
			this.progress = progress;
			this.guid = guid;
		}
	}

	public struct DataPackage
	{
		public TTTCPTransmissionProtocol.Header Header;

		public byte[] Payload;
	}

	public enum ReadDataCode
	{
		Zero, //if you read 0 for the amoutn read while you want to read at least 1 Byte of data

		Invalid, //an unexpected error happened. e.g. the Header was incomplete because of an unexpected data stream

		Ok
	}

	/// <summary>
	/// Reads data from a sosket and produces a data package
	/// 
	/// Also returns errors in the read process and amount read to the caller
	/// </summary>
	/// <returns>The data.</returns>
	/// <param name="socket">Socket to read from</param>
	/// <param name="dataPackage">Data package that was retrieved from the socket</param>
	public static ReadDataCode ReadData(
		Socket socket,
		out DataPackage dataPackage,
		Queue<DataPackage> startReceivingData = null,
		Queue<TransmissionProgress> receivingProgress = null
	)
	{
		dataPackage = new DataPackage();

		int totalAmountReadFromSocketThisTime = 0;
		int expectedHeaderSize = 16 + 4; //16 byte guid and 4 byte uint

		//Create a fixed size byte array that is the same as the header size

		byte[] headerTempArray = new byte[expectedHeaderSize];

		while (totalAmountReadFromSocketThisTime < expectedHeaderSize)
		{
			int currentAmount = socket.Receive(
				headerTempArray, //place to save the bytes
				totalAmountReadFromSocketThisTime, //Index of array to start saving read data at.
				expectedHeaderSize - totalAmountReadFromSocketThisTime, //Amoutn of elements to read
				SocketFlags.None
			);

			//if it read 0 bytes it means connection is finisehd -> client disconnected. Throwing notification to server to end connection with this client
			if (currentAmount == 0) return ReadDataCode.Zero;

			totalAmountReadFromSocketThisTime += currentAmount;
		}

		//should actually not even reach here
		if (totalAmountReadFromSocketThisTime < expectedHeaderSize)
		{
			//incomplete header received.Something unexpected happened
			return ReadDataCode.Invalid;
		}

		//take this amoutn of DATA 

		byte[] messageId = new byte[16];
		Array.Copy(headerTempArray, messageId, 16);

		//create new header to pass back to the original caller
		Header erspHeader = new Header();
		erspHeader.MessageID = new Guid(messageId);
		erspHeader.MessageSize = BitConverter.ToUInt32(headerTempArray, 16);

		dataPackage.Header = erspHeader;

		if (receivingProgress != null)
		{
			lock (receivingProgress)
			{
				receivingProgress.Enqueue(new TransmissionProgress(0, erspHeader.MessageID));
			}
		}

		if (startReceivingData != null)
		{
			lock (startReceivingData)
			{
				startReceivingData.Enqueue(dataPackage);
			}
		}

		//the buffer grows with the data that arrives, not with the size that the header declares
		byte[] recvBytes = new byte[0];

		long totalCompleteRead = 0;
		int currentCompleteRead = 0;

		DateTime startTimeRead = DateTime.UtcNow;

		while (totalCompleteRead < erspHeader.MessageSize)
		{
			int count = (int)Math.Min(erspHeader.MessageSize - totalCompleteRead, socket.ReceiveBufferSize);

			if (totalCompleteRead + count > recvBytes.Length)
			{
				Array.Resize(ref recvBytes, (int)Math.Min(erspHeader.MessageSize, Math.Max(totalCompleteRead + count, 2L * recvBytes.Length)));
			}

			currentCompleteRead = socket.Receive(recvBytes, (int)totalCompleteRead, count, SocketFlags.None);

			if (currentCompleteRead == 0) return ReadDataCode.Zero;

			totalCompleteRead += currentCompleteRead;

			if (receivingProgress != null)
			{
				lock (receivingProgress)
				{
					receivingProgress.Enqueue(new TransmissionProgress(
						(((float)totalCompleteRead) / ((float)erspHeader.MessageSize)), erspHeader.MessageID));
				}
			}
		}


		dataPackage.Payload = recvBytes;

		return ReadDataCode.Ok;
	}


	//message is a struct that consists of a guid and the actual message. The guid is actuallyh irrelevant but nice to have as debugging information
	//we dont actually have messages as we send it as a stream. But if you want to use message based protcol just extend the information trasmitted for the message type to automatically parse the information received and process it accordingly. 
	public static int WriteData(
		Socket socket,
		DataPackage message,
		Queue<TransmissionProgress> sendingProgress = null
	)
	{
		if (sendingProgress != null)
		{
			lock (sendingProgress)
			{
				sendingProgress.Enqueue(new TransmissionProgress(0, message.Header.MessageID));
			}
		}

		byte[] sendData = new byte[message.Header.MessageSize + 20];

		//copy flie guid and file size into the packet
		message.Header.MessageID.ToByteArray().CopyTo(sendData, 0);
		BitConverter.GetBytes(message.Header.MessageSize).CopyTo(sendData, 16);
		message.Payload.CopyTo(sendData, 20);

		DateTime startTime = DateTime.UtcNow;

		int totalDataSent = 0;

		while (totalDataSent < sendData.Length)
		{
			int dataSent = socket.Send(sendData, totalDataSent, Math.Min(sendData.Length - totalDataSent, socket.SendBufferSize), SocketFlags.None);

			totalDataSent += dataSent;

			if (sendingProgress != null)
			{
				lock (sendingProgress)
				{
					sendingProgress.Enqueue(new TransmissionProgress(
						((float)totalDataSent / (float)sendData.Length), message.Header.MessageID)
					);
				}
			}
		}

		return totalDataSent;
	}
}
