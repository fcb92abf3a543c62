/*
 * Wraps the entry points of the native mxdev.dll for a GPRS modem: connecting, SMS send, receive
 * and delete, PIN and PUK handling, and raw AT commands. Every public method except ReceiveSMS
 * passes its arguments straight to the matching import and returns the native result unchanged, so
 * callers interpret the status codes. ReceiveSMS turns native memory into a managed SMS by copying
 * the fixed byte arrays of an SMS_r structure into strings. The class keeps no state of its own.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using alvinia;

namespace selmeria.w406
{
	public class GPRSFunction
	{
		/// <summary>
		/// Each error code is a single bit, so codes can be combined and tested with a bitwise AND;
		/// for example PINCODE_ERROR together with SIGNALSTRENGTH_ERROR gives 0x28.
		/// </summary>
		public const int BAUDRATE_ERROR_COM3=0x00000001;
		public const int BAUDRATE_ERROR_COM4=0x00000002;
		public const int FLOWCONTROL_ERROR=0x00000004;
		public const int PINCODE_ERROR=0x00000008;
		public const int TEMPERATURE_ERROR=0x00000010;
		public const int SIGNALSTRENGTH_ERROR=0x00000020;
		public const int RADIOBAND_ERROR=0x00000040;
		/// <summary>
		/// SetLastError=true on these imports lets callers read the native error code with
		/// Marshal.GetLastWin32Error right after a call.
		/// </summary>
		[DllImport("mxdev.dll", EntryPoint="GPRSConnect", SetLastError=true)]
		private static extern int CEGPRSConnect(bool bConnect, bool bReconnect, int nInterval);
		[DllImport("mxdev.dll", EntryPoint="GPRSAutoDetect", SetLastError=true)]
		private static extern int CEGPRSAutoDetect();
		[DllImport("mxdev.dll", EntryPoint="GetGPRSError", SetLastError=true)]
		private static extern int CEGetGPRSError();
		[DllImport("mxdev.dll", EntryPoint="SendSMS", SetLastError=true)]
		private static extern int CESendSMS(Byte[] PhoneNumber, [In]Byte[] Message);
		[DllImport("mxdev.dll", EntryPoint="tSendATCommand", SetLastError=true)]
		private static extern IntPtr CESendATCommand(Byte[] atcommand);
		[DllImport("mxdev.dll", EntryPoint="ReceiveSMS", SetLastError=true)]
		private static extern IntPtr CEReceiveSMS(UInt32 dwMessageID);
		[DllImport("mxdev.dll", EntryPoint="GetPINLockStatus", SetLastError=true)]
		private static extern int CEGetPINLockStatus();
		[DllImport("mxdev.dll", EntryPoint="PINAuthenticate", SetLastError=true)]
		private static extern int CEPINAuthenticate(Byte[] apin);
		[DllImport("mxdev.dll", EntryPoint="PUKAuthenticate", SetLastError=true)]
		private static extern int CEPUKAuthenticate(Byte[] ppin);
		[DllImport("mxdev.dll", EntryPoint="PINEnable", SetLastError=true)]
		private static extern int CEPINEnable(Byte[] epin);
		[DllImport("mxdev.dll", EntryPoint="PINDisable", SetLastError=true)]
		private static extern int CEPINDisable(Byte[] dpin);
		[DllImport("mxdev.dll", EntryPoint="SetPINCode", SetLastError=true)]
		private static extern int CESetPINCode(Byte[] oldpin, Byte[] newpin);
		[DllImport("mxdev.dll", EntryPoint="DetectConnection", SetLastError=true)]
		private static extern int CEDetectConnection();
		[DllImport("mxdev.dll", EntryPoint="DeleteSMS", SetLastError=true)]
		private static extern int CEDeleteSMS(UInt32 dwMessageID);
		public GPRSFunction()
		{
		}
		~GPRSFunction()
		{
		}
		public int DeleteSMS(UInt32 dwSMSID)
		{
			return CEDeleteSMS(dwSMSID);
		}
		public int DetectConnection()
		{
			return CEDetectConnection();
		}
		public int GetPINLockStatus()
		{
			return CEGetPINLockStatus();
		}
		public int PINAuthenticate(Byte[] strpin)
		{
			return CEPINAuthenticate(strpin);
		}
		public int PUKAuthenticate(Byte[] strpin)
		{
			return CEPUKAuthenticate(strpin);
		}
		public int PINEnable(Byte[] strpin)
		{
			return CEPINEnable(strpin);
		}
		public int PINDisable(Byte[] strpin)
		{
			return CEPINDisable(strpin);
		}
		public int SetPINCode(Byte[] stroldpin, Byte[] strnewpin)
		{
			return CESetPINCode(stroldpin, strnewpin);
		}
		/// <summary>
		/// The pointer is returned unread, and reading the buffer it addresses is left to the
		/// caller.
		/// </summary>
		public IntPtr SendATCommand(Byte[] atcmd)
		{
			return CESendATCommand(atcmd);
		}
		/// <summary>
		/// The reconnect flag and interval reach the driver exactly as given, with no range check
		/// here.
		/// </summary>
		public int GPRSConnect(bool bGPRSConnect, bool bReconnect, int nInterval)
		{
			return CEGPRSConnect(bGPRSConnect, bReconnect, nInterval);
		}
		public int GPRSAutoDetect()
		{
			return CEGPRSAutoDetect();
		}
		public int GetGPRSError()
		{
			return CEGetGPRSError();
		}
		public int SendSMS(Byte[] strPhoneNumber, Byte[] strMessage)
		{
			return CESendSMS(strPhoneNumber, strMessage);
		}
		/// <summary>
		/// Reads one stored message by ID, decodes each field as ASCII and cuts it at its
		/// terminator; for example a status array holding "READ" and then a NUL becomes "READ".
		/// </summary>
		public SMS ReceiveSMS(UInt32 dwMessageID)
		{
			string strDate, strTime, strStatus, strPhone, strMessage;
			SMS	new_sms=new SMS();
			SMS_r tmp = new SMS_r();
			IntPtr tmpPtr = Marshal.AllocHGlobal(Marshal.SizeOf(tmp));
			Marshal.StructureToPtr(tmp, tmpPtr, false);
			try{
				// The structure is read from the pointer the driver returns, so the block
				// allocated above is freed first.
				Marshal.FreeHGlobal(tmpPtr);
				tmpPtr=CEReceiveSMS(dwMessageID);
				// The managed SMS_r is copied from the memory the driver returned.
				tmp=(SMS_r)(Marshal.PtrToStructure(tmpPtr, typeof(SMS_r)));
				ASCIIEncoding enc=new ASCIIEncoding();
				// With ASCII, GetCharCount gives one character per byte, so the whole array is
				// decoded before the text is cut at the first NUL.
				strDate = enc.GetString(tmp.chDate, 0, enc.GetCharCount(tmp.chDate));
				strDate = strDate.Substring(0,strDate.IndexOf('\0'));
				new_sms.chDate=strDate;
				strTime = enc.GetString(tmp.chTime, 0, enc.GetCharCount(tmp.chTime));
				strTime = strTime.Substring(0,strTime.IndexOf('\0'));
				new_sms.chTime=strTime;
				strStatus = enc.GetString(tmp.chStatus, 0, enc.GetCharCount(tmp.chStatus));
				strStatus = strStatus.Substring(0,strStatus.IndexOf('\0'));
				new_sms.chStatus=strStatus;
				strPhone = enc.GetString(tmp.chPhoneNumber, 0, enc.GetCharCount(tmp.chPhoneNumber));
				strPhone = strPhone.Substring(0,strPhone.IndexOf('\0'));
				new_sms.chPhoneNumber=strPhone;
				strMessage = enc.GetString(tmp.chMessage, 0, enc.GetCharCount(tmp.chMessage));
				// The message body ends at the first carriage return rather than at a NUL.
				strMessage = strMessage.Substring(0,strMessage.IndexOf('\r'));
				new_sms.chMessage=strMessage;
			}catch(Exception){}
			return new_sms;
		}
	}
}
