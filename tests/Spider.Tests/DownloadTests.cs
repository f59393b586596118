/*
 * DCCSender serves a byte array on a loopback port from its own thread. DownloadTests drives
 * DownloadManager the way IRC messages would: ProcessFileRequest raises a request event whose
 * TransferID the test passes to StartDCCFileTransfer, and the manager connects to the sender. The
 * handlers write into instance fields that each test then checks; xUnit creates a new instance for
 * every test, so these fields start fresh. The last tests go through the main form, and one
 * compares the free-space reader with DriveInfo.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DownloadHandler;
using Xunit;

namespace Spider.Tests
{
	/// <summary>
	/// A DCC sender of the tests' own on 127.0.0.1: sends the file from an offset in small chunks,
	/// then reads what the receiver sends back (DCC acks) until the receiver closes.
	/// </summary>
	public class DCCSender
	{
		private TcpListener listener;
		private byte[] data;
		private int intOffset;
		public int Port;

		public DCCSender(byte[] data, int offset)
		{
			this.data = data;
			this.intOffset = offset;
			// Port 0 lets the system choose a free port, read back from LocalEndpoint for the test
			// to pass on.
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			Thread thread = new Thread(new ThreadStart(Send));
			// A background thread cannot keep the test process alive if the sender is stuck.
			thread.IsBackground = true;
			thread.Start();
		}

		private void Send()
		{
			try
			{
				IAsyncResult ar = listener.BeginAcceptSocket(null, null);
				// With no connection within 5 seconds the sender gives up; finally still stops the
				// listener.
				if(!ar.AsyncWaitHandle.WaitOne(5000))
					return;
				Socket sck = listener.EndAcceptSocket(ar);
				// The data goes out in 512-byte chunks 3 ms apart. From offset 0, 20000 bytes take
				// 40 sends, the last one of 32 bytes.
				for(int pos = intOffset; pos < data.Length; pos += 512)
				{
					sck.Send(data, pos, Math.Min(512, data.Length - pos), SocketFlags.None);
					Thread.Sleep(3);
				}
				// Acks are drained until the receiver closes (Receive returns 0), or for 2 seconds
				// of silence, which throws and is swallowed.
				sck.ReceiveTimeout = 2000;
				byte[] ack = new byte[4];
				try
				{
					while(sck.Receive(ack) > 0)
					{
					}
				}
				catch
				{
				}
				sck.Close();
			}
			catch
			{
			}
			finally
			{
				listener.Stop();
			}
		}
	}

	public class DownloadTests
	{
		private DCCFileTransfer requested;
		private string strResumeMessage;
		/// <summary>
		/// Set by the HistoryAdded handler; the tests wait on it for a transfer to end.
		/// </summary>
		private ManualResetEvent finished = new ManualResetEvent(false);
		private string strLastSpeed;
		private int intRequests = 0;

		private static byte[] MakeData(int length)
		{
			byte[] data = new byte[length];
			for(int i=0; i<length; i++)
				data[i] = (byte)(i * 7 + i / 256);
			return data;
		}

		/// <summary>
		/// A transfer of unknown size never says it is complete: wait for the last bytes.
		/// </summary>
		private static byte[] ReadWhenComplete(string file, int length)
		{
			// This polls up to 100 times, 50 ms apart, then reads whatever is there.
			for(int i=0; i<100 && (!File.Exists(file) || new FileInfo(file).Length < length); i++)
				Thread.Sleep(50);
			return File.ReadAllBytes(file);
		}

		private DownloadManager NewManager(string folder, int max)
		{
			DownloadManager dm = new DownloadManager(folder, max, 60, 60, 180);
			dm.OnDCCFileTransferRequest += new DownloadManager.DCCFileTransferRequestEventHandler(dm_OnDCCFileTransferRequest);
			dm.OnDCCFileTransferRequestResume += new DownloadManager.DCCFileTransferRequestResumeEventHandler(dm_OnDCCFileTransferRequestResume);
			dm.OnDCCFileTransferStatusChange += new DownloadManager.DCCFileTransferStatusChangeEventHandler(dm_OnDCCFileTransferStatusChange);
			dm.HistoryAdded += new HistoryEventHandler(dm_HistoryAdded);
			// The handlers are attached before Load, so anything Load raises is recorded too.
			dm.Load();
			return dm;
		}

		private void dm_OnDCCFileTransferRequest(object sender, DownloadManager.DCCFileTransferRequestEventArgs e)
		{
			requested = e.TransferRequest;
			intRequests++;
		}

		private void dm_OnDCCFileTransferRequestResume(object sender, DownloadManager.DCCFileTransferRequestResumeEventArgs e)
		{
			strResumeMessage = e.ResumeMessage;
		}

		private void dm_OnDCCFileTransferStatusChange(object sender, DownloadManager.DCCFileTransferStatusChangeEventArgs e)
		{
			// Only DOWNLOADING updates carry the speed the tests check.
			if(e.StatusType == DCCFileTransfer.TRANSFER_STATUS.DOWNLOADING)
				strLastSpeed = e.Speed;
		}

		private void dm_HistoryAdded(History history)
		{
			finished.Set();
		}

		[Fact]
		public void RequestedPackArrivesWholeAndGoesToHistory()
		{
			using(WorkFolder wf = new WorkFolder())
			{
				string folder = Path.Combine(wf.Path, "dl");
				byte[] data = MakeData(20000);
				DownloadManager dm = NewManager(folder, 3);
				dm.ProcessFileRequest("bot", "net", "pack one.bin", "Pack One", 4, "", "19.5 KB", "", SERVER_TYPE.XDCC);
				// The request event fires inside ProcessFileRequest, so its TransferID is
				// available at once.
				Assert.NotNull(requested);

				DCCSender sender = new DCCSender(data, 0);
				dm.StartDCCFileTransfer("bot", "pack one.bin", "127.0.0.1", sender.Port, data.Length, "net", requested.TransferID);
				Assert.True(finished.WaitOne(5000));

				Assert.Equal(data, File.ReadAllBytes(folder + "\\pack_one.bin"));
				// Chunks under 1 KB still make a speed.
				Assert.NotEqual("0.0 KB/s", strLastSpeed);
				Assert.Contains("Pack One", File.ReadAllText("History.xml"));
				// A second manager reads History.xml back, restoring the file name and folder.
				Assert.Equal(1, dm.GetTotalFilesTransferedToday());
				DownloadManager again = NewManager(folder, 3);
				Assert.Equal(1, again.History.Count);
				Assert.Equal("pack_one.bin", again.History[0].File);
				Assert.Equal(folder, again.History[0].Location);
			}
		}

		[Fact]
		public void PartialFileIsResumedAtItsEnd()
		{
			using(WorkFolder wf = new WorkFolder())
			{
				string folder = Path.Combine(wf.Path, "dl");
				byte[] data = MakeData(30000);
				byte[] part = new byte[12000];
				Array.Copy(data, part, part.Length);
				// A 12000-byte partial file already in the folder makes the manager ask for a
				// resume instead of connecting.
				File.WriteAllBytes(folder + "\\file.bin", part);
				DownloadManager dm = NewManager(folder, 3);
				dm.ProcessFileRequest("bot", "net", "file.bin", "File", 2, "", "29.3 KB", "", SERVER_TYPE.XDCC);

				DCCSender sender = new DCCSender(data, part.Length);
				// Port 5000 only appears in the RESUME message, followed by the 12000-byte
				// position. The real connection uses sender.Port in the accept below.
				dm.StartDCCFileTransfer("bot", "file.bin", "127.0.0.1", 5000, data.Length, "net", requested.TransferID);
				Assert.Equal("PRIVMSG bot :\u0001DCC RESUME file.bin 5000 12000\u0001\r\n", strResumeMessage);

				dm.ProcessDCCFileAccept("bot", "file.bin", sender.Port, part.Length, "net", requested.TransferID);
				Assert.True(finished.WaitOne(5000));
				Assert.Equal(data, File.ReadAllBytes(folder + "\\file.bin"));
				Assert.Equal(1, dm.History[0].Resumed);
			}
		}

		[Fact]
		public void TransferWhoseConnectionIsLostIsRequestedAgain()
		{
			using(WorkFolder wf = new WorkFolder())
			{
				string folder = Path.Combine(wf.Path, "dl");
				byte[] data = MakeData(20000);
				DownloadManager dm = NewManager(folder, 3);
				// This differs from NewManager's settings only in the third value, 1 instead of
				// 60.
				dm.ApplySettingsChanges(folder, 3, 1, 60, 180);
				dm.ProcessFileRequest("bot", "net", "cut.bin", "Cut", 5, "", "19.5 KB", "", SERVER_TYPE.XDCC);

				// The sender closes after the first 8000 bytes.
				DCCSender sender = new DCCSender(MakeData(8000), 0);
				dm.StartDCCFileTransfer("bot", "cut.bin", "127.0.0.1", sender.Port, data.Length, "net", requested.TransferID);
				// This waits up to 160 × 50 ms = 8 s for the second request event.
				for(int i=0; i<160 && intRequests < 2; i++)
					Thread.Sleep(50);
				Assert.Equal(2, intRequests);
			}
		}

		[Fact]
		public void SendOfUnknownSizeIsWrittenWithoutFailing()
		{
			using(WorkFolder wf = new WorkFolder())
			{
				string folder = Path.Combine(wf.Path, "dl");
				byte[] data = MakeData(3000);
				DownloadManager dm = NewManager(folder, 3);
				// The size is "???" and the length 0, so no HistoryAdded fires; the file is polled
				// instead.
				dm.ProcessFileRequest("bot", "net", "odd.bin", "Odd", 3, "", "???", "", SERVER_TYPE.XDCC);

				DCCSender sender = new DCCSender(data, 0);
				dm.StartDCCFileTransfer("bot", "odd.bin", "127.0.0.1", sender.Port, 0, "net", requested.TransferID);
				Assert.Equal(data, ReadWhenComplete(folder + "\\odd.bin", data.Length));
				Assert.NotNull(strLastSpeed);
			}
		}

		[Fact]
		public void QueuedTransferComesBackAfterRestart()
		{
			using(WorkFolder wf = new WorkFolder())
			{
				// With a maximum of 0, no request is sent; the pack stays queued locally and is
				// saved to Queues.xml.
				DownloadManager dm = NewManager("dl", 0);
				dm.ProcessFileRequest("bot", "net", "later.bin", "Later", 9, "", "1.0 MB", "", SERVER_TYPE.XDCC);
				Assert.Equal(0, intRequests);
				Assert.Contains("Later", File.ReadAllText("Queues.xml"));
				// Paused, then resumed: it is no longer saved as paused.
				dm.PauseTransfer(dm.Queues[0].ID);
				dm.ResumeTransfer(dm.Queues[0].ID);

				// After pause and resume, the reloaded entry shows as "Locally Queued" with its
				// pack and network.
				DownloadManager again = NewManager("dl", 0);
				Assert.Equal(1, again.Queues.Count);
				Assert.Equal("Later", again.Queues[0].Title);
				Assert.Equal("Locally Queued", again.Queues[0].Status);
				Assert.Equal(9, again.Queues[0].Pack);
				Assert.Equal("net", again.GetTransferNetwork(again.Queues[0].ID));
			}
		}

		[Fact]
		public void RemovedHandlerIsNoLongerCalled()
		{
			using(WorkFolder wf = new WorkFolder())
			{
				DownloadManager dm = NewManager("dl", 3);
				// A new delegate for the same method and target compares equal, so this detaches
				// the handler added in NewManager.
				dm.OnDCCFileTransferRequest -= new DownloadManager.DCCFileTransferRequestEventHandler(dm_OnDCCFileTransferRequest);
				dm.ProcessFileRequest("bot", "net", "a.bin", "A", 1, "", "1.0 KB", "", SERVER_TYPE.XDCC);
				Assert.Equal(0, intRequests);
			}
		}

		/// <summary>
		/// The conditions below are passed as JoinTests.Condition delegates, so they read the list
		/// through this field.
		/// </summary>
		private ListViewPlus.ListViewEx lvTransfers;

		private bool BothDownloading()
		{
			// Column 4 of a transfer row holds its status text.
			return lvTransfers.Items.Count == 2 && lvTransfers.Items[0].SubItems[4].Text == "Downloading" && lvTransfers.Items[1].SubItems[4].Text == "Downloading";
		}

		private bool TransfersListEmpty()
		{
			return lvTransfers.Items.Count == 0;
		}

		[Fact]
		public void CancelAllOnTheTransfersPageStopsEveryRunningTransfer()
		{
			using(new WorkFolder())
			{
				frmMain form = StartTests.StartWindow();
				try
				{
					DownloadManager dm = (DownloadManager)JoinTests.Field(form, "downloadManager");
					lvTransfers = (ListViewPlus.ListViewEx)JoinTests.Field(form, "lvTransfers");
					// 2,000,000 bytes make 3907 chunks with at least 3 ms sleep each, over 11 s
					// per file, so both are still running at the cancel.
					byte[] data = MakeData(2000000);
					foreach(string file in new string[] { "a.bin", "b.bin" })
					{
						dm.ProcessFileRequest("bot", "net", file, file, 1, "", "1.9 MB", "", SERVER_TYPE.XDCC);
						DCCSender sender = new DCCSender(data, 0);
						// The newest queue entry is the transfer just requested; the test's own
						// handlers are not attached to this manager.
						dm.StartDCCFileTransfer("bot", file, "127.0.0.1", sender.Port, data.Length, "net", dm.Queues[dm.Queues.Count - 1].ID);
					}
					JoinTests.PumpUntil(new JoinTests.Condition(BothDownloading));

					object panel = JoinTests.Field(form, "transferSidePanel");
					// The private link handler is called directly with a null sender and null
					// args.
					panel.GetType().GetMethod("lnkCancelAll_LinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(panel, new object[] { null, null });
					JoinTests.PumpUntil(new JoinTests.Condition(TransfersListEmpty));
					Assert.Equal(0, dm.Queues.Count);
				}
				finally { form.Dispose(); }
			}
		}

		[Fact]
		public void DiskFreeSpaceReportsTheRealFreeSpace()
		{
			FreeSpace.DiskFreeSpace space = new FreeSpace.DiskFreeSpace("/");
			DriveInfo drive = new DriveInfo("/");
			Assert.True(space.Success);
			Assert.Equal(drive.TotalSize, space.TotalBytes);
			// A drift of 64 MiB (64L << 20 bytes) is allowed, as free space can change between the
			// two reads.
			Assert.InRange(space.FreeBytes, drive.AvailableFreeSpace - (64L << 20), drive.AvailableFreeSpace + (64L << 20));
		}
	}
}
