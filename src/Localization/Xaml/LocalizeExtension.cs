/*
 * Supplies a localized string for Message when XAML is loaded. When there is no service provider,
 * when the target is not a FrameworkElement, or when running in the designer, it returns Message
 * unchanged. Otherwise it tries to build a "RootType:ElementName" context and looks the text up
 * under that context, or under no context if either part is missing. A null lookup result falls
 * back to Message.
 */
using System;
using System.Windows.Markup;
using System.Windows;
using System.ComponentModel;
using System.Xaml;

namespace Localization.Xaml
{

    internal class LocalizeExtension : MarkupExtension
    {
        public string Message
        {
            get;
            set;
        } = null;

        public LocalizeExtension()
        {
        }

        public LocalizeExtension(string message)
        {
            this.Message = message;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // This check runs before any fallback, so a missing or empty Message throws even in
            // the designer or when there is no service provider.
            if (string.IsNullOrEmpty(this.Message))
            {
                throw new InvalidOperationException("Required property Message is invalid.");
            }

            if (serviceProvider == null)
            {
                return this.Message;
            }

            var provideValueTarget = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            FrameworkElement fe = null;
            if (provideValueTarget != null)
            {
                fe = provideValueTarget.TargetObject as FrameworkElement;
            }

            if (fe == null)
            {
                return this.Message;
            }

            if (DesignerProperties.GetIsInDesignMode(fe))
            {
                return this.Message;
            }

            // We build context from the root object's type name and the control name.
            // Ex. class="managedsetupui.eulawindow" x:name="eulauserctrl"
            // both element and namespace must exist. Otherwise we just look of localized string under default context.
            string context = null;

            // If this is specified, it is the canonical source to look use.
            IRootObjectProvider rootObjectProvider = serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;
            string className = null;
            if (rootObjectProvider != null)
            {
                var rootObject = rootObjectProvider.RootObject;
                if (rootObject != null)
                {
                    // ToString on a Type gives the namespace-qualified name, so the context
                    // carries the full type name of the root object.
                    className = rootObject.GetType().ToString();
                }
            }

            if (!string.IsNullOrEmpty(className))
            {
                var elementName = fe.Name;
                if (!string.IsNullOrEmpty(elementName))
                {
                    // For example, the root type ManagedSetupUI.EulaWindow and the element name
                    // EulaUserCtrl give the context "ManagedSetupUI.EulaWindow:EulaUserCtrl".
                    context = string.Format("{0}:{1}", className, elementName);
                }
            }

            string localizedString = (context == null) ? LocalizerDotNetAPI.Localizer.Localize(this.Message) : LocalizerDotNetAPI.Localizer.Localize(context, this.Message);
            // A null lookup result falls back to the untranslated Message, so the bound property
            // is not left null.
            if (localizedString == null) { localizedString = this.Message; }

            return localizedString;
        }
    }
}
