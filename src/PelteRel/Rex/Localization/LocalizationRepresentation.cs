/*
 * Plain data model of the app's localized UI text. The root LocalizationRepresentation groups one
 * object per screen or message area, and each of those holds one string per label, button,
 * placeholder or message. No member holds logic, and every property has a public getter and
 * setter, so the whole tree is filled in from outside. The reference loader reads ToastErrors
 * entries through Localization.Instance.CurrentLocalization and passes them to toasts.
 */
namespace PelteRel.Rex.Localization
{

    /// <summary>
    /// Root of the text tree, with one property per section. A section that was never set is null,
    /// and reading a string through it would then throw.
    /// </summary>
    public class LocalizationRepresentation
    {
        public ARCoreInstallScreen ARCoreInstallScreen { get; set; }
        public HelpScreen HelpScreen { get; set; }
        public MainMenu MainMenu { get; set; }
        public QRScanNoPlanePrompt QRScanNoPlanePrompt { get; set; }
        public SubMenuProjectListFilter SubMenuProjectListFilter { get; set; }
        public SubMenuProjectListSort SubMenuProjectListSort { get; set; }
        public SubMenuSettings SubMenuSettings { get; set; }
        public SubMenuTitles SubMenuTitles { get; set; }
        public ToastErrors ToastErrors { get; set; }
        public ToastMessage ToastMessage { get; set; }
        public DetectPlaneHelp DetectPlaneHelp { get; set; }
        public NoARBanner NoARBanner { get; set; }
        public FirstTimeOverlay FirstTimeOverlay { get; set; }
    }

    /// <summary>
    /// Strings for the ARCore install screen: the install hint, plus the text and the two button
    /// labels shown when installing is cancelled.
    /// </summary>
    public class ARCoreInstallScreen
    {
        public string ARCoreInstallHint { get; set; }
        public string ARCoreInstallCancelledInfo { get; set; }
        public string ARCoreInstallCancelledButtonOnce { get; set; }
        public string ARCoreInstallCancelledButtonAlways { get; set; }
    }

    /// <summary>
    /// Help screen section labels and the texts describing each gesture and how to scan a tag.
    /// </summary>
    public class HelpScreen
    {
        public string LabelGestures { get; set; }
        public string LabelHowItWorks { get; set; }
        public string TextMove { get; set; }
        public string TextRotate { get; set; }
        public string TextScale { get; set; }
        public string TextScanTag { get; set; }
        public string TextSelect { get; set; }
        public string TextUpDown { get; set; }
    }

    public class MainMenu
    {
        public string ButtonHelp { get; set; }
        public string ButtonProjects { get; set; }
        public string ButtonResetPlacement { get; set; }
        public string ButtonRexTagHistory { get; set; }
        public string ButtonScanTag { get; set; }
        public string ButtonSettings { get; set; }
        public string TitleMainMenu { get; set; }
    }

    public class QRScanNoPlanePrompt
    {
        public string PromptText { get; set; }
        public string ButtonWait { get; set; }
        public string ButtonPlace { get; set; }
    }

    public class SubMenuProjectListFilter
    {
        public string FilterShowDemoModels { get; set; }
        public string FilterAll { get; set; }
        public string FilterOwned { get; set; }
        public string FilterReadShared { get; set; }
        public string FilterWriteShared { get; set; }
    }

    /// <summary>
    /// Sort field names (created, name, modified) and the two sort-order labels for the project
    /// list.
    /// </summary>
    public class SubMenuProjectListSort
    {
        public string SortFieldCreated { get; set; }
        public string SortFieldName { get; set; }
        public string SortFieldModified { get; set; }
        public string SortOrderAscending { get; set; }
        public string SortOrderDescending { get; set; }
    }

    /// <summary>
    /// Settings sub-menu texts: the cache, login, logout and sign-up buttons, the input
    /// placeholders, and the labels for the logged-in user and the version.
    /// </summary>
    public class SubMenuSettings
    {
        public string ButtonDeleteCache { get; set; }
        public string ButtonLoginFacebook { get; set; }
        public string ButtonLoginWithRex { get; set; }
        public string ButtonLogout { get; set; }
        public string ButtonSignUp { get; set; }
        public string InputPlaceholderPassword { get; set; }
        public string InputPlaceholderUsername { get; set; }
        public string LabelLoggedInAs { get; set; }
        public string LabelSignUp { get; set; }
        public string LabelVersion { get; set; }
    }

    public class SubMenuTitles
    {
        public string Help { get; set; }
        public string ProjectList { get; set; }
        public string RexTagHistory { get; set; }
        public string Settings { get; set; }
    }

    /// <summary>
    /// Error texts for toasts. The loader shows NoPermission for Forbidden responses,
    /// FailedGettingProjectInfo for other failed project requests and NoSupportedFile when no file
    /// type matches. It appends the numeric response code to WebRequestError.
    /// </summary>
    public class ToastErrors
    {
        public string FailedGettingProjectInfo { get; set; }
        public string FailedToConvertCachedRexFile { get; set; }
        public string FailedToConvertRexFile { get; set; }
        public string FileNotCached { get; set; }
        public string InternetConnectionLost { get; set; }
        public string InvalidLink { get; set; }
        public string InvalidRexTag { get; set; }
        public string LoginFailed { get; set; }
        public string NoPermission { get; set; }
        public string NoPermissionCamera { get; set; }
        public string NoSupportedFile { get; set; }
        public string PleaseDetectPlane { get; set; }
        public string ShowingModelWithoutAnchor { get; set; }
        public string TrackingLost { get; set; }
        public string WebRequestError { get; set; }
    }

    /// <summary>
    /// Non-error toast texts, for a restored connection and for scanning a tag.
    /// </summary>
    public class ToastMessage
    {
        public string InternetReconnected { get; set; }
        public string ScanningRexTag { get; set; }
    }

    public class DetectPlaneHelp
    {
        public string MoveDevice { get; set; }
    }

    /// <summary>
    /// Holds the single text of the banner shown when AR is not supported.
    /// </summary>
    public class NoARBanner
    {
        public string NoARSupport { get; set; }
    }

    /// <summary>
    /// Texts of the first-time overlay, grouped into its welcome, gesture and scan-tag parts.
    /// WelcomeTo, REX and View are kept as separate strings.
    /// </summary>
    public class FirstTimeOverlay
    {
        public string WelcomeTo { get; set; }
        public string REX { get; set; }
        public string View { get; set; }
        public string Intro { get; set; }
        public string ScrollDown { get; set; }
        public string GestureMove { get; set; }
        public string GestureZoom { get; set; }
        public string GestureRotate { get; set; }
        public string GestureUpDown { get; set; }
        public string GestureSelect { get; set; }
        public string ButtonScanTag { get; set; }
        public string ButtonLoadDemo { get; set; }
        public string TitleGestures { get; set; }
        public string TitleTapToSelect { get; set; }
        public string SelectDescription { get; set; }
        public string ScanTag { get; set; }
        public string TitleScanTag { get; set; }
    }
}
