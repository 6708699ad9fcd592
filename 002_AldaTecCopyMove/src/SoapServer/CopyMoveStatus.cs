/*
 * A progress snapshot that GetStatus returns, serialized as XML; it only holds values and runs no
 * checks on them. GetStatus fills only ProgressPct and ProgressByteCount, so the other counts read
 * 0, State reads Starting and Running reads false.
 */
using System.Xml.Serialization;

namespace AldaTec.CopyMove
{
	[XmlType(TypeName="CopyMoveStatus")]
	public class CopyMoveStatus
	{
		private int _progressPct = 0;
		private int _progressTime = 0;
		private int _progressFolderCount = 0;
		private int _progressItemCount = 0;
		private int _progressFileCount = 0;
		/// <summary>
		/// Byte counts are long, so sizes above int.MaxValue (about 2 GB) fit; folder, item and
		/// file counts are int.
		/// </summary>
		private long _progressByteCount = 0;

		private int _totalFolderCount = 0;
		private int _totalItemCount = 0;
		private int _totalFileCount = 0;
		private long _totalByteCount = 0;
		/// <summary>
		/// A new status starts in the Starting state, not running and with a null message.
		/// </summary>
		private CopyMoveState _state = CopyMoveState.Starting;
		private string _message = null;
		private bool _running = false;

		public CopyMoveStatus()
		{
		}
	    
		[XmlElement(ElementName="ProgressPct")]
		public int ProgressPct
		{
			get { return _progressPct; }
			set { _progressPct = value; }
		}
	    
		[XmlElement(ElementName="ProgressTime")]
		public int ProgressTime
		{
			get { return _progressTime; }
			set { _progressTime = value; }
		}

		[XmlElement(ElementName="ProgressFolderCount")]
		public int ProgressFolderCount
		{
			get { return _progressFolderCount; }
			set { _progressFolderCount = value; }
		}

		[XmlElement(ElementName="ProgressItemCount")]
		public int ProgressItemCount
		{
			get { return _progressItemCount; }
			set { _progressItemCount = value; }
		}

		[XmlElement(ElementName="ProgressFileCount")]
		public int ProgressFileCount
		{
			get { return _progressFileCount; }
			set { _progressFileCount = value; }
		}

		[XmlElement(ElementName="ProgressByteCount")]
		public long ProgressByteCount
		{
			get { return _progressByteCount; }
			set { _progressByteCount = value; }
		}

		[XmlElement(ElementName="TotalFolderCount")]
		public int TotalFolderCount
		{
			get { return _totalFolderCount; }
			set { _totalFolderCount = value; }
		}

		[XmlElement(ElementName="TotalItemCount")]
		public int TotalItemCount
		{
			get { return _totalItemCount; }
			set { _totalItemCount = value; }
		}

		[XmlElement(ElementName="TotalFileCount")]
		public int TotalFileCount
		{
			get { return _totalFileCount; }
			set { _totalFileCount = value; }
		}

		[XmlElement(ElementName="TotalByteCount")]
		public long TotalByteCount
		{
			get { return _totalByteCount; }
			set { _totalByteCount = value; }
		}

		[XmlElement(ElementName="State")]
		public CopyMoveState State
		{
			get { return _state; }
			set { _state = value; }
		}

		[XmlElement(ElementName="Message")]
		public string Message
		{
			get { return _message; }
			set { _message = value; }
		}

		[XmlElement(ElementName="Running")]
		public bool Running
		{
			get { return _running; }
			set { _running = value; }
		}

		/// <summary>
		/// Sets the progress counts and percentage in one step.
		/// </summary>
		public void SetProgress(int folderCount, int fileCount, int itemCount, long byteCount, int progressPct)
		{
			// Only the five progress values change; time, totals, state, message and the running
			// flag keep their current values.
			_progressFolderCount = folderCount;
			_progressFileCount = fileCount;
			_progressItemCount = itemCount;
			_progressByteCount = byteCount;
			_progressPct = progressPct;
		}

		/// <summary>
		/// Gets a copy of this status, which later changes to the status do not reach.
		/// </summary>
		public CopyMoveStatus Clone()
		{
			// A shallow copy is enough here because every field is a value type or an immutable
			// string.
			return (CopyMoveStatus)this.MemberwiseClone();
		}
	}
}
