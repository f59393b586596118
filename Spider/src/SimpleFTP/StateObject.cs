 using System.Text;
 using System.Net.Sockets;

namespace SimpleFTP
{
 // State object for reading client data asynchronously
 public class StateObject {    
  // Size of receive buffer.
  public const int BufferSize = 512;
    
  // Receive buffer.
  public byte[] buffer = new byte[BufferSize];
    
  // Received data string.
  public StringBuilder sb = new StringBuilder();
    
  // Client socket.
  public Socket workSocket = null;
  
  // the status code returned from the server
  public string scode = string.Empty;

 // Received data string.
 public StringBuilder multires = new StringBuilder();
 }
}
