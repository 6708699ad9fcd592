namespace AldaTec.CopyMove
{
    using System;

    /// <summary>
    /// Event data carrying the status of a copy or move operation.
    /// </summary>
    public class CopyMoveStatusEventArgs : EventArgs
    {
        readonly CopyMoveStatus status;

        public CopyMoveStatusEventArgs(CopyMoveStatus status)
        {
            this.status = status;
        }

        public CopyMoveStatus Status
        {
            get { return this.status; }
        }
    }

    /// <summary>
    /// Event data carrying the result and status of a copy or move operation.
    /// </summary>
    public class CopyMoveResultEventArgs : CopyMoveStatusEventArgs
    {
        readonly CopyMoveResult result;

        public CopyMoveResultEventArgs(CopyMoveResult result, CopyMoveStatus status)
            : base(status)
        {
            this.result = result;
        }

        public CopyMoveResult Result
        {
            get { return this.result; }
        }
    }
}
