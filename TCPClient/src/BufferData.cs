/*
 * Holds the state for one piece of socket traffic: the socket that handles it, its bytes, the
 * remote end point and a timestamp, all settable after construction through properties.
 */
using System;
using System.Net.Sockets;

namespace TCPClient
{
    public class BufferData
    {
        /// <summary>
        /// The field is public and also wrapped by WorkSocket, so both read and write the same
        /// socket reference.
        /// </summary>
        public Socket workSocket;   //響應socket
        private byte[] data;    //數據
        private System.Net.EndPoint remoteEndPoint;//對端地址
        private DateTime timeFlag;  //時間標識
        
        /// <summary>
        /// 響應socket
        /// </summary>
        public Socket WorkSocket
        {
            get { return workSocket; }
            set { workSocket = value; }
        }
        /// <summary>
        /// 數據
        /// </summary>
        public byte[] Data 
        {
            get { return data; } 
            set { data = value; }
        }
        /// <summary>
        /// 遠端連接
        /// </summary>
        public System.Net.EndPoint RemoteEndPoint
        {
            get { return remoteEndPoint; }
            set { remoteEndPoint = value; }
        }
        /// <summary>
        /// 時間
        /// </summary>
        public DateTime TimeFlag
        {
            get { return timeFlag; }
            set { timeFlag = value; }
        }

        /// <summary>
        /// RemoteEndPoint stays null until assigned, and the data array is stored by reference, not
        /// copied.
        /// </summary>
        public BufferData(Socket sk,byte[] data)
        {
            workSocket = sk;  //套接字
            // Local time at construction, not at send or receive.
            timeFlag = System.DateTime.Now; //標識
            this.data = data;//數據
        }
    }
}
