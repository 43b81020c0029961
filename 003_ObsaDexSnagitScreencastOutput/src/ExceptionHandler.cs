/*
 * Shows a Screencast.com error to the user and, when asked, turns it into a COM failure for the
 * host. checkException looks up the localized text for the exception's code through GetText. It
 * fills that text as a format string with the caption and the server's message, and shows the
 * result in a top-most box. Only after that, and only if rethrow is set, it throws a COMException
 * carrying E_FAIL. In these files the synchronous upload path passes rethrow as true, while the
 * background upload thread and the options dialog pass false, so for them the error ends at the
 * message box.
 */
namespace ObsaDex.Snagit.ScreencastOutput
{
    using System.Runtime.InteropServices;
    using ObsaDex.Screencast.Api;
    using ObsaDex.Snagit.ScreencastOutput.Properties;

    /// <summary>
    /// Tells the user about an error that Screencast.com reported.
    /// </summary>
    public static class ExceptionHandler
    {
        // HRESULT code.
        private const int E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// Shows the text for the exception's code in a message box. With rethrow, a COMException
        /// with E_FAIL follows, so the host learns that the output failed.
        /// </summary>
        public static void checkException(ScreencastException ex, bool rethrow)
        {
            // GetText's result is used as a composite format string: any {0} in it is filled with
            // ERROR_CAPTION and any {1} with ex.Message. A text without placeholders shows
            // unchanged, while a stray brace or an index above 1 makes string.Format throw
            // FormatException before anything is shown.
            string message = string.Format(GetText(ex.Code), Resources.ERROR_CAPTION, ex.Message);
            // The box comes before the throw, so the user sees the error whether or not rethrow is
            // set, and exactly this text also becomes the COMException message.
            TopMostMessageBox.Show(message, Resources.TITLE_ERROR);
            // Callers that must not let an exception escape, such as the background upload thread
            // and the options dialog, pass false; the synchronous upload passes true so the
            // failure reaches the host.
            if (rethrow)
            {
                // E_FAIL is the generic failure HRESULT; COMException stores it as its HResult,
                // which is what a COM caller receives in place of the .NET exception.
                throw new COMException(message, E_FAIL);
            }
        }

