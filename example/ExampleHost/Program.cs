using System;
using StandardSetupTypeLib;

namespace ExampleHost
{
    /// <summary>
    /// Plays the native setup engine that loads the managed setup UI:
    ///   ExampleHost [install|repair|uninstall|layout|help|morehelp] [complete|fail|reboot|message|activation]
    /// The UI's windows are WPF, so the example runs on Windows.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string action = args.Length > 0 ? args[0].ToLowerInvariant() : "install";
            string outcome = args.Length > 1 ? args[1].ToLowerInvariant() : "complete";

            StandardSetupAction setupAction;
            switch (action)
            {
                case "install": setupAction = StandardSetupAction.StandardSetupActionInstall; break;
                case "repair": setupAction = StandardSetupAction.StandardSetupActionRepair; break;
                case "uninstall": setupAction = StandardSetupAction.StandardSetupActionUninstall; break;
                case "layout": setupAction = StandardSetupAction.StandardSetupActionLayout; break;
                case "help": setupAction = StandardSetupAction.StandardSetupActionHelp; break;
                case "morehelp": setupAction = StandardSetupAction.StandardSetupActionMoreHelp; break;
                default:
                    Console.Error.WriteLine("Usage: ExampleHost [install|repair|uninstall|layout|help|morehelp] [complete|fail|reboot|message|activation]");
                    return 2;
            }
            if (Array.IndexOf(new[] { "complete", "fail", "reboot", "message", "activation" }, outcome) < 0)
            {
                Console.Error.WriteLine("Unknown outcome: {0}", outcome);
                return 2;
            }

            object setupUI = new ManagedSetupUI.SetupUI();
            var ui = (IStandardUI)setupUI;
            var uiConfig = (IStandardUIConfig)setupUI;
            var engine = new ExampleEngine(ui, outcome);

            ui.Initialize(new ConsoleLogging(), "Example Product", "Example Company", false, "enu", false);

            // Every configuration with the value that shows the most.
            uiConfig.EnableSetupLanguageSelection(true, true);
            uiConfig.EnablePreviousJAWSVersion2Selection(true);
            uiConfig.EnablePreviousJAWSVersion1Selection(true);
            uiConfig.EnableSilentMigrationSelection(true);
            uiConfig.DisplayRemoveUserSettingsOption(true);
            ((ManagedSetupUI.SetupUI)setupUI).SetDisplayUninstallOptions(true);
            uiConfig.DisplayPrimaryLanguageInfo(true);
            uiConfig.DisplayDisableExternalServicesInfo(true);
            uiConfig.DisplayDisableExternalAIServicesInfo(true);
            uiConfig.SetUILanguage("enu");

            ui.SetCallback(engine);
            ui.OnStartup(new ExampleUIData(setupAction));

            // The run ends as an engine ends it.
            engine.RunEndedEvent.WaitOne();
            ui.OnShutdown();
            ui.SetupWaitOnShutdownForUIClosed();
            try
            {
                ui.Uninitialize();
            }
            catch (ArgumentException e)
            {
                // The UI releases the engine's logging and callback as COM objects, and these are
                // managed ones.
                Console.WriteLine("Uninitialize: the UI cannot release the example's managed engine objects ({0})", e.Message);
            }

            // The UI thread is a foreground thread, so the process is ended here.
            Environment.Exit(0);
            return 0;
        }
    }
}
