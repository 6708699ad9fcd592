/*
 * Plain serializable record of an operation outcome that two serializers can emit: each property
 * carries a DataMember for WCF's DataContractSerializer and an Xml mapping for XmlSerializer, so
 * one object can go out over either stack. Fields only store what callers assign and nothing is
 * computed or validated here. Counts, arrays and strings keep their defaults of zero or null until
 * a caller sets them.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Container to hold the result of a Copy or Move operation.
    /// </summary>
    [XmlType("CopyMoveResult")]
    [DataContract(Namespace = "http://www.aldatec.com/copymove")]
    public class CopyMoveResult : CopyMoveElement
    {
        /// <summary>
        /// Status levels kept as plain integers 0, 1 and 2; they are separate from the
        /// CopyMoveErrorCode enum held by the ErrorCode property, and no code here ties the two
        /// together.
        /// </summary>
        public const int Ok = 0;
        public const int Warning = 1;
        public const int Error = 2;

        private string transactionId;
        private CopyMoveErrorCode errorCode;
        private int executionTime;
        private int folderCount;
        private int fileCount;
        private int itemCount;
        private int itemVersionCount;
        /// <summary>
        /// Held as a 64-bit value so byte totals above int's limit of about 2 GB still fit, while
        /// the other counters are 32-bit.
        /// </summary>
        private long byteCount;
        private CopyMoveMessage[] errors;
        private CopyMoveMessage[] warnings;
        private string message;
        private int progressPct;
        private string redirectUrl;
        private CopyMoveItem[] items;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild the object; every
        /// field keeps its default until a setter runs.
        /// </summary>
        public CopyMoveResult()
        {
        }

        public CopyMoveResult(string transactionId)
        {
            this.transactionId = transactionId;
        }

        /// <summary>
        /// Emitted as an XML attribute on the CopyMoveResult element rather than as a child
        /// element, unlike every other member.
        /// </summary>
        [DataMember]
        [XmlAttribute("TransactionId")]
        public string TransactionId
        {
            get { return transactionId; }
            set { transactionId = value; }
        }

        [DataMember]
        [XmlElement("ErrorCode")]
        public CopyMoveErrorCode ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        [DataMember]
        [XmlElement("ExecutionTime")]
        public int ExecutionTime
        {
            get { return executionTime; }
            set { executionTime = value; }
        }

        [DataMember]
        [XmlElement("FolderCount")]
        public int FolderCount
        {
            get { return folderCount; }
            set { folderCount = value; }
        }

        [DataMember]
        [XmlElement("FileCount")]
        public int FileCount
        {
            get { return fileCount; }
            set { fileCount = value; }
        }

        [DataMember]
        [XmlElement("ItemCount")]
        public int ItemCount
        {
            get { return itemCount; }
            set { itemCount = value; }
        }

        [DataMember]
        [XmlElement("ItemVersionCount")]
        public int ItemVersionCount
        {
            get { return itemVersionCount; }
            set { itemVersionCount = value; }
        }

        [DataMember]
        [XmlElement("ByteCount")]
        public long ByteCount
        {
            get { return byteCount; }
            set { byteCount = value; }
        }

        /// <summary>
        /// XmlArray plus XmlArrayItem produce an Errors wrapper element holding one Error element
        /// per message; Warnings and Items follow the same wrapper-and-item pattern with their own
        /// names.
        /// </summary>
        [DataMember]
        [XmlArray("Errors")]
        [XmlArrayItem("Error")]
        public CopyMoveMessage[] Errors
        {
            get { return errors; }
            set { errors = value; }
        }

        [DataMember]
        [XmlArray("Warnings")]
        [XmlArrayItem("Warning")]
        public CopyMoveMessage[] Warnings
        {
            get { return warnings; }
            set { warnings = value; }
        }

        [DataMember]
        [XmlElement("Message")]
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        [DataMember]
        [XmlElement("ProgressPct")]
        public int ProgressPct
        {
            get { return progressPct; }
            set { progressPct = value; }
        }

        [DataMember]
        [XmlElement("RedirectUrl")]
        public string RedirectUrl
        {
            get { return redirectUrl; }
            set { redirectUrl = value; }
        }

        [DataMember]
        [XmlArray("Items")]
        [XmlArrayItem("Item")]
        public CopyMoveItem[] Items
        {
            get { return items; }
            set { items = value; }
        }
    }

}
