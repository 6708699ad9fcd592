namespace AldaTec.CopyMove
{
    /// <summary>
    /// Outcome of a transaction as reported in <see cref="CopyMoveResult.ErrorCode"/>. Errors win
    /// over warnings, and warnings over a redirect.
    /// </summary>
    public enum CopyMoveErrorCode
    {
        Success = 0,

        Warnings = 1,

        Errors = 2,

        Redirect = 5
    }

    /// <summary>
    /// State of a running transaction as reported in <see cref="CopyMoveStatus.State"/>.
    /// </summary>
    public enum CopyMoveState
    {
        Starting = 0,

        CompletedWithWarnings = 1,

        Failed = 2,

        Completed = 3,

        Validating = 10,

        Exporting = 11,

        Compressing = 12,

        Importing = 15,

        Auditing = 18,

        Deleting = 19,

        CleaningUp = 20
    }

    /// <summary>
    /// Outcome of one step of a transaction; a failure is recorded with the message id of the
    /// same number (<see cref="CopyMoveMessage"/>).
    /// </summary>
    public enum CopyMoveOutcome
    {
        Success = 0,

        Failure = CopyMoveMessage.Error,

        SourceSiteNotFound = CopyMoveMessage.Error_SiteNotFound,

        SourceListNotFound = CopyMoveMessage.Error_ListNotFound,

        AccessDeniedOpenSite = CopyMoveMessage.Error_AccessDenied_OpenSite
    }
}
