/*
 * Undoes a partly or fully applied update. It walks the components of the new version description
 * and restores each touched one from its installed counterpart, running that counterpart's pre-
 * and post-actions around the restore. The statuses on the new description track progress, and
 * progress and messages are reported through the optional ShowMessage callback.
 */
namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
    using System;

    public class RollbackHandler
    {
        private ShowMessage _evhShowMessage;

        public RollbackHandler(ShowMessage p_evhShowMessage) { _evhShowMessage = p_evhShowMessage; }

        /// <summary>
        /// A component is treated as touched by the update when its status is one of those listed
        /// below. Any other status means nothing was changed, so it counts as rolled back without
        /// doing anything. If there is no installed counterpart, CopyHandler is given the new
        /// component and no actions are run. The result of the pre-action is ignored, while a
        /// failed restore sets RollBackFailed and returns false.
        /// </summary>
        private bool _blnRollBackComponent(Component p_objLocalComponent, Component p_objNewComponent)
        {
            bool blnReturn = false;
            if (p_objNewComponent == null) return blnReturn;
            if (p_objNewComponent.enmUpdateStatus != UpdateStatus.UpdateFailed &&
                p_objNewComponent.enmUpdateStatus != UpdateStatus.Updated &&
                p_objNewComponent.enmUpdateStatus != UpdateStatus.RollingBack &&
                p_objNewComponent.enmUpdateStatus != UpdateStatus.RollBackFailed &&
                p_objNewComponent.enmUpdateStatus != UpdateStatus.Replacing &&
                p_objNewComponent.enmUpdateStatus != UpdateStatus.PreActioning &&
                p_objNewComponent.enmUpdateStatus != UpdateStatus.PostActioning &&
                p_objNewComponent.enmUpdateStatus != UpdateStatus.Updating) return true;
            _mthShowMessage(CommonTools.strGetString("RollingBackComponent") + " " + p_objNewComponent.strName, -1);
            p_objNewComponent.enmUpdateStatus = UpdateStatus.RollingBack;
            if (p_objLocalComponent != null && p_objLocalComponent.objPreAction != null) p_objLocalComponent.objPreAction.blnTakeAction();
            if (!CopyHandler.blnRollbackComponent(p_objLocalComponent == null ? p_objNewComponent : p_objLocalComponent))
            {
                p_objNewComponent.enmUpdateStatus = UpdateStatus.RollBackFailed;
                return blnReturn;
            }
            if (p_objLocalComponent != null && p_objLocalComponent.objPostAction != null) p_objLocalComponent.objPostAction.blnTakeAction();
            p_objNewComponent.enmUpdateStatus = UpdateStatus.RollBacked;
            blnReturn = true;
            return blnReturn;
        }

        /// <summary>
        /// Returns false and sets RollBackFailed at the first component that cannot be restored,
        /// and it does not run the later components. A null installed description is allowed and
        /// means every component is rolled back without actions.
        /// </summary>
        public bool blnRollBackSoftware(VersionDescription p_objLocalVersionDescription, VersionDescription p_objNewVersionDescription)
        {
            bool blnReturn = false;
            if (p_objNewVersionDescription == null) return blnReturn;
            _mthShowMessage(CommonTools.strGetString("BeginRollBack"), -1);
            p_objNewVersionDescription.enmUpdateStatus = UpdateStatus.RollingBack;
            if (p_objLocalVersionDescription != null && p_objLocalVersionDescription.objPreAction != null) p_objLocalVersionDescription.objPreAction.blnTakeAction();
            for (int intIndex = 0; intIndex < p_objNewVersionDescription.objComponents.intCount; intIndex++)
            {
                // Percent done before each component, by integer division. Example: with 4
                // components the values are 0, 25, 50 and 75, and 100 is never sent.
                _mthShowMessage(null, intIndex * 100 / p_objNewVersionDescription.objComponents.intCount);
                // The installed counterpart is looked up by upper-cased name, without trimming.
                if (!_blnRollBackComponent((p_objLocalVersionDescription == null ? null : p_objLocalVersionDescription.objComponents[p_objNewVersionDescription.objComponents[intIndex].strName.ToUpper()]),
                    p_objNewVersionDescription.objComponents[intIndex]))
                {
                    _mthShowMessage(CommonTools.strGetString("RollBackFail"), -1);
                    p_objNewVersionDescription.enmUpdateStatus = UpdateStatus.RollBackFailed;
                    return blnReturn;
                }
            }
            if (p_objLocalVersionDescription != null && p_objLocalVersionDescription.objPostAction != null) p_objLocalVersionDescription.objPostAction.blnTakeAction();
            _mthShowMessage(CommonTools.strGetString("RollBackFinished"), -1);
            p_objNewVersionDescription.enmUpdateStatus = UpdateStatus.RollBacked;
            blnReturn = true;
            return blnReturn;
        }

        /// <summary>
        /// Forwards text and progress to the callback if one was given. A null message sends only
        /// progress, and -1 progress sends only a message.
        /// </summary>
        private void _mthShowMessage(string p_strMessage, int p_intProgress)
        {
            if (_evhShowMessage != null) _evhShowMessage(p_strMessage, p_intProgress);
        }
    }
}