        /// <summary>
        /// The EXCEPTION_ text of a code; ERROR_GENERAL for a code without one.
        /// </summary>
        private static string GetText(ScreencastException.ErrorCode code)
        {
            // A one-to-one lookup from code to resource string, where the key is EXCEPTION_
            // followed by the member name in upper snake case. Any code without a case, including
            // a value outside the enum's named members, falls through to ERROR_GENERAL.
            switch (code)
            {
                // Cases follow ordinal order of the member names, with capitals before lowercase,
                // so AFolder... comes before AnException...; a new case is easiest to check when
                // inserted in that order.
                case ScreencastException.ErrorCode.AFolderWithThatNameAlreadyExists:
                    // Every text returned here goes through string.Format in checkException, so
                    // literal braces in a translated resource must be doubled as {{ and }}.
                    return Resources.EXCEPTION_A_FOLDER_WITH_THAT_NAME_ALREADY_EXISTS;
                case ScreencastException.ErrorCode.AMethodThatHasBeenUsedHasBeenReplacedByAnother:
                    return Resources.EXCEPTION_A_METHOD_THAT_HAS_BEEN_USED_HAS_BEEN_REPLACED_BY_ANOTHER;
                case ScreencastException.ErrorCode.APlaylistWithThatNameAlreadyExists:
                    return Resources.EXCEPTION_A_PLAYLIST_WITH_THAT_NAME_ALREADY_EXISTS;
                case ScreencastException.ErrorCode.ARequiredParameterIsMissing:
                    return Resources.EXCEPTION_A_REQUIRED_PARAMETER_IS_MISSING;
                case ScreencastException.ErrorCode.AnExceptionHasGoneUnhandled:
                    return Resources.EXCEPTION_AN_EXCEPTION_HAS_GONE_UNHANDLED;
                case ScreencastException.ErrorCode.AnInternalDatabaseErrorHasOccurred:
                    return Resources.EXCEPTION_AN_INTERNAL_DATABASE_ERROR_HAS_OCCURRED;
                case ScreencastException.ErrorCode.AnUnsupportedCharacterHasBeenDetected:
                    return Resources.EXCEPTION_AN_UNSUPPORTED_CHARACTER_HAS_BEEN_DETECTED;
                case ScreencastException.ErrorCode.CouldNotConnectToAnExternalResource:
                    return Resources.EXCEPTION_COULD_NOT_CONNECT_TO_AN_EXTERNAL_RESOURCE;
                case ScreencastException.ErrorCode.InvalidChunkSize:
                    return Resources.EXCEPTION_INVALID_CHUNK_SIZE;
                case ScreencastException.ErrorCode.InvalidSecurityChecksum:
                    return Resources.EXCEPTION_INVALID_SECURITY_CHECKSUM;
                case ScreencastException.ErrorCode.LocalFileError:
                    return Resources.EXCEPTION_LOCAL_FILE_ERROR;
                // NotSet is mapped like any other code, to its own text, not to ERROR_GENERAL.
                case ScreencastException.ErrorCode.NotSet:
                    return Resources.EXCEPTION_NOT_SET;
                case ScreencastException.ErrorCode.OneOfTheParametersPassedWasNotValid:
                    return Resources.EXCEPTION_ONE_OF_THE_PARAMETERS_PASSED_WAS_NOT_VALID;
                case ScreencastException.ErrorCode.TheApiKeyCouldNotBeFound:
                    return Resources.EXCEPTION_THE_API_KEY_COULD_NOT_BE_FOUND;
                case ScreencastException.ErrorCode.TheApplicationIsNotAuthorizedToUseScreencastCom:
                    return Resources.EXCEPTION_THE_APPLICATION_IS_NOT_AUTHORIZED_TO_USE_SCREENCAST_COM;
                case ScreencastException.ErrorCode.TheAuthenticationExCodeCouldNotBeFound:
                    return Resources.EXCEPTION_THE_AUTHENTICATION_EX_CODE_COULD_NOT_BE_FOUND;
                case ScreencastException.ErrorCode.TheCallHasNotYetBeenImplemented:
                    return Resources.EXCEPTION_THE_CALL_HAS_NOT_YET_BEEN_IMPLEMENTED;
                case ScreencastException.ErrorCode.TheDisplayNameDoesNotExist:
                    return Resources.EXCEPTION_THE_DISPLAY_NAME_DOES_NOT_EXIST;
                case ScreencastException.ErrorCode.TheDisplayNameIsAlreadyInUse:
                    return Resources.EXCEPTION_THE_DISPLAY_NAME_IS_ALREADY_IN_USE;
                case ScreencastException.ErrorCode.TheDisplayNameIsNotValid:
                    return Resources.EXCEPTION_THE_DISPLAY_NAME_IS_NOT_VALID;
                case ScreencastException.ErrorCode.TheEmailAddressDoesNotExistAtScreencastCom:
                    return Resources.EXCEPTION_THE_EMAIL_ADDRESS_DOES_NOT_EXIST_AT_SCREENCAST_COM;
                case ScreencastException.ErrorCode.TheEmailAddressIsAlreadyInUse:
                    return Resources.EXCEPTION_THE_EMAIL_ADDRESS_IS_ALREADY_IN_USE;
                case ScreencastException.ErrorCode.TheEmailAddressIsNotValid:
                    return Resources.EXCEPTION_THE_EMAIL_ADDRESS_IS_NOT_VALID;
                case ScreencastException.ErrorCode.TheExpectedReturnedDataCouldNotBeFound:
                    return Resources.EXCEPTION_THE_EXPECTED_RETURNED_DATA_COULD_NOT_BE_FOUND;
                case ScreencastException.ErrorCode.TheFeatureIsNotSupportedForHiddenFolders:
                    return Resources.EXCEPTION_THE_FEATURE_IS_NOT_SUPPORTED_FOR_HIDDEN_FOLDERS;
                case ScreencastException.ErrorCode.TheFeatureIsNotSupportedForHiddenPlaylists:
                    return Resources.EXCEPTION_THE_FEATURE_IS_NOT_SUPPORTED_FOR_HIDDEN_PLAYLISTS;
                case ScreencastException.ErrorCode.TheFileCouldNotBeAccessedYourUploadMayNotBeCompleted:
                    return Resources.EXCEPTION_THE_FILE_COULD_NOT_BE_ACCESSED_YOUR_UPLOAD_MAY_NOT_BE_COMPLETED;
                case ScreencastException.ErrorCode.TheFileCouldNotBeFound:
                    return Resources.EXCEPTION_THE_FILE_COULD_NOT_BE_FOUND;
                case ScreencastException.ErrorCode.TheFolderDoesNotExist:
                    return Resources.EXCEPTION_THE_FOLDER_DOES_NOT_EXIST;
                case ScreencastException.ErrorCode.TheForgotPasswordExCodeIsNotValid:
                    return Resources.EXCEPTION_THE_FORGOT_PASSWORD_EX_CODE_IS_NOT_VALID;
                case ScreencastException.ErrorCode.TheMediaCouldNotBeFound:
                    return Resources.EXCEPTION_THE_MEDIA_COULD_NOT_BE_FOUND;
                case ScreencastException.ErrorCode.TheMediaDoesNotExist:
                    return Resources.EXCEPTION_THE_MEDIA_DOES_NOT_EXIST;
                case ScreencastException.ErrorCode.TheMediaGroupInvitationCouldNotBeFound:
                    return Resources.EXCEPTION_THE_MEDIA_GROUP_INVITATION_COULD_NOT_BE_FOUND;
                case ScreencastException.ErrorCode.TheMediaIsNotEmbeddable:
                    return Resources.EXCEPTION_THE_MEDIA_IS_NOT_EMBEDDABLE;
                case ScreencastException.ErrorCode.TheMethodSpecifiedInTheCallIsNotValid:
                    return Resources.EXCEPTION_THE_METHOD_SPECIFIED_IN_THE_CALL_IS_NOT_VALID;
                case ScreencastException.ErrorCode.TheOperationIsNotValid:
                    return Resources.EXCEPTION_THE_OPERATION_IS_NOT_VALID;
                case ScreencastException.ErrorCode.ThePasswordEnteredIsNotValid:
                    return Resources.EXCEPTION_THE_PASSWORD_ENTERED_IS_NOT_VALID;
                case ScreencastException.ErrorCode.ThePlaylistCouldNotBeFound:
                    return Resources.EXCEPTION_THE_PLAYLIST_COULD_NOT_BE_FOUND;
                case ScreencastException.ErrorCode.ThePlaylistInvitationCouldNotBeFound:
                    return Resources.EXCEPTION_THE_PLAYLIST_INVITATION_COULD_NOT_BE_FOUND;
                case ScreencastException.ErrorCode.TheReturnedDataIsInvalid:
                    return Resources.EXCEPTION_THE_RETURNED_DATA_IS_INVALID;
                // Temporary and permanent failures are handled alike: this only picks a text, and
                // nothing here retries.
                case ScreencastException.ErrorCode.TheScreencastComSiteIsTemporarilyUnavailablePleaseTryAgainLater:
                    return Resources.EXCEPTION_THE_SCREENCAST_COM_SITE_IS_TEMPORARILY_UNAVAILABLE_PLEASE_TRY_AGAIN_LATER;
                case ScreencastException.ErrorCode.TheTemplateDoesNotExists:
                    return Resources.EXCEPTION_THE_TEMPLATE_DOES_NOT_EXISTS;
                case ScreencastException.ErrorCode.TheUserAccountHasExpired:
                    return Resources.EXCEPTION_THE_USER_ACCOUNT_HAS_EXPIRED;
                case ScreencastException.ErrorCode.TheUserAccountInformationCouldNotBeFound:
                    return Resources.EXCEPTION_THE_USER_ACCOUNT_INFORMATION_COULD_NOT_BE_FOUND;
                case ScreencastException.ErrorCode.TheUserHasBeenDisabled:
                    return Resources.EXCEPTION_THE_USER_HAS_BEEN_DISABLED;
                case ScreencastException.ErrorCode.TheUserHasExceededTheirBandwidthLimit:
                    return Resources.EXCEPTION_THE_USER_HAS_EXCEEDED_THEIR_BANDWIDTH_LIMIT;
                case ScreencastException.ErrorCode.TheUserHasExceededTheirDiskSpaceStorageLimit:
                    return Resources.EXCEPTION_THE_USER_HAS_EXCEEDED_THEIR_DISK_SPACE_STORAGE_LIMIT;
                case ScreencastException.ErrorCode.TheUserHasNotBeenActivatedYetCheckYourEmailForActivationInformation:
                    return Resources.EXCEPTION_THE_USER_HAS_NOT_BEEN_ACTIVATED_YET_CHECK_YOUR_EMAIL_FOR_ACTIVATION_INFORMATION;
                case ScreencastException.ErrorCode.TheUserIsNotAllowedToMakeThisCall:
                    return Resources.EXCEPTION_THE_USER_IS_NOT_ALLOWED_TO_MAKE_THIS_CALL;
                // The one key that breaks the naming pattern: the member
                // TheUsersTrialAccountHasExpired maps to a key spelled USER_S rather than USERS.
                case ScreencastException.ErrorCode.TheUsersTrialAccountHasExpired:
                    return Resources.EXCEPTION_THE_USER_S_TRIAL_ACCOUNT_HAS_EXPIRED;
                case ScreencastException.ErrorCode.TheVirusScanHasFailed:
                    return Resources.EXCEPTION_THE_VIRUS_SCAN_HAS_FAILED;
                case ScreencastException.ErrorCode.ThereWasAProblemConnectingToScreencastComPleaseTryAgainLater:
                    return Resources.EXCEPTION_THERE_WAS_A_PROBLEM_CONNECTING_TO_SCREENCAST_COM_PLEASE_TRY_AGAIN_LATER;
                case ScreencastException.ErrorCode.ThereWasAnErrorSettingTheDownloadStatusForTheMedia:
                    return Resources.EXCEPTION_THERE_WAS_AN_ERROR_SETTING_THE_DOWNLOAD_STATUS_FOR_THE_MEDIA;
                case ScreencastException.ErrorCode.YouDoNotHaveSufficientPermissionToPerformThisAction:
                    return Resources.EXCEPTION_YOU_DO_NOT_HAVE_SUFFICIENT_PERMISSION_TO_PERFORM_THIS_ACTION;
                case ScreencastException.ErrorCode.YourEmailAndPasswordDoNotMatch:
                    return Resources.EXCEPTION_YOUR_EMAIL_AND_PASSWORD_DO_NOT_MATCH;
                case ScreencastException.ErrorCode.YourPrivacyLevelIsNotAValidOne:
                    return Resources.EXCEPTION_YOUR_PRIVACY_LEVEL_IS_NOT_A_VALID_ONE;
                // ERROR_GENERAL is formatted the same way as the specific texts, so it can still
                // show the server's message through {1}.
                default:
                    return Resources.ERROR_GENERAL;
            }
        }
    }
}
