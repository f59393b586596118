using System;
using System.IO;
 using System.Text;
 using System.Net.Sockets;

namespace SimpleFTP
{
 // State object for reading client data asynchronously
 public class DataStateObject {    
  // Size of receive buffer.
  public const int BufferSize = 512;
    
  // Receive buffer.
  public byte[] buffer = new byte[BufferSize];

  // File Buffer. (Used for Streaming DCC...)
  public byte[] bufferupload;

  // Received data string.
  public StringBuilder sb = new StringBuilder();

  /// <summary>
  /// Stays null until a file is opened for the transfer.
  /// </summary>
  public FileStream fs = null;
    
  // Client socket.
  public Socket workSocket = null;

  /// <summary>
  /// Running total kept across the asynchronous callbacks of one transfer.
  /// </summary>
  public int BytesTransfered = 0;

  public FTPMonitor ftpmonitor;
 }
}
