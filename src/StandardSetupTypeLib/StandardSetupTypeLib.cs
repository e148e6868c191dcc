/*
 * Declares managed views of a COM type library: three enums and six IUnknown-based interfaces
 * whose methods are implemented by the runtime rather than by C# bodies. IStandardUI is the
 * surface driven through a setup run's lifecycle, progress, state, error and shutdown events. It
 * takes in the other interfaces: Initialize takes an IStandardLogging, SetCallback takes an
 * IStandardUICallback, OnStartup takes an IStandardUIData, and the error and message events take
 * an IStandardError. Because calls cross the boundary by vtable slot and integer value, member
 * order, signatures and enum numbers form a binary contract.
 */
namespace StandardSetupTypeLib
{
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


/// <summary>
/// The two-argument TypeIdentifier gives the enum an equivalence identity of scope GUID plus name,
/// so another assembly declaring the same pair is treated as the same type. All three enums here
/// share this scope GUID.
/// </summary>
[TypeIdentifierAttribute("D3996D6D-5126-4DBF-A9DA-581E995283D0", "StandardSetupTypeLib.EndSetupStatus")]
public enum EndSetupStatus {
    /// <summary>
    /// Zero is the Unknown member, so default(EndSetupStatus), or an unset field of this type,
    /// reads as EndSetupStatusUnknown.
    /// </summary>
    EndSetupStatusUnknown = 0,
    EndSetupStatusDefault = 1,
    EndSetupStatusError = 2,
    EndSetupStatusCancel = 3,
    EndSetupStatusUIOnly = 4,
}

/// <summary>
/// After IUnknown's three slots, methods occupy slots in declaration order. Here that runs from
/// Initialize in slot 3 to OnVerifySetupMessage in slot 17, across 15 methods. Inserting or
/// reordering anywhere but after the last method shifts every later slot.
/// </summary>
[ComImport, Guid("18DB80DF-18BE-4402-A929-7BBF34DBF11E"), TypeIdentifierAttribute]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IStandardUI
{
    
    /// <summary>
    /// With a void return and no PreserveSig, the HRESULT stays hidden. A failing HRESULT surfaces
    /// as an exception to a managed caller, and an exception thrown by a managed implementation
    /// goes back as a failing HRESULT. The strings pass as null-terminated UTF-16 pointers, and the
    /// bools use the COM interop default of VARIANT_BOOL.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void Initialize([In, MarshalAs(UnmanagedType.Interface)] IStandardLogging logging, [In, MarshalAs(UnmanagedType.LPWStr)] string productName, [In, MarshalAs(UnmanagedType.LPWStr)] string companyName, [In] bool useLargeFont, [In, MarshalAs(UnmanagedType.LPWStr)] string language, [In] bool isLocalizationInitialized);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void Uninitialize();
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void SetCallback([In, MarshalAs(UnmanagedType.Interface)] IStandardUICallback callback);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnStartup([In, MarshalAs(UnmanagedType.Interface)] IStandardUIData data);
    
    /// <summary>
    /// Being unsigned, the value cannot arrive negative, but nothing in this declaration limits it
    /// to 0 to 100.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnProgressChange([In] uint progressPercent);
    
    /// <summary>
    /// The state travels as the integer value of UISetupState, for example 4 for
    /// UISetupStateApplying.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnStateChange([In] UISetupState state, [In] bool clearCurrentComponent);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnCurrentComponentChange([In, MarshalAs(UnmanagedType.LPWStr)] string componentName);
    
    /// <summary>
    /// OnError, OnMessage and OnVerifySetupMessage all take the same IStandardError accessor
    /// interface, so one reader can handle all three.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnError([In, MarshalAs(UnmanagedType.Interface)] IStandardError errorObject);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnReboot([In] bool optional);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnComplete();
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnShutdown();
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void SetupWaitOnShutdownForUIClosed();
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnMessage([In, MarshalAs(UnmanagedType.Interface)] IStandardError messageObject);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnActivation();

    /// <summary>
    /// This is the last slot, 17, so new IStandardUI methods belong after it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void OnVerifySetupMessage([In, MarshalAs(UnmanagedType.Interface)] IStandardError messageObject);
}

/// <summary>
/// Each getter returns its value through an out parameter because the real return slot carries the
/// HRESULT. Its five methods fill slots 3 to 7.
/// </summary>
[ComImport, Guid("1B803AAE-EF58-4570-B438-B291F1C8ACC7")]
[TypeIdentifierAttribute]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IStandardError
{
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetErrorTypeId([Out] out int errorTypeId);
    
    /// <summary>
    /// Here UnmanagedType.Error only marks the out int as an HRESULT, so the stored code arrives as
    /// a plain int and is not raised as an exception.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetHRESULT([Out] [MarshalAs(UnmanagedType.Error)] out int hresult);
    
    /// <summary>
    /// The callee allocates the BSTR, and the marshaler copies it into a managed string and then
    /// frees it. GetString2 and GetString3 follow the same rule.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetString1([Out] [MarshalAs(UnmanagedType.BStr)] out string string1);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetString2([Out] [MarshalAs(UnmanagedType.BStr)] out string string2);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetString3([Out] [MarshalAs(UnmanagedType.BStr)] out string string3);
}

/// <summary>
/// Values 0 to 9 cross the boundary as integers, so renumbering one changes what the other side
/// receives.
/// </summary>
[TypeIdentifierAttribute("D3996D6D-5126-4DBF-A9DA-581E995283D0", "StandardSetupTypeLib.StandardSetupAction")]
public enum StandardSetupAction {
    StandardSetupActionUnknown = 0,
    StandardSetupActionInstall = 1,
    StandardSetupActionRepair = 2,
    StandardSetupActionUninstall = 3,
    StandardSetupActionLayout = 4,
    StandardSetupActionCache = 5,
    StandardSetupActionHelp = 6,
    StandardSetupActionMoreHelp = 7,
    StandardSetupActionExtractSettings = 8,
    StandardSetupActionExtractAdditionalSettings = 9,
}

/// <summary>
/// Nine getters fill slots 3 to 11, all returning through out parameters.
/// </summary>
[ComImport, Guid("4969EAAE-4D8D-453B-8E5B-620E14A7B613"), TypeIdentifierAttribute]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IStandardUIData
{
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetSetupAction([Out] out StandardSetupAction setupAction);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetIsUpgrade([Out] out bool isUpgrade);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetRemoveShared([Out] out bool removeShared);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetRemoveUserSettings([Out] out bool removeUserSettings);
    
    /// <summary>
    /// Both language getters return one BSTR rather than an array.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetSupportedSetupLanguages([Out] [MarshalAs(UnmanagedType.BStr)] out string supportedSetupLanguages);

    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetSelectedSetupLanguages([Out] [MarshalAs(UnmanagedType.BStr)] out string selectedSetupLanguages);

    /// <summary>
    /// This getter sits before the Version1 getter, so moving them into numeric order would swap
    /// their slots.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void GetIsPreviousJAWSVersion2Selected([Out] out bool isPreviousJAWSVersion2Selected);

    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void GetIsPreviousJAWSVersion1Selected([Out] out bool isPreviousJAWSVersion1Selected);

    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void GetIsSilentMigrationSelected([Out] out bool isSilentMigrationSelected);
}

/// <summary>
/// This enum is the argument to OnStateChange, and its numbers from 0 to 8 must stay as they are
/// for the same reason as the other enums.
/// </summary>
[TypeIdentifierAttribute("D3996D6D-5126-4DBF-A9DA-581E995283D0", "StandardSetupTypeLib.UISetupState")]
public enum UISetupState {
    UISetupStateUnknown = 0,
    UISetupStateDetecting = 1,
    UISetupStatePlanning = 2,
    UISetupStateAcquiring = 3,
    UISetupStateApplying = 4,
    UISetupStateRollback = 5,
    UISetupStateComplete = 6,
    UISetupStateCancelled = 7,
    UISetupStateFailed = 8,
}

/// <summary>
/// Three methods fill slots 3 to 5. The hr argument of LogHRMessage is marked Error, so an int
/// HRESULT is passed through as a value.
/// </summary>
[ComImport, Guid("ac824e76-43db-4467-a688-63c0abe8a0c2"), TypeIdentifierAttribute]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IStandardLogging
{
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void LogInfo([In, MarshalAs(UnmanagedType.LPWStr)] string message);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void LogError([In, MarshalAs(UnmanagedType.LPWStr)] string message);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void LogHRMessage([In, MarshalAs(UnmanagedType.Error)] int hr, [In, MarshalAs(UnmanagedType.LPWStr)] string message);
}

/// <summary>
/// IStandardUI receives this interface through SetCallback. Its seven methods fill slots 3 to 9.
/// </summary>
[ComImport, Guid("8CF6D209-730D-407C-82A9-515A7DAF680F"), TypeIdentifierAttribute]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IStandardUICallback
{
    
    /// <summary>
    /// The window handle arrives as a 32-bit unsigned integer, not as an IntPtr, so any use as a
    /// handle needs an explicit conversion.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void StartSetup([In, MarshalAs(UnmanagedType.Interface)] IStandardUIData data, [In] uint setupHWND);
    
    /// <summary>
    /// The status crosses as an integer. For example, EndSetupStatusCancel is passed as 3.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void EndSetup([In] EndSetupStatus status);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void RebootHandled([In] bool reboot);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void ErrorHandled();
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void CompleteHandled();
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void OnUIError();
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void SetPauseSetup([In] bool pause);
}

/// <summary>
/// Nine methods fill slots 3 to 11, each taking a single input.
/// </summary>
[ComImport, Guid("6F7BCE6E-00C3-459F-AAA2-84E1E60C834E"), TypeIdentifierAttribute]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IStandardUIConfig
{
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void DisplayRemoveUserSettingsOption([In] bool display);
    
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void SetUILanguage([In, MarshalAs(UnmanagedType.LPWStr)] string language);

    /// <summary>
    /// The first parameter shares the method's name, which does no harm, since COM binds arguments
    /// by position and not by name.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void EnableSetupLanguageSelection([In] bool EnableSetupLanguageSelection, [In] bool enableMultiLanguagesSelection);

    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
    void EnablePreviousJAWSVersion2Selection([In] bool enable);

    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void EnablePreviousJAWSVersion1Selection([In] bool enable);

    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void EnableSilentMigrationSelection([In] bool enable);

    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void DisplayPrimaryLanguageInfo([In] bool display);

    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void DisplayDisableExternalServicesInfo([In] bool display);

    /// <summary>
    /// This is the last slot, 11, so new methods belong after it to keep earlier slots fixed.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Error)]
    [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void DisplayDisableExternalAIServicesInfo([In] bool display);
}

}
