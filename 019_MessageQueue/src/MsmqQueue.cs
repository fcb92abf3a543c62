/*
 * Five writer threads and one reader thread exchange short ASCII text messages through a Windows
 * CE point-to-point message queue, reached by P/Invoke into coredll. Each instance opens its own
 * handle to the queue named "Test", either write-only or read-only as chosen in the constructor.
 * Main starts the reader first, and calls setparams on each writer before starting its thread.
 * Once Enter is pressed, the writers are closed and bQuit is set, so the reader loop stops, and
 * then the reader's handle is closed.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
namespace MessageQueue
{
	internal class MsmqQueue
	{
	
		//Apis to wrap Windows CE CAPI MSMQ functions. 
		[StructLayout(LayoutKind.Sequential)]
			public struct MSGQUEUEOPTIONS
			{
			public uint          dwSize;				
			public uint              dwFlags;				
			public uint  dwMaxMessages;		
			public uint cbMaxMessage;				
			public bool            bReadAccess;		
		}
		static public uint MSGQUEUE_NOPRECOMMIT= 0x00000001;
		static public uint MSGQUEUE_ALLOW_BROKEN= 0x00000002;
	
		[DllImport("coredll.dll",EntryPoint="WaitForSingleObject",SetLastError=true)]
		private static extern uint WaitForSingleObject(IntPtr hHandle,int wait); 
		[DllImport("coredll.dll",EntryPoint="CreateMsgQueue",SetLastError=true)]
		private static extern IntPtr CreateMsgQueue(string name,
			ref MSGQUEUEOPTIONS  options);
		[DllImport("coredll.dll",EntryPoint="ReadMsgQueue",SetLastError=true)]
		private static extern bool ReadMsgQueue(IntPtr hMsgQ,
			[Out] byte[] lpBuffer, uint cbBufSize, ref uint lpNumRead, int dwTimeout, ref uint pdwFlags);
		[DllImport("coredll.dll",EntryPoint="WriteMsgQueue",SetLastError=true)]
		private static extern bool WriteMsgQueue(IntPtr hMsgQ,
			byte[] lpBuffer, uint cbBufSize, int dwTimeout, uint pdwFlags);
		[DllImport("coredll.dll",EntryPoint="CloseMsgQueue",SetLastError=true)]
		private static extern bool CloseMsgQueue(IntPtr hMsgQ);
	
		static void Main(string[] args)
		{
			MsmqQueue m1 = new MsmqQueue(false);
			MsmqQueue m2 = new MsmqQueue(false);
			MsmqQueue m3 = new MsmqQueue(false);
			MsmqQueue m4 = new MsmqQueue(false);
			MsmqQueue m5 = new MsmqQueue(false);
			MsmqQueue m6 = new MsmqQueue(true);
			Thread t1,t2,t3,t4,t5,t6;

			t6 = new Thread(new ThreadStart(m6.listen));
			t6.Start();
			
			t1 = new Thread(new ThreadStart(m1.write));
			m1.setparams("queue1:",30,100);
			t1.Start();
			t2 = new Thread(new ThreadStart(m2.write));
			m2.setparams("queue2:",30,110);
			t2.Start();
			t3 = new Thread(new ThreadStart(m3.write));
			m3.setparams("queue3:",30,120);
			t3.Start();
			t4 = new Thread(new ThreadStart(m4.write));
			m4.setparams("queue4:",30,90);
			t4.Start();
			t5 = new Thread(new ThreadStart(m5.write));
			m5.setparams("queue5:",30,80);
			t5.Start();
			
			Console.ReadLine();
			m1.close();m2.close();m3.close();m4.close(); m5.close();
			m6.bQuit=true;
			// Two seconds is longer than the reader's one-second wait, so its loop can see bQuit
			// and leave before the handle is closed.
			Thread.Sleep(2000);
			m6.close();
		}
	
		private IntPtr hMSMQ = IntPtr.Zero;
		private bool bReadAccess = false;
		private bool bQuit = false;
		private int  nTimes=0;
		private string data="";
		private int nSleep=0;
	
		public MsmqQueue(bool bRead)
		{
			bReadAccess = bRead;
			MSGQUEUEOPTIONS opt = new MSGQUEUEOPTIONS();
			opt.dwFlags = MSGQUEUE_NOPRECOMMIT | MSGQUEUE_ALLOW_BROKEN ;			
			opt.dwMaxMessages = 0 ;							
			// 1024 bytes matches the receive buffer size in listen.
			opt.cbMaxMessage = 1024 ;							
			opt.bReadAccess = bReadAccess;				
			// dwSize is filled in last, from the marshaled layout of the struct.
			opt.dwSize = (uint)Marshal.SizeOf(opt) ;
			hMSMQ = CreateMsgQueue("Test", ref opt);
		}
	
		public void setparams(string _data, int _nTimes, int _nSleep)
		{
			data = _data;
			nTimes = _nTimes;
			nSleep = _nSleep;
		}
		
		
		public void write()
		{
			// The post-decrement sends nTimes messages counting down. With 30, the messages run
			// "queue1:29" down to "queue1:0".
			while(nTimes-->0)
			{
				String stat ;
				stat=data+nTimes.ToString();
				byte[] cbTemp = System.Text.Encoding.ASCII.GetBytes(stat);
				uint cbLen = (uint)cbTemp.Length ;
				// Waits up to 500 ms for room in the queue.
				WriteMsgQueue(hMSMQ, cbTemp, cbLen, 500, 0) ;
				Thread.Sleep(nSleep);
			}
			Console.WriteLine(data+"closed");
		}

		public void listen()
		{
			byte[] buffer	 = new byte[1024] ;
			uint dwRcvLen	 = 0 ;
			uint ptr   = 0 ;
			string sRcv;
			if(bReadAccess)
			{
				while(!bQuit)
				{
					// A result of 0 means a message is ready. The 1000 ms timeout lets the loop
					// recheck bQuit each second.
					if(WaitForSingleObject(hMSMQ,1000) == 0)
					{
						// The flags are passed by reference, so they are reset before every read.
						ptr=0;
						ReadMsgQueue(hMSMQ, buffer, (uint)buffer.Length, ref dwRcvLen, -1, ref ptr);
						// Only the dwRcvLen bytes written by this read are decoded.
						sRcv = Encoding.ASCII.GetString (buffer, 0, (int)dwRcvLen) ;
						Console.WriteLine("Received:"+sRcv);
					}
				}
			}
			Console.WriteLine("Receive Queue closed");
			
		}           

		public void close()
		{
			CloseMsgQueue(hMSMQ);
		}
	
		
		
	}
}
