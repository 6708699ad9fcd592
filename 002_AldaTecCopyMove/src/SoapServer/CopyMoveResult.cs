using System.Xml.Serialization;

namespace AldaTec.CopyMove.SoapServer
{
    /// <summary>
    /// Container to hold the result of a Copy or Move operation.
    /// </summary>
    [XmlType("CopyMoveResult")]
    public class CopyMoveResult
    {
        /// <summary>
        /// Values for ErrorCode: 0 means success, 1 means finished with warnings, 2 means error.
        /// </summary>
        public const int Ok = 0;
        public const int Warning = 1;
        public const int Error = 2;

        private string transactionId;
        private int errorCode;
        private int executionTime;
        private int folderCount;
        private int itemCount;
        private int itemVersionCount;
        private long byteCount;
        /// <summary>
        /// When Errors or Warnings is null, XmlSerializer leaves out the matching Errors or
        /// Warnings element.
        /// </summary>
        private string[] errors;
        private string[] warnings;

        public CopyMoveResult()
        {
        }

        /// <summary>
        /// Written as an attribute on the CopyMoveResult element, while the other values are child
        /// elements.
        /// </summary>
        [XmlAttribute("TransactionId")]
        public string TransactionId
        {
            get { return transactionId; }
            set { transactionId = value; }
        }

        [XmlElement("ErrorCode")]
        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        [XmlElement("ExecutionTime")]
        public int ExecutionTime
        {
            get { return executionTime; }
            set { executionTime = value; }
        }

        [XmlElement("FolderCount")]
        public int FolderCount
        {
            get { return folderCount; }
            set { folderCount = value; }
        }

        [XmlElement("ItemCount")]
        public int ItemCount
        {
            get { return itemCount; }
            set { itemCount = value; }
        }

        [XmlElement("ItemVersionCount")]
        public int ItemVersionCount
        {
            get { return itemVersionCount; }
            set { itemVersionCount = value; }
        }

        [XmlElement("ByteCount")]
        public long ByteCount
        {
            get { return byteCount; }
            set { byteCount = value; }
        }

        [XmlArray("Errors")]
        [XmlArrayItem("Error")]
        public string[] Errors
        {
            get { return errors; }
            set { errors = value; }
        }

        [XmlArray("Warnings")]
        [XmlArrayItem("Warning")]
        public string[] Warnings
        {
            get { return warnings; }
            set { warnings = value; }
        }
    }

}
