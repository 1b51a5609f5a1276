/*
 * Holds the outcome of a join approval: the result, the approver and applicant URIs and nicknames,
 * and a note, all defaulting to Unknown or empty.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class PGGroupApproveResult
    {
        public PGGroupValidateType ApproveResult = PGGroupValidateType.Unknown;
        public string ApproverURI = string.Empty;
        public string ApproverNickName = string.Empty;
        public string ApplicantURI = string.Empty;
        public string ApplicantNickName = string.Empty;
        public string ApproveNote = string.Empty;
    }
}
