/*
 * Applies an update that is ready to install. For the whole version, and then for each component,
 * it runs the pre-action, replaces files through CopyHandler and runs the post-action. Each node's
 * enmUpdateStatus moves through PreActioning, Replacing and PostActioning to Updated, or stops at
 * UpdateFailed. Only nodes already marked UpdateAvailable are processed, and progress and messages
 * go to the optional ShowMessage callback.
 */
namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
    public class UpdateHandler
    {
        private ShowMessage _evhShowMessage;

        public UpdateHandler(ShowMessage p_evhShowMessage) { _evhShowMessage = p_evhShowMessage; }

        public bool blnUpdateComponent(Component p_objComponent)
        {
            bool blnReturn = false;
            // Any status other than UpdateAvailable is refused without changes, so a component is
            // never updated twice.
            if (p_objComponent == null || p_objComponent.enmUpdateStatus != UpdateStatus.UpdateAvailable) return blnReturn;
            _mthShowMessage(CommonTools.strGetString("UpdatingComponent") + " " + p_objComponent.strName, -1);
            p_objComponent.enmUpdateStatus = UpdateStatus.PreActioning;
            // A missing pre-action counts as success; a failed one stops the update before any
            // file is touched.
            if (p_objComponent.objPreAction == null || p_objComponent.objPreAction.blnTakeAction())
                p_objComponent.enmUpdateStatus = UpdateStatus.Replacing;
            else
            {
                p_objComponent.enmUpdateStatus = UpdateStatus.UpdateFailed;
                return blnReturn;
            }
            // The status stays UpdateFailed after a failed replace, which lets RollbackHandler
            // recognise this component as needing a restore.
            if (CopyHandler.blnReplaceComponent(p_objComponent)) p_objComponent.enmUpdateStatus = UpdateStatus.PostActioning;
            else
            {
                p_objComponent.enmUpdateStatus = UpdateStatus.UpdateFailed;
                return blnReturn;
            }
            if (p_objComponent.objPostAction == null || p_objComponent.objPostAction.blnTakeAction())
                p_objComponent.enmUpdateStatus = UpdateStatus.Updated;
            else
            {
                p_objComponent.enmUpdateStatus = UpdateStatus.UpdateFailed;
                return blnReturn;
            }
            blnReturn = true;
            return blnReturn;
        }

        /// <summary>
        /// Returns true only when the version pre-action, every component update and the version
        /// post-action all succeed. It stops at the first failing component and leaves the later
        /// components unchanged.
        /// </summary>
        public bool blnUpdateSoftware(VersionDescription p_objVersionDescription)
        {
            bool blnReturn = false;
            if (p_objVersionDescription == null || p_objVersionDescription.enmUpdateStatus != UpdateStatus.UpdateAvailable) return blnReturn;
            _mthShowMessage(CommonTools.strGetString("InitializeUpdate"), -1);
            p_objVersionDescription.enmUpdateStatus = UpdateStatus.PreActioning;
            if (p_objVersionDescription.objPreAction == null || p_objVersionDescription.objPreAction.blnTakeAction())
            {
                _mthShowMessage(CommonTools.strGetString("BeginUpdate"), -1);
                p_objVersionDescription.enmUpdateStatus = UpdateStatus.Replacing;
            }
            else
            {
                _mthShowMessage(CommonTools.strGetString("InitializeFail"), -1);
                p_objVersionDescription.enmUpdateStatus = UpdateStatus.UpdateFailed;
            }
            // The component loop runs only if the pre-action moved the status to Replacing.
            if (p_objVersionDescription.enmUpdateStatus == UpdateStatus.Replacing)
                for (int intIndex = 0; intIndex < p_objVersionDescription.objComponents.intCount; intIndex++)
                {
                    // Percent done before each component, by integer division. Example: with 3
                    // components the values are 0, 33 and 66.
                    _mthShowMessage(null, intIndex * 100 / p_objVersionDescription.objComponents.intCount);
                    switch (p_objVersionDescription.objComponents[intIndex].enmUpdateStatus)
                    {
                        case UpdateStatus.UpdateAvailable:
                            if (!blnUpdateComponent(p_objVersionDescription.objComponents[intIndex]))
                            {
                                _mthShowMessage(string.Format(CommonTools.strGetString("UpdateSpecificComponentFail"), p_objVersionDescription.objComponents[intIndex].strName), -1);
                                p_objVersionDescription.enmUpdateStatus = UpdateStatus.UpdateFailed;
                                return blnReturn;
                            }
                            break;
                        // Components without changes, or already updated, are skipped.
                        case UpdateStatus.Normal:
                        case UpdateStatus.Updated:
                            break;
                        // Any other component status, such as a pending download or a forced
                        // update not yet prepared, makes the description unusable, and the update
                        // fails.
                        default:
                            _mthShowMessage(CommonTools.strGetString("UpdateFailWrongDesc"), -1);
                            p_objVersionDescription.enmUpdateStatus = UpdateStatus.UpdateFailed;
                            return blnReturn;
                    }
                }
            if (p_objVersionDescription.enmUpdateStatus == UpdateStatus.Replacing)
            {
                _mthShowMessage(CommonTools.strGetString("UpdateFinalizing"), -1);
                p_objVersionDescription.enmUpdateStatus = UpdateStatus.PostActioning;
            }
            // Reached only when every step so far succeeded; a failed pre-action has already left
            // the status at UpdateFailed.
            if (p_objVersionDescription.enmUpdateStatus == UpdateStatus.PostActioning)
                if (p_objVersionDescription.objPostAction == null || p_objVersionDescription.objPostAction.blnTakeAction())
                {
                    _mthShowMessage(CommonTools.strGetString("UpdateSucceed"), -1);
                    p_objVersionDescription.enmUpdateStatus = UpdateStatus.Updated;
                    blnReturn = true;
                }
                else
                {
                    _mthShowMessage(CommonTools.strGetString("UpdateFail"), -1);
                    p_objVersionDescription.enmUpdateStatus = UpdateStatus.UpdateFailed;
                }
            return blnReturn;
        }

        private void _mthShowMessage(string p_strMessage, int p_intProgress)
        {
            if (_evhShowMessage != null) _evhShowMessage(p_strMessage, p_intProgress);
        }
    }
}
