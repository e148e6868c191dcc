//-----------------------------------------------------------------------------//
#pragma warning disable 1591

using ManagedSetupSupport.Standard;
using ManagedSetupSupport;
using ManagedSetupSupport.Anchor;
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Globalization;
using System.Windows;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

//-----------------------------------------------------------------------------//

namespace ManagedSetupUI
{
    /// <summary>
    /// The managed setup UI, instantiated by the native setup UI to provide
    /// access to the managed user interface.
    ///
    /// IStandardUI_DotNet : _IStandardUI_DotNet
    /// _IStandardUI_DotNet : _IStandardUI
    /// _IStandardUI : IUnknown
    /// </summary>

    [Guid("2CF68E96-DE27-4EF6-BFEF-87D78D50703F")]
    [ClassInterface(ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SetupUI : MarshalByRefObject, StandardSetupTypeLib.IStandardUI, StandardSetupTypeLib.IStandardUIConfig
    {
        #region Types

        //-----------------------------------------------------------------------//
        // Constant Decls                                                        //
        //-----------------------------------------------------------------------//

        private const int E_FAIL_HRESULT = unchecked((int)0x80004005);

        #endregion

        #region Members

        //-----------------------------------------------------------------------//
        // Member Variables                                                      //
        //-----------------------------------------------------------------------//

        private JobQueueThreadManager m_jobQueueThreadManager;
        private UIThreadManager m_uiThreadManager;
        private Dispatcher m_uiDispatcher;
        private UIManager m_STA_UIManager;
        private Object m_lock = new object();
        private bool m_isSetupShuttingDown = false;
        private bool m_isInitialized = false;
        private StandardSetupTypeLib.IStandardLogging m_logging;
        private StandardSetupTypeLib.IStandardUICallback m_callback;
        private AutoResetEvent m_shutdownEventWaitHandle = new AutoResetEvent(false);

        #endregion

        #region Constructors

        public SetupUI()
        {
        }

        #endregion

        #region IStandardUI public methods
        //-----------------------------------------------------------------------//
        // IStandardUI public methods                                         //
        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.Initialize(StandardSetupTypeLib.IStandardLogging logging, string productName, string companyName, bool useLargeFont, string language, bool isLocalizationInitialized)
        {
            m_logging = logging;

            // global handler for when exceptions are thrown and not handled explicitly in this class
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            if (!isLocalizationInitialized)
            {
                InitializeLocalization(language);
            }
            else
            {
                UpdateLocalization(language);
            }

            m_jobQueueThreadManager = new JobQueueThreadManager();
            m_jobQueueThreadManager.CreateThread(ApartmentState.MTA);

            m_uiThreadManager = new UIThreadManager();
            m_uiThreadManager.CreateThread(out m_uiDispatcher);

            UIMTAInterfaceQueue uiInterfaceQueue = new UIMTAInterfaceQueue();
            uiInterfaceQueue.Initialize(m_logging);

            m_STA_UIManager = new UIManager();
            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                // Initialize the UI in the main UI thread
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.Initialize(productName, companyName, uiInterfaceQueue, useLargeFont, language);

                }, DispatcherPriority.Send);
            });

            m_isInitialized = true;
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.Uninitialize()
        {
            if (m_jobQueueThreadManager != null)
            {
                // Set this to trigger DI4-31405 and cancel the remaining jobs so the uninitialize finishes quickly.
                m_jobQueueThreadManager.CancelAllJobs();
                m_jobQueueThreadManager.DestroyThread();
                m_jobQueueThreadManager = null;
            }

            // Uninit the UI in the main UI thread.
            // Note that cancelling jobs could leave the UI in the middle of something, causing Uninitialize to fail, such as in
            // UserSettingsModel.SaveSettings: App.Current is null due to the crash.
            m_uiDispatcher.Invoke(() =>
            {
                if (m_STA_UIManager != null)
                {
                    m_STA_UIManager.Uninitialize();
                    m_STA_UIManager = null;
                }

            }, DispatcherPriority.Send);

            if (m_uiThreadManager != null)
            {
                m_uiThreadManager.ExitThread();
                m_uiThreadManager = null;
                m_uiDispatcher = null;
            }

            AppDomain.CurrentDomain.UnhandledException -=
                new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            m_isInitialized = false;
        }
        #endregion

