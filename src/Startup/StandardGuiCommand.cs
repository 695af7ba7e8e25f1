/*
 * Starts the WPF application. It may first patch the thread culture's number separators, then
 * creates and initializes App, merges the current profile's colour resources and blocks in Run
 * until the application exits, returning 0. The culture change comes before InitializeComponent,
 * so the markup is loaded under the adjusted separators.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.BackEnd.Extensions;

namespace SolsaVels.Profiler.Client.Startup
{
    class StandardGuiCommand : IStartupCommand
    {
        #region IStartupCommand Members

        public int Execute()
        {
            EnsureThatTheCultureInfoIsValidForXamlParsing();
            var application = new App();
            application.InitializeComponent();
            AddProfileSpecificResources(application);
            application.Run();
            return 0;
        }

        private static void AddProfileSpecificResources(App app)
        {
            // Each listed file becomes a relative URI under a folder named after the current
            // profile, for example Resources/<profile>/ColorsAndBrushes.xaml. Adding a name to the
            // array merges one more dictionary.
            var root = "Resources/" + Profile.CurrentProfile + "/";
            new[]
            {
                "ColorsAndBrushes.xaml",
            }
            .Apply(
            dictionary =>
                app.Resources.MergedDictionaries.Add(
                    new ResourceDictionary
                    {
                        Source = new Uri(root + dictionary, UriKind.Relative),
                    }));
        }

        private static void EnsureThatTheCultureInfoIsValidForXamlParsing()
        {
            // Only an en-US culture whose separators differ from '.' and ',' is replaced; any
            // other culture returns here unchanged. The replacement is a clone of stock en-US with
            // '.' as decimal and ',' as group separator, set as both the culture and the UI
            // culture of this thread.
            if (CultureInfo.CurrentCulture.IetfLanguageTag != "en-US")
                return;//if it isn't the culture in whcih we build, it isn't a problem
            var numberFormatInfo = CultureInfo.CurrentCulture.NumberFormat;
            if (numberFormatInfo.NumberDecimalSeparator == "." && numberFormatInfo.NumberGroupSeparator == ",")
                return;//there isn't a problem, we have numbers with . for decimal separator
            var clone = (CultureInfo)CultureInfo.GetCultureInfo("en-US").Clone();
            clone.NumberFormat.NumberDecimalSeparator = ".";
            clone.NumberFormat.NumberGroupSeparator = ",";
            
            Thread.CurrentThread.CurrentCulture = clone;
            Thread.CurrentThread.CurrentUICulture = clone;
        }

        #endregion
    }
}
