/*
 * Buffers log text in memory: callers write through logWriter after Init, and logIt returns
 * everything written so far as ASCII text. Init must run before any other member.
 */
using System;
using System.IO;
using System.Text;

namespace Welsano.Core {
	public class FtpLogger {
		private MemoryStream memStream;
		public StreamReader logReader;
		public StreamWriter logWriter;

			public FtpLogger() {
			
			}

			public void Init() {
				memStream = new MemoryStream();
				logWriter = new StreamWriter(memStream);
				logReader = new StreamReader(memStream);
			}
			
			public string logIt() {
				// Only text that has been flushed is in the buffer, so call Flush first; ToArray
				// copies the whole buffer regardless of the read position.
				return FromASCIIByteArray(memStream.ToArray());
			}

			public string FromASCIIByteArray(Byte[] characters) {
			    ASCIIEncoding encoding = new ASCIIEncoding();
			    return encoding.GetString(characters);
			} 
	
			public void Close() {
				logWriter.Flush();
				logWriter.Close();
			  logReader.Close();
				memStream.Close();
			}
			
			public void Flush() {
				logWriter.Flush();
				memStream.Flush();
			
			}


	}	


}