        #region IStandardUIConfig public methods
        //-----------------------------------------------------------------------//
        // IStandardUIConfig public methods                                             //
        //-----------------------------------------------------------------------//
        public void SetDisplayUninstallOptions(bool display)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (m_STA_UIManager == null) { throw new NullReferenceException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.SetShouldDisplayUninstallOptions(display);

                }, DispatcherPriority.Send);
            });
        }
        #endregion

        #region Localization
        //-----------------------------------------------------------------------//
        // Localization                                                          //
        //-----------------------------------------------------------------------//

        /// <summary>
        /// First-time initialization for localization.
        ///
        /// Note: This is virtual so ProductSetupUI can override this function instead of Initialize(), so they can do more at this
        /// point such as set the default message domain for ProductSetupSupport, which needs to happen between InitializeLocalization
        /// and SetLocalizationLanguage.
        /// </summary>
        /// <param name="language"></param>
        protected virtual void InitializeLocalization(string language)
        {
            // Setup the domains. setup should be the message domain. If a resource isn't found in the setup domain, what to look for
            // in all other domains. The locales and catalogs will be in the same directory as the localizer dll.
            string localizerDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            LocalizerDotNetAPI.Localizer.SetLoadWithLocalizerDLLDirectorySearchPath(true);
            LocalizerDotNetAPI.Localizer.SetLocalizerDLLDirectory(localizerDirectory);
            LocalizerDotNetAPI.Localizer.SetDefaultMessageDomain("setup", localizerDirectory);

            SetLocalizationLanguage(language);
        }

        /// <summary>
        /// What to do in SetLanguage() when we've already initialized localization, which happens in a product setup when the user
        /// changes the language in the product setup UI.
        ///
        /// Note: This is virtual so ProductSetupUI can do more at this point such as change the default message domain for
        /// ProductSetupSupport.
        /// </summary>
        /// <param name="language"></param>
        protected virtual void UpdateLocalization(string language)
        {
            SetLocalizationLanguage(language);
        }

        /// <summary>
        /// Set the language for localization.
        ///
        /// Note: This is virtual so ProductSetupUI can do more at this point such as change the default message domain for
        /// ProductSetupSupport.
        /// </summary>
        protected virtual void SetLocalizationLanguage(string language)
        {
            // Set .NET CultureInfo to enu if language is null.
            string internalLanguage = language;
            if (String.IsNullOrEmpty(internalLanguage))
            {
                internalLanguage = "enu";
            }

            // Get a list of supported CultureInfos from the runtime.
            List<CultureInfo> cultures = new List<CultureInfo>(CultureInfo.GetCultures(CultureTypes.SpecificCultures));
            // Find the culture with this ThreeLetterWindowsLanguageName and save the found instance.
            CultureInfo cultureInfo = cultures.Find((CultureInfo culture) =>
            {
                return string.Compare(culture.ThreeLetterWindowsLanguageName, internalLanguage, /*ignoreCase*/true) == 0;
            });

            // If the culture was not found, make no changes here and rely solely on the Localizer library for resource lookup.
            // If the culture was found, set the CultureInfo to dictate the language used for resource lookup.
            if (cultureInfo != null && string.Compare(cultureInfo.ThreeLetterWindowsLanguageName, internalLanguage, /*ignoreCase*/true) == 0)
            {
                // Under .NET Framework 4.5, we could call CultureInfo.CurrentUICulture instead, which will help the most common
                // case since those are new worker threads that start theoretically in English.  Other kinds of threads
                // will start with .DefaultThreadCurrentUICulture as well. Nice video: http://channel9.msdn.com/Events/PDC/PDC-2010/USR-B45
                CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                // Set the thread's current UI culture for code running on this thread. The call is permissive, the only verification
                // requested is that the culture can be created, it does not check to make sure the local machine / framework can
                // actually handle this language. Roughly equivalent to SetThreadUILanguage() in native code.
                // This ends up being a "safer" call than calling CultureInfo.DefaultThreadCurrentUICulture directly.
                // History: DI4-33392, DI4-34236, DI4-34400, DI4-34090, DI4-34537, DI4-34524
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
            }

            // We no longer use GetRegionalSettingsLanguage(), because it's better to just let SetLocale() set the language.
            // We can rely on the deprecated GetDefaultThreadCurrentUICulture() to return the correct language to display any
            // hardcoded resources in .Designer.cs files. Pass english as the english locale meaning /SystemDefault.
            LocalizerDotNetAPI.Localizer.SetLocaleFromThreeLetterAbbrev(internalLanguage);
        }
        #endregion

        #region IStandardUI public methods
        //-----------------------------------------------------------------------//
        // IStandardUI public methods                                            //
        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.SetCallback(StandardSetupTypeLib.IStandardUICallback callback)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            // Save up so SetupWaitOnShutdownForUIClosed() can unblock UIComplete() in the callback.
            m_callback = callback;

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                // Set the callback in the main UI thread (only place it's used).  Inside the STA, call the main UI thread
                // to set the callback, which will work since the UI thread finished Initialize() above before this block gets called
                // since we're using a queue function instead of calling Invoke() here.
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.SetCallback(callback);

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.OnStartup(StandardSetupTypeLib.IStandardUIData data)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            // Note: We currently only support one setup element (audio), so this is all we need to do.
            var dataCopy = new ManagedStandardUIData();
            dataCopy.Copy(data);

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    try
                    {
                        m_STA_UIManager.HandleStartup(dataCopy);
                    }
                    catch (Exception e)
                    {
                        m_STA_UIManager.HandleUIError(e);
                    }

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.OnShutdown()
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.Dispose();


                }, DispatcherPriority.Send);

                lock (m_lock)
                {
                    m_isSetupShuttingDown = true;
                    m_shutdownEventWaitHandle.Set();
                }
            });
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.OnStateChange(StandardSetupTypeLib.UISetupState state, bool clearCurrentComponent)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    try
                    {
                        m_STA_UIManager.SetState(state, clearCurrentComponent);
                    }
                    catch (Exception e)
                    {
                        m_STA_UIManager.HandleUIError(e);
                    }

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.OnError(StandardSetupTypeLib.IStandardError errorObject)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                ManagedStandardErrorData errorData = null;
                if (errorObject == null)
                {
                    errorData = new ManagedStandardErrorData(0, E_FAIL_HRESULT, null, null, null);
                }
                else
                {
                    int errorTypeId = 0;
                    errorObject.GetErrorTypeId(out errorTypeId);
                    int hr = E_FAIL_HRESULT;
                    errorObject.GetHRESULT(out hr);
                    string string1 = null;
                    errorObject.GetString1(out string1);
                    string string2 = null;
                    errorObject.GetString2(out string2);
                    string string3 = null;
                    errorObject.GetString3(out string3);

                    errorData = new ManagedStandardErrorData(errorTypeId, hr, string1, string2, string3);
                }

                m_uiDispatcher.Invoke(() =>
                {
                    try
                    {
                        m_STA_UIManager.HandleError(errorData);
                    }
                    catch (Exception e)
                    {
                        m_STA_UIManager.HandleUIError(e);
                    }

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.OnReboot(bool optional)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    try
                    {
                        m_STA_UIManager.HandleReboot(optional);
                    }
                    catch (Exception e)
                    {
                        m_STA_UIManager.HandleUIError(e);
                    }

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.OnComplete()
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    try
                    {
                        m_STA_UIManager.HandleComplete();
                    }
                    catch (Exception e)
                    {
                        m_STA_UIManager.HandleUIError(e);
                    }

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.OnCurrentComponentChange(string componentName)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    try
                    {
                        m_STA_UIManager.SetCurrentComponent(componentName);
                    }
                    catch (Exception e)
                    {
                        m_STA_UIManager.HandleUIError(e);
                    }

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.OnProgressChange(uint progressPercent)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    try
                    {
                        m_STA_UIManager.SetProgress(progressPercent);
                    }
                    catch (Exception e)
                    {
                        m_STA_UIManager.HandleUIError(e);
                    }

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.SetupWaitOnShutdownForUIClosed()
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            bool shouldWaitForSetupShutdown = false;

            // Since we allow OnShutdown() to call the callback's UIShutdown(), there's a race condition,
            // which this fixes.  See DI4-31223 and UIManager_DotNet::Dispose for details.
            lock (m_lock)
            {
                if (!m_isSetupShuttingDown) shouldWaitForSetupShutdown = true;
            }
            if (shouldWaitForSetupShutdown)
            {
                WaitHandle.WaitAll(new WaitHandle[] { m_shutdownEventWaitHandle });
            }

            ManagedAnchor.WaitForAnchors();
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.OnMessage(StandardSetupTypeLib.IStandardError messageObject)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                ManagedStandardErrorData messageData = null;
                if (messageObject == null)
                {
                    messageData = new ManagedStandardErrorData(0, E_FAIL_HRESULT, null, null, null);
                }
                else
                {
                    int errorTypeId = 0;
                    messageObject.GetErrorTypeId(out errorTypeId);
                    int hr = E_FAIL_HRESULT;
                    messageObject.GetHRESULT(out hr);
                    string string1 = null;
                    messageObject.GetString1(out string1);
                    string string2 = null;
                    messageObject.GetString2(out string2);
                    string string3 = null;
                    messageObject.GetString3(out string3);

                    messageData = new ManagedStandardErrorData(errorTypeId, hr, string1, string2, string3);
                }

                m_uiDispatcher.Invoke(() =>
                {
                    try
                    {
                        m_STA_UIManager.HandleMessage(messageData);
                    }
                    catch (Exception e)
                    {
                        m_STA_UIManager.HandleUIError(e);
                    }

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//

        public void OnVerifySetupMessage(StandardSetupTypeLib.IStandardError messageObject)
        {
        }

        //-----------------------------------------------------------------------//

        void StandardSetupTypeLib.IStandardUI.OnActivation()
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    try
                    {
                        m_STA_UIManager.HandleActivation();
                    }
                    catch (Exception e)
                    {
                        m_STA_UIManager.HandleUIError(e);
                    }

                }, DispatcherPriority.Send);
            });
        }
        #endregion

        #region IStandardUIConfig public methods
        //-----------------------------------------------------------------------//
        // IStandardUIConfig public methods                                      //
        //-----------------------------------------------------------------------//
        void StandardSetupTypeLib.IStandardUIConfig.DisplayRemoveUserSettingsOption(bool display)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (m_STA_UIManager == null) { throw new NullReferenceException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.SetShouldDisplayRemoveUserSettingsOption(display);

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//
        // IStandardUIConfig public methods                                      //
        //-----------------------------------------------------------------------//
        void StandardSetupTypeLib.IStandardUIConfig.SetUILanguage(string language)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (m_STA_UIManager == null) { throw new NullReferenceException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                // Do localization first so HandleStartup's call to SetCurrentComponent() is localized.
                // We do localization in a job queue thread instead of synchronously so the processed-sync
                // in native ManagedStandardSetupUI_DotNet::SetUILanguage can't be blocked by the UI.
                // Also, see ManagedStandardSetupUI_DotNet::SetUILanguage, StandardSetupUI::SetCallback,
                // IStandardSetupUIModuleConfig::SetUILanguage, and IStandardSetupUIModuleConfig::SetCallback
                // (should be synhchronous).
                InitializeLocalization(language);

                m_uiDispatcher.Invoke(() =>
                {
                    // Also changes the UI language.
                    m_STA_UIManager.SetUILanguage(language);

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//
        // IStandardUIConfig public methods                                      //
        //-----------------------------------------------------------------------//
        void StandardSetupTypeLib.IStandardUIConfig.EnableSetupLanguageSelection(bool enableSetupLanguageSelection, bool enableMultiLanguagesSelection)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (m_STA_UIManager == null) { throw new NullReferenceException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.EnableSetupLanguageSelection(enableSetupLanguageSelection, enableMultiLanguagesSelection);

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//
        // IStandardUIConfig public methods                                      //
        //-----------------------------------------------------------------------//
        void StandardSetupTypeLib.IStandardUIConfig.EnablePreviousJAWSVersion2Selection(bool enable)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (m_STA_UIManager == null) { throw new NullReferenceException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.EnablePreviousJAWSVersion2Selection(enable);

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//
        // IStandardUIConfig public methods                                      //
        //-----------------------------------------------------------------------//
        void StandardSetupTypeLib.IStandardUIConfig.EnablePreviousJAWSVersion1Selection(bool enable)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (m_STA_UIManager == null) { throw new NullReferenceException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.EnablePreviousJAWSVersion1Selection(enable);

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//
        // IStandardUIConfig public methods                                      //
        //-----------------------------------------------------------------------//
        void StandardSetupTypeLib.IStandardUIConfig.EnableSilentMigrationSelection(bool enable)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (m_STA_UIManager == null) { throw new NullReferenceException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.EnableSilentMigrationSelection(enable);

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//
        // IStandardUIConfig public methods                                      //
        //-----------------------------------------------------------------------//
        void StandardSetupTypeLib.IStandardUIConfig.DisplayPrimaryLanguageInfo(bool display)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (m_STA_UIManager == null) { throw new NullReferenceException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.SetShouldDisplayPrimaryLanguageInfo(display);

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//
        // IStandardUIConfig public methods                                      //
        //-----------------------------------------------------------------------//
        void StandardSetupTypeLib.IStandardUIConfig.DisplayDisableExternalServicesInfo(bool display)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (m_STA_UIManager == null) { throw new NullReferenceException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.SetShouldDisplayDisableExternalServicesInfo(display);

                }, DispatcherPriority.Send);
            });
        }

        //-----------------------------------------------------------------------//
        // IStandardUIConfig public methods                                      //
        //-----------------------------------------------------------------------//
        void StandardSetupTypeLib.IStandardUIConfig.DisplayDisableExternalAIServicesInfo(bool display)
        {
            if (!m_isInitialized) { throw new InvalidOperationException(); }
            if (m_STA_UIManager == null) { throw new NullReferenceException(); }

            m_jobQueueThreadManager.AddQueueFunction(() =>
            {
                m_uiDispatcher.Invoke(() =>
                {
                    m_STA_UIManager.SetShouldDisplayDisableExternalAIServicesInfo(display);

                }, DispatcherPriority.Send);
            });
        }
        #endregion

        #region Support Methods

        //-----------------------------------------------------------------------//
        // Support methods                                                        //
        //-----------------------------------------------------------------------//

        /// <summary>
        /// Global handler for unhandled exceptions that is called when the dispatcher throws an exception that is not
        /// explicitly handled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arguments"></param>
        private void CurrentDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs arguments)
        {
            String errorMessage = "Unhandled Exception: " + arguments.ExceptionObject.ToString();
            try { m_logging?.LogError(errorMessage); } catch (Exception)
            {
                // ignore failure to log error
            }

            // default UI callback handles errors and presents them to the user via
            // native code and displays a native UI
            try { m_callback?.OnUIError(); } catch (Exception)
            {
                // ignore failure to call Native UI error handler
#if DEBUG
                System.Diagnostics.Debug.Write("ERROR: Failed to display exception to user.");
#endif
            }
            if (m_callback == null)
            {
                // Rethrow the exception if error handling is not enabled.
                throw arguments.ExceptionObject is Exception ? arguments.ExceptionObject as Exception : new Exception(errorMessage);
            }
        }
        #endregion
    }

    internal class ManagedStandardErrorResources
    {
        //-----------------------------------------------------------------------//
        // Support methods
        //-----------------------------------------------------------------------//

        [System.Runtime.InteropServices.DllImport("ErrorResources.dll", EntryPoint = "GetErrorDescription")]
        public static extern int GetErrorDescription(
            [MarshalAs(UnmanagedType.U4)] int errorTypeId,
            [MarshalAs(UnmanagedType.U4)] ref int errorDescriptionSize,
            IntPtr errorDescription);
    }

    #pragma warning restore 1591
} // end of namespace ManagedSetupUI
