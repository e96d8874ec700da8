/*
 * Receiver for transfer events and data: start, finish, timeout, and buffer processing, plus a
 * fullness flag.
 */
using System;

namespace UFE_DramedorFrontEnd.Thread
{
	public interface IUFE_ThreadSyncWriter
	{
		bool IsFull { get; }
		void onXferStarting(	Func<ulong> x_xferBytes, DateTime x_startTime,
										int x_EPinBufSz, int x_EPinPacketsPerXfer);
		void onXferFinished();
		void onTimeoutError();
		uint processBufferAndWrite(byte[] x_buf, int x_len, bool x_remainingBytes);
	}
}
