using System.Xml.Serialization;

namespace AldaTec.CopyMove.SoapServer 
{
	[XmlType(TypeName="CopyMoveStatus")]
	public class CopyMoveStatus
	{
		private int _progressPct = 0;
		private int _progressTime = 0;
		private int _progressFolderCount = 0;
		private int _progressItemCount = 0;
		private int _progressByteCount = 0;

		private int _totalFolderCount = 0;
		private int _totalItemCount = 0;
		private int _totalByteCount = 0;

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

		[XmlElement(ElementName="ProgressByteCount")]
		public int ProgressByteCount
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

		[XmlElement(ElementName="TotalByteCount")]
		public int TotalByteCount
		{
			get { return _totalByteCount; }
			set { _totalByteCount = value; }
		}
	}
}
